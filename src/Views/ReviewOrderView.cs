/*
 * Builds the checkout review page, showing order totals, shipping address, ship method, payment
 * method and the item list, with a place-order button at the top and at the bottom. The whole tree
 * is rebuilt by BuildUI each time OnAuthenticatedAppearing runs, and then the order is
 * recalculated. The view model's ShipMethodsUpdated and ItemsUpdated events refill the hidden
 * ship-method picker and the item list, so both handlers depend on the fields that BuildUI has
 * just created. The picker's choice flows back through UpdateShipMethodPicker, which stores the
 * new ship method ID on the view model and recalculates the order.
 */
using System.Threading.Tasks;
using Mobile.Core.ViewModels;
using Xamarin.Forms;
using Mobile.Core.Gestures;
using Mobile.Core.Models;
using System;
using Mobile.Core.Resources;
using System.Collections.Generic;
using Mobile.Core.Controls;
using Mobile.Core.Converters;

namespace Mobile.Core.Views
{
	public class ReviewOrderView : AuthenticatedContentPage<ReviewOrderViewModel>
	{
		/// <summary>
		/// Created by ShipMethod and ItemListLayout by Items, all during BuildUI; the event
		/// handlers reach the current controls through these fields.
		/// </summary>
		private Label ShipMethodsPickerMask;
		private Picker ShipMethodsPicker;
		private StackLayout ItemListLayout;

		/// <summary>
		/// The handlers subscribed here use the picker and item-list fields, which exist only after
		/// BuildUI has run.
		/// </summary>
		public ReviewOrderView ()
		{
			Title = Labels.Checkout;
			Padding = default(Thickness);
			BackgroundColor = Color.White;
			ViewModel.ShipMethodsUpdated += OnShipMethodsUpdated;
			ViewModel.ItemsUpdated += OnItemsUpdated;
		}

		protected void BuildUI()
		{
			var rootLayout = new RelativeLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

			var scrollView = new ScrollView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
			var layout = new StackLayout { Spacing = 0, HorizontalOptions = LayoutOptions.FillAndExpand };
			layout.Children.Add (Header ());
			layout.Children.Add (OrderTotals ());
			layout.Children.Add (App.Controls.Separator (0, App.Layouts.Margin / 2));
			layout.Children.Add (ShippingAddress ());
			layout.Children.Add (ShipMethod ());
			layout.Children.Add (PaymentMethod ());
			layout.Children.Add (App.Controls.Separator (App.Layouts.Margin / 2, 0));
			layout.Children.Add (Items ());
			layout.Children.Add (App.Controls.HorizontalSpacer());
			layout.Children.Add (Footer ());
			scrollView.Content = layout;

			// Both children fill the parent; the loading overlay is added second so it sits above
			// the scrolling content.
			rootLayout.Children.Add (
				scrollView,
				Constraint.Constant (0),
				Constraint.Constant (0),
				Constraint.RelativeToParent (parent => parent.Width),
				Constraint.RelativeToParent (parent => parent.Height)
			);

			// Visibility and enabled state both follow IsBusy, so while busy the overlay covers
			// the page and takes input.
			var loadingLayout = new LoadingLayout ().Bind (IsVisibleProperty, nameof (ViewModel.IsBusy)).Bind (IsEnabledProperty, nameof (ViewModel.IsBusy));
			rootLayout.Children.Add (
				loadingLayout,
				Constraint.Constant (0),
				Constraint.Constant (0),
				Constraint.RelativeToParent (parent => parent.Width),
				Constraint.RelativeToParent (parent => parent.Height)
			);

			Content = rootLayout;
		}

		protected Layout<View> Header()
		{
			var layout = new StackLayout {
				BackgroundColor = Color.White,
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Fill,
				Padding = new Thickness(App.Layouts.Margin),
				Spacing = App.Layouts.Margin / 2,
			};

			// Header and Footer build identical buttons bound to the same command, so the order
			// can be placed from either end of the page.
			var checkoutButton = App.Controls.PrimaryButton(Labels.PlaceOrder.ToUpperInvariant()).Bind(Button.CommandProperty, nameof(ViewModel.OnCheckoutClicked));
			checkoutButton.HorizontalOptions = LayoutOptions.FillAndExpand;
			layout.Children.Add(checkoutButton);

			return layout;
		}

