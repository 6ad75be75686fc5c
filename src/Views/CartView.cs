/*
 * Shows the saved order cart as rows built in code. Each time the page appears, it loads the
 * current order session, fetches item details for the cart lines and rebuilds the page. A line
 * whose item is not returned gets no row. A quantity change is written straight into the session's
 * cart line and saved. Delete removes the line, saves and rebuilds. After each change,
 * UpdateSummary recomputes the count and subtotal from the rows and enables checkout only when the
 * count is above zero.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Mobile.Core.Controls;
using Mobile.Core.Converters;
using Mobile.Core.Gestures;
using Mobile.Core.Models;
using Mobile.Core.Repositories;
using Mobile.Core.Resources;
using Mobile.Core.ViewModels;
using Xamarin.Forms;

namespace Mobile.Core.Views
{
    /// <summary>
    /// The order cart: each line with its price, a quantity picker and Delete, the item count and
    /// subtotal, and the way on to checkout. Quantities and deletions are saved to the cart at
    /// once. It is rebuilt from the saved cart every time it appears, as other pages add to it.
    /// </summary>
    public class CartView : AuthenticatedContentPage
    {
        /// <summary>
        /// Set by LoadAsync and null until a load gets the session. SaveQuantity and Remove check
        /// for null.
        /// </summary>
        private OrderSession _session;
        /// <summary>
        /// One row per cart line whose item was found. Each successful load replaces the whole
        /// list.
        /// </summary>
        private List<CartItemViewModel> _items = new List<CartItemViewModel>();
        /// <summary>
        /// Made anew by every BuildUI. UpdateSummary writes to the current pair.
        /// </summary>
        private Label _summary;
        private Button _checkout;

        public CartView()
        {
            Title = Labels.YourCart;
            Padding = 0;
            // Shown until the first load ends and BuildUI replaces Content.
            Content = new LoadingLayout();
        }

        protected override async void OnAuthenticatedAppearing()
        {
            base.OnAuthenticatedAppearing();

            try
            {
                // BuildUI runs even after a failed load, so the page leaves the loader and shows
                // the earlier rows or the empty cart.
                await LoadAsync();
            }
            catch (Exception ex)
            {
                this.LogWithAlert(ex, Labels.Error_LoadingListFailed);
            }

            BuildUI();
        }

        async Task LoadAsync()
        {
            // Read again on each appearance, because other pages may have added lines.
            _session = await new ShoppingCartSessionRepository().GetCurrentSessionAsync<OrderSession>();

            var lines = _session.Cart.Items;
            var items = new List<CartItemViewModel>();
            // An empty cart skips the item service call.
            if (lines.Count > 0)
            {
                // One call covers all the lines' item IDs, using the session's configuration. A
                // null reply counts as no items found.
                var available = await App.DataService.GetItemsAsync(lines.Select(c => c.ItemID).ToArray(), _session.GetConfiguration()) ?? new Item[0];
                foreach (var line in lines)
                {
                    // Lines are matched to items by ItemID, so two lines for the same item each
                    // get a row.
                    var item = available.FirstOrDefault(c => c.ItemID == line.ItemID);
                    if (item != null)
                        items.Add(new CartItemViewModel(item, line));
                }
            }

            // Assigned only after every step has succeeded, so a failure keeps the previous rows.
            _items = items;
        }

        void BuildUI()
        {
            var layout = new StackLayout { Spacing = 0 };

            _summary = App.Controls.PrimaryContentLabel(isBold: true);
            // The summary and checkout controls exist before the rows are added, so UpdateSummary
            // can fill them.
            _checkout = App.Controls.PrimaryButton();
            _checkout.Clicked += async (sender, e) => await App.Navigation.PushAsync(new ReviewOrderView());
            layout.Children.Add(new StackLayout
            {
                Padding = new Thickness(App.Layouts.Margin),
                Spacing = App.Layouts.Margin / 2,
                Children = { _summary, _checkout }
            });
            layout.Children.Add(App.Controls.Separator());

            // With no rows the empty-cart layout appears below the summary, which then reads zero
            // items.
            if (_items.Count == 0)
                layout.Children.Add(new EmptyListLayout(Labels.CartIsEmpty, "emptylist_orders.png"));

            for (var i = 0; i < _items.Count; i++)
            {
                // Separators go between rows, not before the first row.
                if (i > 0)
                    layout.Children.Add(App.Controls.ListItemSeparator());
                layout.Children.Add(Line(_items[i]));
            }

            UpdateSummary();
            Content = new ScrollView { Content = layout };
        }

        View Line(CartItemViewModel item)
        {
            // Falls back to the device culture when there is no market culture.
            var culture = CurrencySignConverter.MarketCulture() ?? CultureInfo.CurrentCulture;
            // The item's picture, or the bundled placeholder when it has no valid address.
            var image = new WebImage { Aspect = Aspect.AspectFit, DefaultImage = "icon_missingimage.png", ImageUrl = item.ImageUrl };

            var quantity = App.Controls.ItemQuantityPicker();
            quantity.Title = item.ItemDescription;
            quantity.BindingContext = item;
            // The two-way binding writes the picked value into item.Quantity, which SaveQuantity
            // then compares with the cart line.
            quantity.SetBinding(ListPicker.SelectedValueProperty, new Binding(nameof(CartItemViewModel.Quantity), BindingMode.TwoWay));
            quantity.SelectedIndexChanged += (sender, e) => SaveQuantity(item);

            var delete = App.Controls.TinySecondaryButton(Labels.Delete);
            // Each row's handlers capture that row's view model.
            delete.Clicked += (sender, e) => Remove(item);

            return new ListItemLayout
            {
                PrimaryIcon = image,
                PrimaryContent = new List<View>
                {
                    App.Controls.MultilineLabel(item.ItemDescription),
                    App.Controls.SecondaryContentLabel(string.Format("{0} ({1:N0} {2})", item.Price.ToString("c", culture), item.BusinessVolume, Labels.BV)),
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Spacing = App.Layouts.Margin,
                        Children = { quantity, delete }
                    }
                },
                PrimaryGestures = new List<IGestureRecognizer>
                {
                    GestureRecognizerFactory.AnimatedTapAsync(async view => await App.Navigation.PushAsync(new ItemView(item.ItemID)))
                }
            };
        }

        void SaveQuantity(CartItemViewModel item)
        {
            // Found by the line's ID, not ItemID, so lines for the same item stay separate. An
            // event with no real change returns here without saving.
            var line = _session?.Cart.Items.FirstOrDefault(c => c.ID == item.ID);
            if (line == null || line.Quantity == item.Quantity)
                return;

            line.Quantity = item.Quantity;
            // Saved at once, so there is nothing for the member to confirm.
            _session.Cart.SaveChanges();
            // Only the summary changes. The rows are not rebuilt.
            UpdateSummary();
        }

        void Remove(CartItemViewModel item)
        {
            if (_session == null)
                return;

            // The cart is changed and saved before the row is dropped. The full rebuild then shows
            // the empty layout when the last line goes.
            _session.Cart.Remove(item.ID);
            _session.Cart.SaveChanges();
            _items.Remove(item);
            BuildUI();
        }

        void UpdateSummary()
        {
            // The count sums quantities, not lines. For example, rows of 2 × 10.00 and 1 × 25.00
            // give a count of 3 and a subtotal of 45.00.
            var count = _items.Sum(c => c.Quantity);
            var subtotal = _items.Sum(c => c.Quantity * c.Price);

            // "3 items $45.00": the count with its unit, then the subtotal.
            var unit = count == 1 ? Labels.Item.ToLowerInvariant() : Labels.Items.ToLowerInvariant();
            // The subtotal is appended after two spaces, outside the format string.
            _summary.Text = string.Format(Labels.CartSummaryFormat, count, unit) + "  " + subtotal.ToString("c", CurrencySignConverter.MarketCulture() ?? CultureInfo.CurrentCulture);
            // A count of zero shows the cart-empty label on a disabled button.
            _checkout.Text = (count > 0 ? Labels.ProceedToCheckout : Labels.CartIsEmpty).ToUpperInvariant();
            _checkout.IsEnabled = count > 0;
        }
    }
}
