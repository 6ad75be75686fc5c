/*
 * Builds the auto-order cart page: a fixed header with the item count, the subtotal and a checkout
 * button, above a scrolling list of item cards. OnInitializing loads the cart.
 * OnInitializingSuccessAsync then assembles RootLayout from Header() and ItemList(), and
 * ItemList() builds one Item() card per entry in ViewModel.Items. The header controls are bound by
 * path to CartItemsCount and CartItemsSubtotal, so they refresh as those change. The item list is
 * built once and only changes when a delete handler finds a card by its ClassId and removes it.
 * Each card's quantity controls are bound to their own CartItemViewModel rather than to the page's
 * view model.
 */
using Mobile.Core.Controls;
using Mobile.Core.Converters;
using Mobile.Core.Gestures;
using Mobile.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Mobile.Core.Views
{
    public class AutoOrderCartView : AuthenticatedContentPage<ViewModels.AutoOrderCartViewModel>
    {
        /// <summary>
        /// Keeps the stack of item cards after ItemList() builds it, so the delete handlers in
        /// Item() can find and remove a card later.
        /// </summary>
        StackLayout _itemListLayout;
        private StackLayout ItemListLayout
        {
            get { return _itemListLayout; }
            set
            {
                // Change notification is raised only when a different layout instance is assigned.
                if (_itemListLayout == value)
                    return;

                _itemListLayout = value;
                OnPropertyChanged("ItemListLayout");
            }
        }

        /// <summary>
        /// Replaced on every call to OnInitializingSuccessAsync and then assigned as the page
        /// Content.
        /// </summary>
        RelativeLayout _rootLayout;
        private RelativeLayout RootLayout
        {
            get { return _rootLayout; }
            set
            {
                if (_rootLayout == value)
                    return;

                _rootLayout = value;
                OnPropertyChanged("RootLayout");
            }
        }

        public AutoOrderCartView()
            : base()
        {
            Title = Mobile.Core.Resources.Labels.YourCart;
        }

        /// <summary>
        /// The cart must be loaded before the layout is built, because ItemList() reads
        /// ViewModel.Items once. Payment methods are fetched after the page content is set, so they
        /// do not delay showing the cart. A failure is routed to OnInitializingError.
        /// </summary>
        protected override async void OnInitializing()
        {
            base.OnInitializing();

            try
            {
                await ViewModel.GetCartAsync();
                await OnInitializingSuccessAsync();
                await ViewModel.GetCustomerPaymentMethodsAsync();
            }
            catch (Exception ex)
            {
                OnInitializingError(ex);
            }
        }

        /// <summary>
        /// Runs only after GetCartAsync has filled ViewModel.Items, because ItemList() reads that
        /// collection during this build.
        /// </summary>
        protected override async System.Threading.Tasks.Task OnInitializingSuccessAsync()
        {
            RootLayout = new RelativeLayout()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            var header = Header();

            // The header is pinned at the top left and spans the parent's width; its height comes
            // from its own content.
            RootLayout.Children.Add(
                header,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent((parent) => { return parent.Width; })
            );

            var content = new StackLayout()
            {
                IsClippedToBounds = true,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };
            var itemScrollview = new ScrollView()
            {
                IsClippedToBounds = true,
                BackgroundColor = Color.FromHex("#EEEEEE"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = ItemList()
            };
            content.Children.Add(itemScrollview);

            // The list sits directly below the header and fills the remaining height. For example,
            // with a parent 800 high and a header 180 high, the list starts at y 180 and is 620
            // high.
            RootLayout.Children.Add(
                content,
                xConstraint: Constraint.RelativeToView(header, (parent, sibling) => { return sibling.X; }),
                yConstraint: Constraint.RelativeToView(header, (parent, sibling) => { return sibling.Height; }),
                widthConstraint: Constraint.RelativeToParent((parent) => { return parent.Width; }),
                heightConstraint: Constraint.RelativeToView(header, (parent, sibling) => { return parent.Height - sibling.Height; })
            );

            // The gradient strip is added after the list, so it draws over the list's top 8 units
            // and appears as a shadow under the header.
            var shadow = new Controls.HorizontalGradient()
            {
                Orientation = HorizontalGradientOrientation.Down
            };

            RootLayout.Children.Add(
                shadow,
                xConstraint: Constraint.RelativeToView(content, (parent, sibling) => { return sibling.X; }),
                yConstraint: Constraint.RelativeToView(content, (parent, sibling) => { return sibling.Y; }),
                widthConstraint: Constraint.RelativeToView(header, (parent, sibling) => { return sibling.Width; }),
                heightConstraint: Constraint.Constant(8)
            );

            // Content is assigned last, once the whole tree and its constraints are in place.
            Content = RootLayout;
        }

        protected Layout<View> Header()
        {
            var container = new StackLayout()
            {
                BackgroundColor = Color.White,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Spacing = 0
            };

            var content = new StackLayout()
            {
                BackgroundColor = Color.White,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(App.Layouts.Margin),
                Spacing = App.Layouts.Margin / 2
            };

            var summary = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Fill,
                Spacing = App.Layouts.Margin / 4
            };
            var itemCount = App.Controls.PrimaryContentLabel();
            itemCount.HorizontalOptions = LayoutOptions.Fill;
            // Chooses the singular unit only when the count is exactly 1, so 0 and 3 both use the
            // plural. The bound value must be an int for the cast to succeed.
            itemCount.SetBinding(Label.TextProperty, new Binding()
            {
                Path = "CartItemsCount",
                Converter = new ValueConverter<string>((value) =>
                {
                    var format = Mobile.Core.Resources.Labels.CartSummaryFormat;
                    var count = (int)value;
                    var unit = count == 1 
                        ? Mobile.Core.Resources.Labels.Item.ToLowerInvariant() 
                        : Mobile.Core.Resources.Labels.Items.ToLowerInvariant();
                    return String.Format(format, count, unit); 
                })
            });
            summary.Children.Add(itemCount);

            var itemsSubtotal = App.Controls.PrimaryContentLabel();
            itemsSubtotal.HorizontalOptions = LayoutOptions.Fill;
            itemsSubtotal.FontAttributes = FontAttributes.Bold;
            itemsSubtotal.TextColor = App.Colors.Primary;
            itemsSubtotal.SetBinding(Label.TextProperty, new Binding() { Path = "CartItemsSubtotal", Converter = new CurrencySignConverter() });
            summary.Children.Add(itemsSubtotal);

            content.Children.Add(summary);

            // All three bindings key off CartItemsCount. When the count is 0, the button is
            // disabled, drawn at half opacity and shows the upper-cased CartIsEmpty text instead
            // of ProceedToCheckout.
            var checkoutButton = App.Controls.PrimaryButton()
                .Bind(Button.IsEnabledProperty, "CartItemsCount", (value) => { return (int)value > 0; })
                .Bind(Button.OpacityProperty, "CartItemsCount", (value) => { return (int)value > 0 ? 1.0 : 0.5; })
                .Bind(Button.TextProperty, "CartItemsCount", (value) => { return ((int)value > 0 ? Mobile.Core.Resources.Labels.ProceedToCheckout : Mobile.Core.Resources.Labels.CartIsEmpty).ToUpperInvariant(); });
            checkoutButton.HorizontalOptions = LayoutOptions.FillAndExpand;
            // Without a stored payment method, the chooser page is opened with gotoCheckout set to
            // true instead of going straight to the review page.
            checkoutButton.Clicked += async (sender, e) =>
            {
                // User has payment methods, proceed to review page
                if (ViewModel.hasPaymentMethod)
                    await App.Navigation.PushAsync(new ReviewAutoOrderView());
                else
                    await App.Navigation.PushAsync(new ChooseAutoOrderPaymentMethodView(gotoCheckout: true));
            };
            content.Children.Add(checkoutButton);

            container.Children.Add(content);

            return container;
        }

        /// <summary>
        /// Items are read once here, so items added to the view model later do not appear; an empty
        /// Items collection yields an empty padded stack.
        /// </summary>
        protected Layout<View> ItemList()
        {
            ItemListLayout = new StackLayout()
            {
                IsClippedToBounds = true,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(App.Layouts.Margin),
                Spacing = App.Layouts.Margin / 2
            };

            foreach (var item in ViewModel.Items)
            {
                ItemListLayout.Children.Add(Item(item));
            }

            return ItemListLayout;
        }

        protected Layout<View> Item(CartItemViewModel item)
        {
            // The item ID string is the key the delete handler uses to find this card inside
            // ItemListLayout.
            var container = new RelativeLayout()
            {
                ClassId = item.ID.ToString(), // For finding by remove callback only!
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var content = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0),
                Spacing = App.Layouts.Margin / 2
            };

            // Falls back to the bundled placeholder image when ImageUrl is null or empty.
            var itemImage = new Xamarin.Forms.Image()
            {
                Source = !String.IsNullOrEmpty(item.ImageUrl)
                            ? ImageSource.FromUri(new Uri(item.ImageUrl))
                            : ImageSource.FromFile("icon_missingimage.png")
            };
            var itemDescription = App.Controls.MultilineLabel(item.ItemDescription);
            // The price is formatted as currency in the market's culture, and business volume uses
            // N0 (grouped, no decimals). For example, in en-US a price of 25 with a BV of 1234.5
            // gives "$25.00 (1,235 " followed by the BV label and ")".
            var itemPrice = App.Controls.SecondaryContentLabel(String.Format("{0} ({1:N0} {2})", item.Price.ToString("c", new CultureInfo(App.Identity.Market.CultureCode)), item.BusinessVolume, Mobile.Core.Resources.Labels.BV));

            var actions = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(App.Layouts.Margin, 0, App.Layouts.Margin, App.Layouts.Margin),
                Spacing = App.Layouts.Margin
            };

            // The picker stays hidden and is opened through quantityButton's Focus call. Its
            // binding context is the item, so SelectedValue tracks item.Quantity.
            var quantity = App.Controls.ItemQuantityPicker();
            quantity.IsVisible = false;
            quantity.BindingContext = item;
            quantity.SetBinding(ListPicker.SelectedValueProperty, "Quantity");
            // Only item.ID is passed to the update call, so the chosen quantity has to reach the
            // view model through the Quantity binding on the item.
            quantity.SelectedIndexChanged += async (sender, e) =>
            {
                await ViewModel.UpdateItemQuantityAsync(item.ID);
            };
            actions.Children.Add(quantity);

            // The Delete text passed to the factory is replaced by the bound text, which shows the
            // item's current quantity through ItemQuantityFormat.
            var quantityButton = App.Controls.TinySecondaryButton(Mobile.Core.Resources.Labels.Delete)
                .Bind(Button.TextProperty, "Quantity", (value) => { return String.Format(Mobile.Core.Resources.Labels.ItemQuantityFormat, value); });
            quantityButton.BindingContext = item;
            quantityButton.Clicked += (sender, e) =>
            {
                quantity.Focus();
            };
            actions.Children.Add(quantityButton);

            var deleteButton = App.Controls.TinySecondaryButton(Mobile.Core.Resources.Labels.Delete);
            // The item is removed in the view model first; the card is animated and detached only
            // after that await returns.
            deleteButton.Clicked += async (sender, e) =>
            {
                await ViewModel.RemoveItemFromCartAsync(item.ID);

                // If no card has a matching ClassId, the screen is left unchanged.
                var sibling = ItemListLayout.Children.FirstOrDefault(c => { return c.ClassId == item.ID.ToString(); });
                if (sibling != null)
                {
                    // The scale is not awaited, so it runs at the same time as the fade; both last
                    // 500 ms, and the card is removed once the fade completes.
                    sibling.ScaleTo(0.5, 500, Easing.CubicOut);
                    await sibling.FadeTo(0, 500, Easing.CubicOut);
                    ItemListLayout.Children.Remove(sibling);
                    // Forces the remaining cards to re-layout so they close the gap left by the
                    // removed card.
                    ItemListLayout.ForceLayout();
                }
            };
            actions.Children.Add(deleteButton);

            // Tapping the card sends ViewProductCommand with item.ItemID, which is a different
            // field from item.ID, the key used for cart updates and removal.
            var itemLayout = new Controls.ListItemLayout()
            {
                PrimaryIcon = itemImage,
                PrimaryContent = new List<View>() { itemDescription, itemPrice },
                PrimaryGestures = new List<IGestureRecognizer>() { GestureRecognizerFactory.TapCommand("ViewProductCommand", item.ItemID) }
            };
            content.Children.Add(itemLayout);
            content.Children.Add(actions);

            container.Children.Add(content,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent((parent) => { return parent.Width; })
            );

            // The card background gets the same position and size as the content and is moved to
            // the bottom of the drawing order, so it renders behind the content.
            var shadow = new CardView();
            container.Children.Add(
                shadow,
                xConstraint: Constraint.RelativeToView(content, (parent, sibling) => { return sibling.X; }),
                yConstraint: Constraint.RelativeToView(content, (parent, sibling) => { return sibling.Y; }),
                widthConstraint: Constraint.RelativeToView(content, (parent, sibling) => { return sibling.Width; }),
                heightConstraint: Constraint.RelativeToView(content, (parent, sibling) => { return sibling.Height; })
            );

            container.LowerChild(shadow);

            return container;
        }
    }
}
