/*
 * Shows one calendar day as a list cell, with a date badge on the left and the day's event titles
 * beside it. The badge is the day number with the abbreviated weekday name below it. Events are
 * stacked with transparent separators between them. The whole view is rebuilt every time the
 * binding context changes, so a reused cell always shows the new day.
 */
using Mobile.Core.Controls;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Mobile.Core.Models;

namespace Mobile.Core.Views
{
    public class EventListItemCell : ViewCell
    {
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The context is expected to be a CalendarDay with a non-null Events list; a list sets
            // a null context on the cells it lets go.
            var calendar = BindingContext as CalendarDay;
            if (calendar == null)
                return;
            var contentView = new ListItemLayout();

            contentView.PrimaryIcon = DateDisplay(calendar.Day);
            contentView.PrimaryContent = new List<View>();

            for (int i = 0; i < calendar.Events.Count; i++ )
            {
                // A separator goes only between events: three events give event, separator, event,
                // separator, event, and an empty list gives no content.
                if (i > 0)
                {
                    contentView.PrimaryContent.Add(new Separator
                    {
                        SpacingBefore = 0,
                        SpacingAfter = App.Layouts.Margin,
                        BackgroundColor = Color.Transparent
                    });
                }

                contentView.PrimaryContent.Add(Event(calendar.Events[i]));
            }

            View = contentView;
        }

        public Layout<View> DateDisplay(DateTime date)
        {
            var container = new RelativeLayout { };

            var label = new NumberLabel { Text = date.Day.ToString(), FontSize = 36, TextColor = App.Colors.Text, HorizontalTextAlignment = TextAlignment.Center };
            // The number is pinned at the top-left corner and is 40 wide; its height is left null
            // so the label sizes itself.
            container.Children.Add(label, Constraint.Constant(0), Constraint.Constant(0), Constraint.Constant(40), null);

            // The "ddd" format gives the abbreviated weekday name for the current culture, shown
            // here in upper case.
            var subLabel = App.Controls.TertiaryContentLabel(date.ToString("ddd").ToUpperInvariant(), 1, false);
            subLabel.HorizontalTextAlignment = TextAlignment.Center;
            // The weekday label shares the number's x position and its 40 width, and its top sits
            // at the number's bottom edge.
            container.Children.Add(subLabel, Constraint.RelativeToView(label, (parent, sibling) => sibling.X),
                Constraint.RelativeToView(label, (parent, sibling) => sibling.Y + sibling.Height),
                Constraint.Constant(40));

            return container;
        }


        public Layout<View> Event(CalendarItem item)
        {
            // The 40 matches the date badge's width. For example, a screen 360 wide with a margin
            // of 8 gives 360 - (40 + 24) = 296.
            var maxWidth = Metrics.Current.Width - (40 + App.Layouts.Margin * 3);
            var layout = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 0, HorizontalOptions = LayoutOptions.StartAndExpand };
            layout.WidthRequest = maxWidth;

            var label = App.Controls.PrimaryContentLabel(item.Title, 1, false);
            label.LineBreakMode = LineBreakMode.WordWrap;
            label.HorizontalOptions = LayoutOptions.StartAndExpand;
            layout.Children.Add(label);

            return layout;
        }
    }
}