		protected Layout<View> Footer()
		{
			var layout = new StackLayout
			{
				BackgroundColor = Color.White,
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Fill,
				Padding = new Thickness(App.Layouts.Margin),
				Spacing = App.Layouts.Margin / 2,
			};

			var checkoutButton = App.Controls.PrimaryButton(Labels.PlaceOrder.ToUpperInvariant()).Bind(Button.CommandProperty, nameof(ViewModel.OnCheckoutClicked));
			checkoutButton.HorizontalOptions = LayoutOptions.FillAndExpand;
			layout.Children.Add(checkoutButton);

			return layout;
		}

		protected Layout<View> OrderTotals()
		{
			var rootLayout = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = 0, Padding = App.Layouts.Margin };

			// Binds through the converter when one is given, and otherwise through the format
			// string; a single metric uses only one of the two.
			Func<string, string, string, IValueConverter, DefinitionListLayout> generateMetric = (text, bindingPath, format, converter) => {
				var layout = new DefinitionListLayout {
					Label = { Text = text, HorizontalOptions = LayoutOptions.FillAndExpand },
					Value = { HorizontalTextAlignment = TextAlignment.End }
				};

				if (converter == null) {
					layout.Value.Bind(Label.TextProperty, bindingPath, format);
				}
				else {
					layout.Value.Bind(Label.TextProperty, bindingPath, converter);
				}

				return layout;
			};

			rootLayout.Children.Add(() => {
				// The total goes through CurrencySignConverter, while the BV and CV rows below use
				// format strings from Labels.
				var layout = generateMetric(Labels.OrderTotal, nameof(ViewModel.Order) + "." + nameof(ViewModel.Order.Total), null, new CurrencySignConverter());
				layout.Label.FontSize = App.Fonts.Lead;
				layout.Label.FontAttributes = FontAttributes.Bold;
				layout.Label.TextColor = Color.Default;
				layout.Value.FontSize = App.Fonts.Lead;
				layout.Value.FontAttributes = FontAttributes.Bold;
				layout.Value.TextColor = App.Colors.Primary;
				return layout;
			});

			rootLayout.Children.Add(() => {
				var layout = generateMetric(Labels.BV, nameof(ViewModel.Order) + "." + nameof(ViewModel.Order.BusinessVolumeTotal), Labels.BVFormat, null);
				layout.Label.TextColor = Color.Default;
				layout.Label.FontAttributes = FontAttributes.Bold;
				layout.Value.TextColor = Color.Default;
				layout.Value.FontAttributes = FontAttributes.Bold;
				return layout;
			});

			rootLayout.Children.Add (() => {
				var layout = generateMetric (Labels.CV, nameof (ViewModel.Order) + "." + nameof (ViewModel.Order.CommissionableVolumeTotal), Labels.CVFormat, null);
				layout.Label.TextColor = Color.Default;
				layout.Label.FontAttributes = FontAttributes.Bold;
				layout.Value.TextColor = Color.Default;
				layout.Value.FontAttributes = FontAttributes.Bold;
				return layout;
			});

			return rootLayout;
		}

