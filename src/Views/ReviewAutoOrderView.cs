/*
 * Builds one scrolling checkout page, mostly bound to ReviewAutoOrderViewModel. The item rows and
 * the ship-method picker are not bound; they are rebuilt by hand when the view model raises
 * ItemsUpdated and ShipMethodsUpdated. Each appearance calls CalculateOrderAsync, and picking a
 * different ship method stores it and prices the order again. While the view model is busy, a
 * translucent loading layer covers the page, Place order is disabled and the back button is
 * swallowed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Mobile.Core.Controls;
using Mobile.Core.Converters;
using Mobile.Core.Gestures;
using Mobile.Core.Models;
using Mobile.Core.Resources;
using Mobile.Core.ViewModels;
using TeltaLor.WebService;
using Xamarin.Forms;

namespace Mobile.Core.Views
{
    /// <summary>
    /// Checkout of the autoship cart: when it starts and how often it repeats, where it ships, by
    /// which ship method and how it is paid, its lines and its totals, priced again on every
    /// appearance. Place order submits it; the view model then opens the completion page.
    /// </summary>
    public class ReviewAutoOrderView : AuthenticatedContentPage<ReviewAutoOrderViewModel>
    {
        /// <summary>
        /// Holds the item rows, which RenderItems clears and refills; it is not data-bound.
        /// </summary>
        private StackLayout _items;
        private Picker _shipMethods;
        /// <summary>
        /// Stays true while RenderShipMethods fills the picker, so the SelectedIndexChanged handler
        /// ignores the index changes that filling causes.
        /// </summary>
        private bool _updatingShipMethods;

        public ReviewAutoOrderView()
        {
            Title = Labels.Checkout;
            Padding = 0;
            // Both handlers rebuild controls, so each rebuild is posted to the main thread
            // whichever thread raises the event.
            ViewModel.ItemsUpdated += (sender, items) => Device.BeginInvokeOnMainThread(() => RenderItems(items));
            ViewModel.ShipMethodsUpdated += (sender, shipMethodID) => Device.BeginInvokeOnMainThread(() => RenderShipMethods(shipMethodID));
            Content = BuildUI();
        }

        protected override async void OnAuthenticatedAppearing()
        {
            // The view model reloads the session as the page appears, then the order is priced.
            base.OnAuthenticatedAppearing();

            // Pricing runs on each appearance, not only the first, so coming back to the page
            // prices the order again.
            await ViewModel.CalculateOrderAsync();
        }

        /// <summary>
        /// Returning true marks the press as handled. While busy this short-circuits to true;
        /// otherwise the base handling decides.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // No leaving while the order is being priced or submitted.
            return ViewModel.IsBusy || base.OnBackButtonPressed();
        }

        View BuildUI()
        {
            var layout = new StackLayout { Spacing = 0 };

            // Place order runs the view model's OnCheckoutClicked command and is disabled while
            // IsBusy is true, so a submit cannot start during pricing or another submit.
            var placeOrder = App.Controls.PrimaryButton(Labels.PlaceOrder.ToUpperInvariant())
                .Bind(Button.CommandProperty, nameof(ReviewAutoOrderViewModel.OnCheckoutClicked))
                .Bind(IsEnabledProperty, nameof(ReviewAutoOrderViewModel.IsBusy), new InvertedBooleanConverter());
            layout.Children.Add(new ContentView { Padding = new Thickness(App.Layouts.Margin), Content = placeOrder });

            // Schedule
            var startDate = new DatePicker { MinimumDate = DateTime.Today }
                .Bind(DatePicker.DateProperty, nameof(ReviewAutoOrderViewModel.StartDate));
            // The choices are every FrequencyTypes value, each labeled by
            // AutoOrderDetailView.FrequencyLabel from its integer value; the start date above
            // cannot be set earlier than today.
            var frequency = new FloatLabelPicker
            {
                Placeholder = Labels.Frequency,
                ItemsSource = Enum.GetValues(typeof(FrequencyTypes)).Cast<FrequencyTypes>()
                    .Select(f => new ListPickerItem(f, AutoOrderDetailView.FrequencyLabel((int)f)))
                    .ToList()
            }.Bind(FloatLabelPicker.SelectedValueProperty, nameof(ReviewAutoOrderViewModel.Frequency));
            layout.Children.Add(new ListItemLayout
            {
                PrimaryIcon = new Image { Source = "icon_autoship.png" },
                PrimaryContent = new List<View>
                {
                    App.Controls.PrimaryContentLabel(Labels.NextRunDate),
                    startDate,
                    frequency
                }
            });
            layout.Children.Add(App.Controls.ListItemSeparator());

            // Shipping address
            Func<string, Label> addressLine = path => App.Controls.SecondaryContentLabel().Bind(Label.TextProperty, "ShoppingContext.ShippingAddress." + path);
            // The address lines bind to paths under ShoppingContext.ShippingAddress, and tapping
            // the row pushes ChooseAutoOrderShippingAddressView.
            layout.Children.Add(new ListItemLayout
            {
                PrimaryIcon = new Image { Source = "icon_home.png" },
                PrimaryContent = new List<View>
                {
                    App.Controls.PrimaryContentLabel(Labels.ShippingAddress),
                    addressLine(nameof(ShippingAddress.FullName)),
                    addressLine(nameof(ShippingAddress.AddressDisplay)),
                    addressLine(nameof(ShippingAddress.CityStateZip))
                },
                PrimaryGestures = new List<IGestureRecognizer>
                {
                    GestureRecognizerFactory.AnimatedTapAsync(async view => await App.Navigation.PushAsync(new ChooseAutoOrderShippingAddressView()))
                }
            });
            layout.Children.Add(App.Controls.ListItemSeparator());

            // Ship method
            _shipMethods = new Picker { Title = Labels.ShipMethod, ItemDisplayBinding = new Binding(nameof(ShipMethod.ShipMethodDescription)) };
            _shipMethods.SelectedIndexChanged += async (sender, e) =>
            {
                var shipMethod = _shipMethods.SelectedItem as ShipMethod;
                // Skips changes made by RenderShipMethods, a cleared selection and a pick equal to
                // the context's current ship method, so only a real user change reaches the view
                // model.
                if (_updatingShipMethods || shipMethod == null || shipMethod.ShipMethodID == ViewModel.ShoppingContext.ShipMethodID)
                    return;

                // The two calls are awaited in this order, so pricing starts only after the new
                // ship method ID is stored.
                await ViewModel.SetShipMethodIDAsync(shipMethod.ShipMethodID);
                await ViewModel.CalculateOrderAsync();
            };
            layout.Children.Add(new ListItemLayout
            {
                PrimaryIcon = new Image { Source = "icon_local_shipping.png" },
                PrimaryContent = new List<View> { App.Controls.PrimaryContentLabel(Labels.ShipMethod), _shipMethods }
            });
            layout.Children.Add(App.Controls.ListItemSeparator());

            // Payment method
            layout.Children.Add(new ListItemLayout
            {
                PrimaryIcon = new Image { Source = "icon_payment.png" },
                PrimaryContent = new List<View>
                {
                    App.Controls.PrimaryContentLabel(Labels.PaymentMethod),
                    App.Controls.SecondaryContentLabel().Bind(Label.TextProperty, "ShoppingContext.PaymentMethod", value => value != null ? value.ToString() : Labels.ChoosePaymentMethod)
                },
                PrimaryGestures = new List<IGestureRecognizer>
                {
                    GestureRecognizerFactory.AnimatedTapAsync(async view => await App.Navigation.PushAsync(new ChooseAutoOrderPaymentMethodView()))
                }
            });
            layout.Children.Add(App.Controls.Separator());

            // Lines and totals
            layout.Children.Add(App.Controls.Subheader(Labels.Items));
            // RenderItems fills this container when ItemsUpdated fires.
            _items = new StackLayout { Spacing = 0 };
            layout.Children.Add(_items);

            // Totals bind by path under Order; money amounts go through CurrencySignConverter,
            // while BV and CV use the format strings from Labels.
            var totals = new StackLayout { Spacing = App.Layouts.Margin / 4, Padding = new Thickness(App.Layouts.Margin) };
            totals.Children.Add(Total(Labels.Items, "Order.SubTotal", new CurrencySignConverter()));
            totals.Children.Add(Total(Labels.ShippingTotal, "Order.ShippingTotal", new CurrencySignConverter()));
            totals.Children.Add(Total(Labels.TaxTotal, "Order.TaxTotal", new CurrencySignConverter()));
            // With sets both the label and the value of the order total to bold.
            totals.Children.Add(Total(Labels.OrderTotal, "Order.Total", new CurrencySignConverter()).With(t => t.Value.FontAttributes = t.Label.FontAttributes = FontAttributes.Bold));
            totals.Children.Add(Total(Labels.BV, "Order.BusinessVolumeTotal", null, Labels.BVFormat));
            totals.Children.Add(Total(Labels.CV, "Order.CommissionableVolumeTotal", null, Labels.CVFormat));
            layout.Children.Add(totals);

            var root = new Grid();
            root.Children.Add(new ScrollView { Content = layout });
            // It shares the Grid cell with the scroll view and is added after it, so it lies on
            // top; its 0.6-alpha white dims the page while IsBusy is true.
            root.Children.Add(new LoadingLayout { BackgroundColor = Color.FromRgba(255, 255, 255, 0.6) }
                .Bind(IsVisibleProperty, nameof(ReviewAutoOrderViewModel.IsBusy)));
            return root;
        }

        /// <summary>
        /// Makes one total row: the label stretches, and the value is right-aligned and bound to
        /// path with the converter when one is given, or with format otherwise.
        /// </summary>
        static DefinitionListLayout Total(string label, string path, IValueConverter converter, string format = null)
        {
            var row = new DefinitionListLayout();
            row.Label.Text = label;
            // -1 is the Xamarin.Forms unset width request, so FillAndExpand decides the label's
            // width.
            row.Label.WidthRequest = -1;
            row.Label.HorizontalOptions = LayoutOptions.FillAndExpand;
            row.Value.HorizontalTextAlignment = TextAlignment.End;
            if (converter != null)
                row.Value.Bind(Label.TextProperty, path, converter);
            else
                row.Value.Bind(Label.TextProperty, path, format);
            return row;
        }

        /// <summary>
        /// Rebuilds the picker from the priced order's ship methods and selects the one matching
        /// shipMethodID; with no order or no match, nothing is selected.
        /// </summary>
        void RenderShipMethods(int shipMethodID)
        {
            var shipMethods = ViewModel.Order?.ShipMethods ?? new ShipMethod[0];

            // The flag is set before ItemsSource and SelectedItem change and cleared in finally
            // even if they throw, so the selection handler does not store or re-price on these
            // programmatic changes.
            _updatingShipMethods = true;
            try
            {
                _shipMethods.ItemsSource = shipMethods.ToList();
                _shipMethods.SelectedItem = shipMethods.FirstOrDefault(c => c.ShipMethodID == shipMethodID);
            }
            finally
            {
                _updatingShipMethods = false;
            }
        }

        /// <summary>
        /// Rebuilds the line rows from scratch each time; prices use the market culture from
        /// CurrencySignConverter when it gives one, and the device culture otherwise.
        /// </summary>
        void RenderItems(List<CartItemViewModel> items)
        {
            _items.Children.Clear();

            var culture = CurrencySignConverter.MarketCulture() ?? CultureInfo.CurrentCulture;
            for (var i = 0; i < items.Count; i++)
            {
                var item = items[i];
                // Separators go only between rows, so none appears before the first row.
                if (i > 0)
                    _items.Children.Add(App.Controls.ListItemSeparator());

                // The second line shows the price and then the BV rounded to a whole number; for
                // example, price 19.99 and BV 15.4 in en-US give "$19.99 (15 x)", where x is the
                // Labels.BV text.
                _items.Children.Add(new ListItemLayout
                {
                    // The item's picture, or the bundled placeholder when it has no valid address.
                    PrimaryIcon = new WebImage { Aspect = Aspect.AspectFit, DefaultImage = "icon_missingimage.png", ImageUrl = item.ImageUrl },
                    PrimaryContent = new List<View>
                    {
                        App.Controls.MultilineLabel(item.ItemDescription),
                        App.Controls.SecondaryContentLabel(string.Format("{0} ({1:N0} {2})", item.Price.ToString("c", culture), item.BusinessVolume, Labels.BV)),
                        App.Controls.SecondaryContentLabel(string.Format(Labels.ItemQuantityFormat, item.Quantity))
                    }
                });
            }

            // An empty cart gets a single message row instead of no rows.
            if (items.Count == 0)
                _items.Children.Add(new ContentView { Padding = new Thickness(App.Layouts.Margin, 0), Content = App.Controls.SecondaryContentLabel(Labels.CartIsEmpty) });
        }
    }
}
