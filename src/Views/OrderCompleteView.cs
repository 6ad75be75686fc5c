/*
 * Shows a confirmation page for a finished order: an image, a heading, the order number and a
 * button for starting a new order. Nothing is loaded, so OnInitializing goes straight to building
 * the layout and sends any exception to OnInitializingError. Every view is positioned from a
 * HitBox inset from the page edges, either directly or through the view placed above it.
 */
using System;
using System.Threading.Tasks;
using Mobile.Core.Controls;
using Mobile.Core.Converters;
using Mobile.Core.ViewModels;
using Xamarin.Forms;

namespace Mobile.Core.Views
{
    public class OrderCompleteView : AuthenticatedContentPage<OrderCompleteViewModel>
    {
        public OrderCompleteView(int orderID)
        {
            ViewModel.OrderID = orderID;

            Title = Mobile.Core.Resources.Labels.OrderComplete;
        }

        protected override async void OnInitializing()
        {
            base.OnInitializing();

            try
            {
                await OnInitializingSuccessAsync();
            }
            catch (Exception ex)
            {
                OnInitializingError(ex);
            }
        }

        protected override async Task OnInitializingSuccessAsync()
        {
            RelativeLayout relativeLayout = new RelativeLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var hitBox = new HitBox();
            // Inset by Margin on every side: with a 400-wide page and a Margin of 16, the box
            // starts at x 16 and is 368 wide.
            relativeLayout.Children.Add(hitBox,
                Constraint.Constant(App.Layouts.Margin),
                Constraint.Constant(App.Layouts.Margin),
                Constraint.RelativeToParent((parent) => parent.Width - (App.Layouts.Margin * 2)),
                Constraint.RelativeToParent((parent) => parent.Height - (App.Layouts.Margin * 2)));
            
            var OrderCompleteImage = new Image()
            {
                Source = "order_complete.png",
                Aspect = Aspect.AspectFit
            };
            // Top is one eighth of the box's height, measured from the layout rather than the
            // box's Y, and height is one third; a 640-high box puts the image at y 80, 213.33
            // high.
            relativeLayout.Children.Add(OrderCompleteImage,
                Constraint.RelativeToView(hitBox, (parent, sibling) => sibling.X),
                Constraint.RelativeToView(hitBox, (parent, sibling) => sibling.Height / 8),
                Constraint.RelativeToView(hitBox, (parent, sibling) => sibling.Width),
                Constraint.RelativeToView(hitBox, (parent, sibling) => sibling.Height / 3));

            var YourOrderIsCompleteLabel = new Label()
            {
                Text = Mobile.Core.Resources.Labels.OrderIsComplete,
                FontSize = App.Fonts.Heading5,
                HorizontalTextAlignment = TextAlignment.Center
            };
            // Only x, y and width are constrained, so the label's height comes from measuring its
            // text; continuing the example with Margin 16 it starts at y 309.33.
            relativeLayout.Children.Add(YourOrderIsCompleteLabel,
                Constraint.RelativeToView(hitBox, (parent, sibling) => sibling.X),
                Constraint.RelativeToView(OrderCompleteImage,
                    (parent, sibling) => sibling.Y + sibling.Height + App.Layouts.Margin),
                Constraint.RelativeToView(hitBox, (parent, sibling) => sibling.Width));

            // The text joins the Order label, a space and the OrderIDFormat pattern, then fills
            // its placeholder with the bound OrderID.
            var OrderIDLabel = new Label()
            {
                FontSize = App.Fonts.Heading6,
                TextColor = App.Colors.Muted,
                HorizontalTextAlignment = TextAlignment.Center
            }.Bind(Label.TextProperty, "OrderID", (value) => string.Format(Mobile.Core.Resources.Labels.Order + " " + Mobile.Core.Resources.Labels.OrderIDFormat, value));
            // Sits directly under the heading with no gap and shares its x and width.
            relativeLayout.Children.Add(OrderIDLabel,
                Constraint.RelativeToView(YourOrderIsCompleteLabel, (parent, sibling) => sibling.X),
                Constraint.RelativeToView(YourOrderIsCompleteLabel,
                    (parent, sibling) => sibling.Y + sibling.Height),
                Constraint.RelativeToView(YourOrderIsCompleteLabel, (parent, sibling) => sibling.Width));

            var CreateNewOrderButton = App.Controls.PrimaryButton(Mobile.Core.Resources.Labels.CreateNewOrder).Bind(Button.CommandProperty, "CreateNewItemClicked");
            CreateNewOrderButton.VerticalOptions = LayoutOptions.End;
            // Pinned to the bottom of the box with a fixed 48 height: box Y 16 and height 640 give
            // a top of 608.
            relativeLayout.Children.Add(CreateNewOrderButton,
                Constraint.RelativeToView(hitBox, (parent, sibling) => sibling.X),
                Constraint.RelativeToView(hitBox,
                    (parent, sibling) => sibling.Y + sibling.Height - 48),
                Constraint.RelativeToView(hitBox, (parent, sibling) => sibling.Width),
                Constraint.Constant(48));
            
            Content = relativeLayout;
        }
    }
}