		protected Layout<View> ShippingAddress()
		{
			var rootLayout = new StackLayout {
				Spacing = 0
			};

			Func<string, Label> generateTitle = (title) =>
			{
				return App.Controls.PrimaryContentLabel(title);
			};

			Func<string, Label> generateLabel = (bindingPath) =>
			{
				// Starts with no text; the binding to a ShoppingContext.ShippingAddress path fills
				// it in.
				return App.Controls.SecondaryContentLabel(null).Bind(Label.TextProperty, bindingPath);
			};

			rootLayout.Children.Add(() =>
				new ListItemLayout
				{
					PrimaryIcon = new Image { Source = "icon_home.png" },
					PrimaryContent = new List<View>
					{
						generateTitle(Labels.ShippingAddress),
						generateLabel(nameof(ViewModel.ShoppingContext) + "." + nameof(ViewModel.ShoppingContext.ShippingAddress) + "." + nameof(Consumer.FullName)),
						generateLabel(nameof(ViewModel.ShoppingContext) + "." + nameof(ViewModel.ShoppingContext.ShippingAddress) + "." + nameof(Consumer.AddressDisplay)),
						generateLabel(nameof(ViewModel.ShoppingContext) + "." + nameof(ViewModel.ShoppingContext.ShippingAddress) + "." + nameof(Consumer.CityStateZip)),

						App.Controls.HorizontalSpacer(App.Layouts.Margin / 2),

						generateLabel(nameof(ViewModel.ShoppingContext) + "." + nameof(ViewModel.ShoppingContext.ShippingAddress) + "." + nameof(Consumer.Email)),
						generateLabel(nameof(ViewModel.ShoppingContext) + "." + nameof(ViewModel.ShoppingContext.ShippingAddress) + "." + nameof(Consumer.Phone))
					},
					PrimaryGestures = new List<IGestureRecognizer>
					{
						GestureRecognizerFactory.AnimatedTapAsync(async (view) =>
						{
							// Opens the address chooser; the labels here stay bound to
							// ShoppingContext.ShippingAddress.
							await App.Navigation.PushAsync(new ChooseShippingAddressView());
						})
					}
				}
			);

			return rootLayout;
		}

		/// <summary>
		/// Returns true only when a valid index maps to a ship method. A negative index returns
		/// false and leaves the mask alone. A null order, or an index past the end of ShipMethods,
		/// sets the mask to the no-method text. For example, with three methods an index of 3 fails
		/// the length check.
		/// </summary>
		protected async Task<bool> UpdateShipMethodPicker(object sender, EventArgs e) 
		{
			var picker = sender as Picker;
			var selectedIndex = picker.SelectedIndex;
			if (selectedIndex >= 0)
			{
				string noShipMethodsAvailable = "- " + Labels.NoShipMethodAvailable + " -";

				var order = ViewModel.Order;
				if (order == null)
				{
					ShipMethodsPickerMask.Text = noShipMethodsAvailable;
					return false;
				}
				// Compares the length with the field's index, while the lookup below uses the
				// sender's, and the two are the same picker.
				if (order.ShipMethods.Length <= ShipMethodsPicker.SelectedIndex)
				{
					ShipMethodsPickerMask.Text = noShipMethodsAvailable;
					return false;
				}

				var shipMethod = order.ShipMethods[picker.SelectedIndex];

				ShipMethodsPickerMask.Text = shipMethod.ShipMethodDescription;

				// Only a changed ID sets the new method and then recalculates, so choosing the
				// current method again does no work.
				if (ViewModel.ShoppingContext.ShipMethodID != shipMethod.ShipMethodID)
				{
					await ViewModel.SetShipMethodIDAsync(shipMethod.ShipMethodID);
					await ViewModel.CalculateOrderAsync();
				}
				return true;
			}

			return false;
		}

		protected Layout<View> ShipMethod()
		{
			var rootLayout = new StackLayout { Spacing = 0 };

			Func<string, Label> generateTitle = (title) =>
			{
				return App.Controls.PrimaryContentLabel(title);
			};

			rootLayout.Children.Add(() =>
			{
				// The picker itself stays hidden; this label shows the chosen description, and
				// tapping the row opens the picker through Focus.
				ShipMethodsPickerMask = App.Controls.SecondaryContentLabel("- " + Labels.ChooseShipMethod + " -");

				ShipMethodsPicker = new Picker { IsVisible = false };
				// On iOS the choice is applied when the picker closes, through Unfocused.
				// Elsewhere it is applied on each SelectedIndexChanged.
				if (Device.OS == TargetPlatform.iOS)
				{
					ShipMethodsPicker.Unfocused += async (sender, e) => {
						await UpdateShipMethodPicker(sender, e);
					};
				}
				else
				{
					ShipMethodsPicker.SelectedIndexChanged += async (sender, e) => {
						await UpdateShipMethodPicker(sender, e);
					};
				}

				return new ListItemLayout
				{
					PrimaryIcon = new Image { Source = "icon_local_shipping.png" },
					PrimaryContent = new List<View>
					{
						generateTitle(Labels.ShipMethod),
						ShipMethodsPickerMask,
						ShipMethodsPicker
					},
					PrimaryGestures = new List<IGestureRecognizer>
					{
						GestureRecognizerFactory.AnimatedTap((view) =>
						{
							ShipMethodsPicker.Focus();
						})
					}
				};
			});

			return rootLayout;
		}

