/*
 * Edits a calendar event through an EventViewModel that serves as the page's BindingContext. The
 * parameterless constructor makes a fresh view model with NewEvent and hands it to the other
 * constructor. That constructor fills in a missing repeat type, adds the Done toolbar item and
 * builds the form. Every field binds to a view model property, and Done passes this page as the
 * parameter of the view model's DoneCommand.
 */
using System;
using System.Collections.Generic;
using Mobile.Core.Controls;
using Mobile.Core.Converters;
using Mobile.Core.Resources;
using Mobile.Core.ViewModels.Events;
using Xamarin.Forms;

namespace Mobile.Core.Views.Events
{
    /// <summary>
    /// Form for a new calendar event or one being edited: title, description, location, all-day,
    /// start and end (day and time), and how it repeats. Done checks and saves it through the
    /// view model, which goes back and tells the event pages to refresh.
    /// </summary>
    public class EventEditView : AuthenticatedContentPage
    {
        /// <summary>
        /// Repeat types by CalendarItemRepeatTypeID, 1 to 6, as the detail page lists them.
        /// </summary>
        static readonly string[] RepeatTypes = { Labels.RepeatNever, Labels.RepeatDaily, Labels.RepeatWeekly, Labels.RepeatBiweekly, Labels.RepeatMonthly, Labels.RepeatYearly };

        /// <summary>
        /// A new event: today, from the next full hour for one hour, not repeating.
        /// </summary>
        public EventEditView()
            : this(NewEvent())
        {
            // Runs after the chained constructor has set the title to Edit, so a new event ends up
            // titled Add.
            Title = Labels.Add;
        }

        public EventEditView(EventViewModel viewModel)
        {
            // A null view model is rejected at once, since every binding on the page needs one.
            ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            // Page is set only when the view model has none, so a view model that already names a
            // page keeps it.
            if (ViewModel.Page == null)
                ViewModel.Page = this;

            Title = Labels.Edit;
            Padding = 0;
            // The form's bindings all use paths on EventViewModel, so the view model serves as the
            // binding context for the whole page.
            BindingContext = ViewModel;

            // An event without a repeat type is treated as Never (ID 1), so the picker starts with
            // a selection.
            if (!ViewModel.CalendarItemRepeatTypeID.HasValue)
                ViewModel.CalendarItemRepeatTypeID = 1;

            var done = new ToolbarItem
            {
                Text = Labels.Done,
                Icon = "toolbar_check.png",
                Order = ToolbarItemOrder.Primary,
                Command = ViewModel.DoneCommand,
                CommandParameter = this
            };
            ToolbarItems.Add(done);

            Content = BuildUI();
        }

        public EventViewModel ViewModel { get; }

        static EventViewModel NewEvent()
        {
            // The start is midnight today plus the current hour plus one: at 14:35 the start is
            // 15:00 and the end 16:00. At 23:10 the start is 00:00 the next day, so StartDay and
            // EndDay both move to tomorrow.
            var start = DateTime.Now.Date.AddHours(DateTime.Now.Hour + 1);
            var end = start.AddHours(1);

            return new EventViewModel
            {
                StartDay = start.Date,
                EndDay = end.Date,
                StartTime = start.TimeOfDay,
                EndTime = end.TimeOfDay,
                CalendarItemRepeatTypeID = 1
            };
        }

        View BuildUI()
        {
            var layout = new StackLayout
            {
                Padding = new Thickness(App.Layouts.Margin),
                Spacing = App.Layouts.Margin / 2
            };

            layout.Children.Add(App.Controls.Entry(Labels.EventTitle).Bind(FloatLabelEntry.TextProperty, nameof(EventViewModel.Title)));
            layout.Children.Add(App.Controls.Entry(Labels.Description).Bind(FloatLabelEntry.TextProperty, nameof(EventViewModel.Description)));
            layout.Children.Add(App.Controls.Entry(Labels.Location).Bind(FloatLabelEntry.TextProperty, nameof(EventViewModel.Location)));

            var allDay = new Switch().Bind(Switch.IsToggledProperty, nameof(EventViewModel.AllDay));
            layout.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { App.Controls.PrimaryContentLabel(Labels.AllDay).With(l => l.VerticalOptions = LayoutOptions.Center), allDay }
            });

            layout.Children.Add(App.Controls.SubheaderLabel(Labels.Starts));
            layout.Children.Add(DayAndTime(nameof(EventViewModel.StartDay), nameof(EventViewModel.StartTime)));

            layout.Children.Add(App.Controls.SubheaderLabel(Labels.Ends));
            layout.Children.Add(DayAndTime(nameof(EventViewModel.EndDay), nameof(EventViewModel.EndTime)));

            var repeatTypes = new List<ListPickerItem>();
            // Index i becomes ID i + 1, matching the 1-based repeat type IDs; for example,
            // RepeatWeekly at index 2 is ID 3.
            for (var i = 0; i < RepeatTypes.Length; i++)
                repeatTypes.Add(new ListPickerItem(i + 1, RepeatTypes[i]));

            var repeat = new FloatLabelPicker
            {
                Placeholder = Labels.Repeat,
                ItemsSource = repeatTypes
            };
            // Two-way, so choosing an item writes its ID back to CalendarItemRepeatTypeID.
            repeat.SetBinding(FloatLabelPicker.SelectedValueProperty, new Binding(nameof(EventViewModel.CalendarItemRepeatTypeID), BindingMode.TwoWay));
            layout.Children.Add(repeat);

            return new ScrollView { Content = layout };
        }

        /// <summary>
        /// A day picker and a time picker side by side; the time is hidden for all-day events.
        /// </summary>
        static View DayAndTime(string dayPath, string timePath)
        {
            var day = new DatePicker { HorizontalOptions = LayoutOptions.FillAndExpand }
                .Bind(DatePicker.DateProperty, dayPath);

            // The time picker has a fixed width, so the date picker takes the rest of the row.
            // InvertedBooleanConverter hides the time picker while AllDay is true.
            var time = new TimePicker { WidthRequest = 110 }
                .Bind(TimePicker.TimeProperty, timePath)
                .Bind(IsVisibleProperty, nameof(EventViewModel.AllDay), new InvertedBooleanConverter());

            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = App.Layouts.Margin / 2,
                Children = { day, time }
            };
        }
    }
}
