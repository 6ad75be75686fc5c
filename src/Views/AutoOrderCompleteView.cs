/*
 * Shows the confirmation page after an autoship order is set up. The constructor stores the order
 * ID on the view model and sets the title, and OnInitializing builds the layout through
 * OnInitializingSuccessAsync, sending any exception to OnInitializingError. The layout is a
 * RelativeLayout in which an inset HitBox acts as the reference frame: the icon, heading, order ID
 * label and bottom button are all placed from the HitBox or from the element above them.
 */
using System;

using Xamarin.Forms;

using Mobile.Core.Controls;
using Mobile.Core.ViewModels;

namespace Mobile.Core.Views
{
	public class AutoOrderCompleteView : AuthenticatedContentPage<AutoOrderCompleteViewModel>
	{
		public AutoOrderCompleteView (int orderID)
		{
            // The order ID label binds to AutoOrderID, so this value is what it formats and shows.
            ViewModel.AutoOrderID = orderID;
            base.Title = Mobile.Core.Resources.Labels.OrderComplete;
		}

        /// <summary>
        /// Being async void, nothing can await this, so build failures are routed to OnInitializingError here.
        /// </summary>
        protected override async void OnInitializing()
        {
            base.OnInitializing();

            try
            {
                await OnInitializingSuccessAsync();
            }

            catch (Exception ex)
            {
                this.OnInitializingError(ex);
            }
        }

        protected override async System.Threading.Tasks.Task OnInitializingSuccessAsync()
        {
            var layout = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions   = LayoutOptions.FillAndExpand
            };

            // The HitBox is inset by the margin on every side, and every other child is positioned
            // from it; with a margin of 16 and a 360x640 parent it spans 328x608 at (16,16).
            var hitBox = new HitBox();

            layout.Children.Add(hitBox,
                Constraint.Constant(App.Layouts.Margin),
                Constraint.Constant(App.Layouts.Margin),
                Constraint.RelativeToParent(parent => parent.Width - (App.Layouts.Margin * 2)),
                Constraint.RelativeToParent(parent => parent.Height - (App.Layouts.Margin * 2)));

            var icon = new Image
            {
                Source  = "order_complete.png",
                Aspect = Aspect.AspectFit,
            };

            // The Y is one eighth of the HitBox height measured from the layout top, and the
            // height is one third of the HitBox height; for a 608-tall HitBox that is Y 76 and
            // height about 202.7.
            layout.Children.Add(icon,
                Constraint.RelativeToView(hitBox, (parent, sibling) => { return sibling.X; }),
                Constraint.RelativeToView(hitBox, (parent, sibling) => { return sibling.Height / 8; }),
                Constraint.RelativeToView(hitBox, (parent, sibling) => { return sibling.Width; }),
                Constraint.RelativeToView(hitBox, (parent, sibling) => { return sibling.Height / 3; }));

            var thanksLabel = new Label
            {
                Text                 = "Your autoship is set up!",
                FontSize             = App.Fonts.Heading5,
                HorizontalTextAlignment = TextAlignment.Center
            };

            // No height constraint is given, so the label takes its measured height, and its top
            // sits one margin below the icon's bottom edge.
            layout.Children.Add(thanksLabel,
                Constraint.RelativeToView(hitBox, (parent, sibling) => { return sibling.X; }),
                Constraint.RelativeToView(icon, (parent, sibling) => { return sibling.Y + sibling.Height + App.Layouts.Margin; }),
                Constraint.RelativeToView(hitBox, (parent, sibling) => { return sibling.Width; }));

            // The converter uses the joined Order label and OrderIDFormat as the format string, so
            // any placeholder for the ID must come from those resource strings.
            var orderIDLabel = new Label
            {
                FontSize             = App.Fonts.Heading6,
                TextColor            = App.Colors.Muted,
                HorizontalTextAlignment = TextAlignment.Center
            }.Bind(Label.TextProperty, "AutoOrderID", (value) => (string.Format(Mobile.Core.Resources.Labels.Order + " " + Mobile.Core.Resources.Labels.OrderIDFormat, value)));

            layout.Children.Add(orderIDLabel,
                Constraint.RelativeToView(thanksLabel, (parent, sibling) => { return sibling.X; }),
                Constraint.RelativeToView(thanksLabel, (parent, sibling) => { return sibling.Y + sibling.Height; }),
                Constraint.RelativeToView(thanksLabel, (parent, sibling) => { return sibling.Width; }));

            // Clicking replaces the master page's Detail with a new NavigationPage instead of
            // pushing onto the current stack, and App.Navigation is reassigned afterwards so later
            // navigation goes to the new stack.
            var continueShoppingButton = App.Controls.PrimaryButton("Create a new autoship");
            continueShoppingButton.VerticalOptions = LayoutOptions.End;
            continueShoppingButton.Clicked += async(sender, e) => {
                App.MasterPage.Detail = new NavigationPage(new AutoOrderItemCategoryListView());
                App.Navigation = App.MasterPage.Detail.Navigation;
            };

            // The Y is the HitBox bottom minus the button's fixed 48 height, so the button sits
            // flush with the HitBox bottom; with HitBox Y 16 and height 608 that gives 576.
            layout.Children.Add(continueShoppingButton,
                Constraint.RelativeToView(hitBox, (parent, sibling) => { return sibling.X; }),
                Constraint.RelativeToView(hitBox, (parent, sibling) => { return sibling.Y + sibling.Height - 48; }),
                Constraint.RelativeToView(hitBox, (parent, sibling) => { return sibling.Width; }),
                Constraint.Constant(48));

            Content = layout;
        }
	}
}