		protected Layout<View> PaymentMethod()
		{
			var rootLayout = new StackLayout { Spacing = 0 };

			Func<string, Label> generateTitle = (title) =>
			{
				return App.Controls.PrimaryContentLabel(title);
			};

			Func<string, Label> generateLabel = (text) =>
			{
				return App.Controls.SecondaryContentLabel(text);
			};

			rootLayout.Children.Add(() => {
				return new ListItemLayout
				{
					PrimaryIcon = new Image { Source = "icon_payment.png" },
					PrimaryContent = new List<View>
					{
						generateTitle(Labels.PaymentMethod),
						generateLabel(ViewModel.ShoppingContext.PaymentMethod?.ToString() ?? Labels.ChoosePaymentMethod)
					},
					PrimaryGestures = new List<IGestureRecognizer>
					{
						GestureRecognizerFactory.AnimatedTapAsync(async (view) =>
						{
							// Opens the payment chooser; the label above picks up the new method
							// on the next rebuild.
							await App.Navigation.PushAsync(new ChoosePaymentMethodView());
						})
					}
				};
			});

			return rootLayout;
		}

		protected Layout<View> Items()
		{
			var rootLayout = new StackLayout { Spacing = 0 };

			Func<string, string, DefinitionListLayout> generateMetric = (text, bindingPath) =>
			{
				var layout = new DefinitionListLayout {
					Label = { Text = text, HorizontalOptions = LayoutOptions.FillAndExpand },
					Value = { HorizontalTextAlignment = TextAlignment.End }
				};
				// Every row here goes through CurrencySignConverter, unlike OrderTotals, which
				// formats BV and CV with format strings.
				layout.Value.Bind(Label.TextProperty, bindingPath, new CurrencySignConverter());
				return layout;
			};

			rootLayout.Children.Add(App.Controls.Subheader(Labels.Items));

			// Left empty here; OnItemsUpdated fills it whenever the view model reports items.
			ItemListLayout = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.StartAndExpand, Spacing = 0 };
			rootLayout.Children.Add(ItemListLayout);

			rootLayout.Children.Add(App.Controls.HorizontalSpacer(App.Layouts.Margin / 2));

			var metricsLayout = new StackLayout { Spacing = 0, Padding = new Thickness(App.Layouts.Margin, 0) };
			metricsLayout.Children.Add(() => generateMetric(
				Labels.Items,
				nameof(ViewModel.Order) + "." + nameof(ViewModel.Order.SubTotal)
			));
			metricsLayout.Children.Add(() => generateMetric(
				Labels.ShippingTotal,
				nameof(ViewModel.Order) + "." + nameof(ViewModel.Order.ShippingTotal)
			));
			metricsLayout.Children.Add(() => generateMetric(
				Labels.TaxTotal,
				nameof(ViewModel.Order) + "." + nameof(ViewModel.Order.TaxTotal)
			));
			metricsLayout.Children.Add(() => generateMetric(
				Labels.OrderTotal,
				nameof(ViewModel.Order) + "." + nameof(ViewModel.Order.Total)
			));
			rootLayout.Children.Add(metricsLayout);

			return rootLayout;
		}

		protected Layout<View> Item(CartItemViewModel item)
		{
			// ClassId carries the cart item ID as text on the row's container.
			var rootLayout = new StackLayout { 
				ClassId = item.ID.ToString(),
				BackgroundColor = Color.White,
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Fill,
				Padding = new Thickness(0),
				Spacing = 0
			};

			rootLayout.Children.Add(() => {

				var image = new Image 
				{ 
					Source = !string.IsNullOrEmpty(item.ImageUrl) ? ImageSource.FromUri(new Uri(item.ImageUrl)) : ImageSource.FromFile("icon_missingimage.png")
				};

				var description = App.Controls.MultilineLabel(item.ItemDescription);

				// The price is formatted as currency in the market's culture, and business volume
				// as a whole number with group separators, followed by the BV label.
				var cost = App.Controls.SecondaryContentLabel(string.Format("{0} ({1:N0} {2})", item.Price.ToString("c", new System.Globalization.CultureInfo(App.Identity.Market.CultureCode)), item.BusinessVolume, Labels.BV));

				var quantity = App.Controls.SecondaryContentLabel(string.Format(Labels.ItemQuantityFormat, item.Quantity));

				return new ListItemLayout
				{
					PrimaryIcon = image,
					PrimaryContent = new List<View>
					{
						description,
						cost,
						quantity
					}
				};
			});

			return rootLayout;
		}

		protected override async void OnAuthenticatedAppearing ()
		{
			base.OnAuthenticatedAppearing ();

			// Runs before the calculation so the picker and item-list fields exist when the view
			// model raises its update events.
			BuildUI();

			await ViewModel.CalculateOrderAsync();
		}

		protected override bool OnBackButtonPressed()
		{
			// Returning true consumes the back press, so the user cannot leave while an operation
			// is running.
			if (ViewModel.IsBusy)
			{
				return true;
			}

			return base.OnBackButtonPressed();
		}
			
		protected async void OnShipMethodsUpdated(object sender, int selectedShipMethodID)
		{
			var viewModel = sender as ReviewOrderViewModel;

			// An empty list returns at once and leaves the picker's previous entries and the mask
			// untouched.
			if (viewModel.Order.ShipMethods.Length == 0)
			{
				return;
			}

			// Falls back to the first method when no ID matches. For example, with IDs 4, 7 and 9
			// and a selected ID of 7, the loop ends with index 1.
			var selectedIndex = 0;
			ShipMethodsPicker.Items.Clear();
			for (var i = 0; i < viewModel.Order.ShipMethods.Length; i++)
			{
				var shipMethod = viewModel.Order.ShipMethods[i];
				if (shipMethod.ShipMethodID == selectedShipMethodID)
				{
					selectedIndex = i;
				}
				ShipMethodsPicker.Items.Add(shipMethod.ShipMethodDescription);
			}
			// Outside iOS, a change of index raises SelectedIndexChanged, which applies the choice
			// through UpdateShipMethodPicker.
			ShipMethodsPicker.SelectedIndex = selectedIndex;
			// On iOS only Unfocused applies a choice, so the index set here is applied at once.
			if (Device.OS == TargetPlatform.iOS)
			{
				await UpdateShipMethodPicker(ShipMethodsPicker, EventArgs.Empty);
			}
		}

		protected void OnItemsUpdated(object sender, List<CartItemViewModel> items)
		{
			// Rebuilds the list from scratch on every update, so earlier rows never linger.
			ItemListLayout.Children.Clear();

			if (items.Count == 0)
			{
				ItemListLayout.Children.Add(() => {
					var label = App.Controls.SecondaryContentLabel("- Your cart is empty -");
					label.HorizontalTextAlignment = TextAlignment.Center;
					label.HorizontalOptions = LayoutOptions.FillAndExpand;
					return label;
				});
				return;
			}

			for (var i = 0; i < items.Count; i++)
			{
				var item = items[i];

				// Separators go only between rows, so three items give five children: item,
				// separator, item, separator, item.
				if (i > 0)
				{
					ItemListLayout.Children.Add(App.Controls.ListItemSeparator());
				}

				ItemListLayout.Children.Add(Item(item));
			}
		}
	}
}
