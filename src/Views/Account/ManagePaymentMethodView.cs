/*
 * Hosts the form for entering or editing a payment method, bound to a ManagePaymentMethodViewModel
 * through the page's BindingContext. The page shows a loading layout until it appears for an
 * authenticated user. It then waits for the view model to load countries, registers a Done toolbar
 * item bound to DoneCommand, and builds the form. BuildUi chooses bank-account or card fields from
 * the view model's PaymentMethodType and places them between the shared name field and the
 * billing-address fields. Every input binds to a view-model property by name, so the view model
 * holds all entered data, and the expiration pickers also follow its IsBusy flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mobile.Core.Controls;
using Mobile.Core.Converters;
using Mobile.Core.Helpers;
using Mobile.Core.Models;
using Mobile.Core.Services;
using Mobile.Core.ViewModels.Account;
using Xamarin.Forms;

namespace Mobile.Core.Views.Account
{
    class ManagePaymentMethodView : AuthenticatedContentPage
    {
        /// <summary>
        /// Backing field for ViewModel. It is set by the constructor and filled lazily only if it
        /// is still null when read.
        /// </summary>
        private ManagePaymentMethodViewModel _viewModel;

        /// <summary>
        /// If the constructor was handed null, the first read creates a fresh view model, so
        /// BindingContext and later calls never see null.
        /// </summary>
        private ManagePaymentMethodViewModel ViewModel
        {
            get { return _viewModel ?? (_viewModel = new ManagePaymentMethodViewModel()); }
        }

        /// <summary>
        /// Chains to the view-model constructor, which sets the edit title first. This body runs
        /// afterwards and replaces it with the new-payment-method title, so the order of the two
        /// assignments decides which title shows.
        /// </summary>
        public ManagePaymentMethodView()
            : this(new ManagePaymentMethodViewModel())
        {
            Title = Mobile.Core.Resources.Labels.NewPaymentMethod;
        }

        /// <summary>
        /// Binds through the ViewModel getter rather than the parameter, so a null argument still
        /// yields a real view model. The loading layout stays as Content until BuildUi replaces it.
        /// </summary>
        public ManagePaymentMethodView(ManagePaymentMethodViewModel viewModel)
        {
            _viewModel = viewModel;
            BindingContext = ViewModel;
            Title = Mobile.Core.Resources.Labels.EditPaymentMethod;

            Content = new LoadingLayout();
        }

        /// <summary>
        /// Waits for GetCountriesAsync before adding the toolbar item and the form, so the loading
        /// layout stays on screen until the country list has loaded.
        /// </summary>
        protected override async void OnAuthenticatedAppearing()
        {
            base.OnAuthenticatedAppearing();

            await ViewModel.GetCountriesAsync();

            // Both steps run on every call, so the toolbar item and the whole form are rebuilt
            // each time this handler fires.
            RegisterDoneToolbarItem();
            BuildUi();
        }

        /// <summary>
        /// Removes a toolbar item whose text equals the localized Done label before adding a new
        /// one, so repeated calls leave one Done item. The command is bound to DoneCommand on the
        /// binding context, and CommandParameter passes this page to that command.
        /// </summary>
        private void RegisterDoneToolbarItem()
        {
            var existing = ToolbarItems.FirstOrDefault(c => c.Text == Mobile.Core.Resources.Labels.Done);
            if (existing != null)
            {
                ToolbarItems.Remove(existing);
            }

            var doneAction = new ToolbarItem
                             {
                                 Text = Mobile.Core.Resources.Labels.Done,
                                 Order = ToolbarItemOrder.Primary,
                                 Icon = "toolbar_check.png",
                                 CommandParameter = this
                             };
            doneAction.SetBinding(ToolbarItem.CommandProperty, "DoneCommand");
            ToolbarItems.Add(doneAction);
        }

        /// <summary>
        /// Places the form inside a ScrollView sized to the whole RelativeLayout, so fields scroll
        /// when they are taller than the page. Fields run top to bottom: name, then the
        /// method-specific fields, then the billing address.
        /// </summary>
        private void BuildUi()
        {
            var relativeLayout = new RelativeLayout
                        {
                            BackgroundColor = Color.White,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            VerticalOptions = LayoutOptions.StartAndExpand,
                        };

            var scrollView = new ScrollView
                             {
                                 HorizontalOptions = LayoutOptions.FillAndExpand,
                                 VerticalOptions = LayoutOptions.FillAndExpand,
                                 BackgroundColor = Color.White,
                                 IsClippedToBounds = true
                             };

            var stackLayout = new StackLayout
                             {
                                 Padding = new Thickness(App.Layouts.Margin),
                                 Orientation = StackOrientation.Vertical,
                                 HorizontalOptions = LayoutOptions.FillAndExpand,
                                 VerticalOptions = LayoutOptions.FillAndExpand,
                                 Spacing = App.Layouts.Margin
                             };

            // ------ start form -----

            // common fields
            stackLayout.Children.Add(NameOnAccountEntry());

            // Only PrimaryBankAccount and NewBankAccount get bank fields. Every other
            // PaymentMethodType, wallets included, falls to the card fields in the else branch.
            if (ViewModel.PaymentMethodType == PaymentMethodType.PrimaryBankAccount || ViewModel.PaymentMethodType == PaymentMethodType.NewBankAccount)
            {
                stackLayout.Children.Add(BankNameEntry);
                stackLayout.Children.Add(AccountNumberEntry);
                stackLayout.Children.Add(RoutingNumberEntry);
            }
            else
                // else it must be creditcard
            {
                stackLayout.Children.Add(CardNumberEntry());
                stackLayout.Children.Add(ExpirationAndCvvEntry());
            }

            stackLayout.Children.Add(AddressEntry());

            // -------- end form ----------

            scrollView.Content = stackLayout;

            // X and Y are fixed at 0, and width and height track the parent's, so the scroll view
            // fills the layout.
            relativeLayout.Children.Add(scrollView, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));

            Content = relativeLayout;
        }

        /// <summary>
        /// Stacks the billing address in this order: heading label, two street lines, the country
        /// and state pickers, then city and zip. Both street lines use the Chat keyboard.
        /// </summary>
        private View AddressEntry()
        {
            var layout = new StackLayout
                         {
                             Orientation = StackOrientation.Vertical
                         };

            var label = App.Controls.PrimaryContentLabel(Mobile.Core.Resources.Labels.BillingAddress);

            var address1Entry = new FloatLabelEntry
                                {
                                    Placeholder = Mobile.Core.Resources.Labels.StreetAddress,
                                    Keyboard = Keyboard.Chat
                                };

            address1Entry.SetBinding(FloatLabelEntry.TextProperty, "BillingAddressLine1");

            var address2Entry = new FloatLabelEntry
                                {
                                    Placeholder = Mobile.Core.Resources.Labels.Address2,
                                    Keyboard = Keyboard.Chat
                                };

            address2Entry.SetBinding(FloatLabelEntry.TextProperty, "BillingAddressLine2");

            layout.Children.Add(label);
            layout.Children.Add(address1Entry);
            layout.Children.Add(address2Entry);
            layout.Children.Add(RegionsPickers());

            layout.Children.Add(CityAndZipEntry());

            return layout;
        }

        /// <summary>
        /// City sits above zip in a vertical stack, and both fill the available width.
        /// </summary>
        private StackLayout CityAndZipEntry()
        {
            var result = new StackLayout
                         {
                             Orientation = StackOrientation.Vertical
                         };

            var zipCodeEntry = new FloatLabelEntry
                               {
                                   Placeholder = Mobile.Core.Resources.Labels.Zip
                               };

            zipCodeEntry.SetBinding(FloatLabelEntry.TextProperty, "BillingZip");

            // The zip keyboard is bound to BillingCountry and passes the country's string form to
            // InputHelper.GetZipCodeKeyboard. As a result, picking another country can change the
            // zip keyboard.
            zipCodeEntry.Bind(FloatLabelEntry.KeyboardProperty, "BillingCountry", value => InputHelper.GetZipCodeKeyboard(value.ToString()));

            zipCodeEntry.HorizontalOptions = LayoutOptions.FillAndExpand;

            var cityEntry = new FloatLabelEntry
                            {
                                Placeholder = Mobile.Core.Resources.Labels.City
                            };

            cityEntry.SetBinding(FloatLabelEntry.TextProperty, "BillingCity");
            cityEntry.HorizontalOptions = LayoutOptions.FillAndExpand;

            result.Children.Add(cityEntry);
            result.Children.Add(zipCodeEntry);

            return result;
        }

        /// <summary>
        /// Country appears above state. Country binds its options to Countries and its selection to
        /// BillingCountry; state binds to Regions and BillingState. Both selection bindings are
        /// two-way, so picking a value writes it back to the view model.
        /// </summary>
        private StackLayout RegionsPickers()
        {
            var result = new StackLayout
                         {
                             Orientation = StackOrientation.Vertical
                         };

            var statePicker = new FloatLabelPicker<string>
                              {
                                  Placeholder = Mobile.Core.Resources.Labels.State,
                                  HorizontalOptions = LayoutOptions.FillAndExpand
                              };

            statePicker.SetBinding(FloatLabelPicker<string>.ItemsSourceProperty, "Regions");

            statePicker.SetBinding(FloatLabelPicker<string>.SelectedValueProperty, new Binding("BillingState", BindingMode.TwoWay));

            var countryPicker = new FloatLabelPicker<string>
                                {
                                    Placeholder = Mobile.Core.Resources.Labels.Country,
                                    HorizontalOptions = LayoutOptions.FillAndExpand
                                };

            countryPicker.SetBinding(FloatLabelPicker<string>.ItemsSourceProperty, "Countries");

            countryPicker.SetBinding(FloatLabelPicker<string>.SelectedValueProperty, new Binding("BillingCountry", BindingMode.TwoWay));

            result.Children.Add(countryPicker);
            result.Children.Add(statePicker);

            return result;
        }

        private View NameOnAccountEntry()
        {
            // The same name field opens both the bank and the card forms and writes NameOnAccount
            // in either case.
            return App.Controls.Entry(Mobile.Core.Resources.Labels.NameOnBankAccount).Bind(FloatLabelEntry.TextProperty, "NameOnAccount");
        }

        private View CardNumberEntry()
        {
            return App.Controls.PhoneEntry(Mobile.Core.Resources.Labels.CreditCardNumber).Bind(FloatLabelEntry.TextProperty, "CardNumber");
        }

        /// <summary>
        /// Month, year and CVV share one horizontal row. Year and CVV request fixed widths of 100
        /// and 80, and the month picker expands into the remaining space.
        /// </summary>
        private View ExpirationAndCvvEntry()
        {
            var layout = new StackLayout
                         {
                             Orientation = StackOrientation.Horizontal
                         };

            var cvvEntry = App.Controls.PhoneEntry(Mobile.Core.Resources.Labels.CardCVV).Bind(FloatLabelEntry.TextProperty, "CVV");
            cvvEntry.WidthRequest = 80;
            View monthPicker = MonthPicker();
            View yearPicker = YearPicker();

            layout.Children.Add(monthPicker);
            layout.Children.Add(yearPicker);
            layout.Children.Add(cvvEntry);

            return layout;
        }

        /// <summary>
        /// Static, so it reads no page state; its values come only from bindings and the clock.
        /// </summary>
        private static View YearPicker()
        {
            var expirationYear = new FloatLabelPicker
                                 {
                                     WidthRequest = 100,
                                     Placeholder = Mobile.Core.Resources.Labels.ExpirationYear
                                 };

            // The selection is written back to ExpirationYear. The picker is disabled while IsBusy
            // is true, because InvertedBooleanConverter flips the flag.
            expirationYear.SetBinding(FloatLabelPicker.SelectedValueProperty, new Binding("ExpirationYear", BindingMode.TwoWay));
            expirationYear.SetBinding(IsEnabledProperty, new Binding
                                                         {
                                                             Path = "IsBusy",
                                                             Converter = new InvertedBooleanConverter()
                                                         });

            // Offers fifteen years starting with the current one: if the current year is N, the
            // items run from N to N+14, each paired with its own text.
            var year = DateTime.Now.Year;
            var yearPickerSource = new List<ListPickerItem>();
            for (int y = year; y < year + 15; y++)
                yearPickerSource.Add(new ListPickerItem(y, y.ToString()));

            expirationYear.ItemsSource = yearPickerSource;
            return expirationYear;
        }

        /// <summary>
        /// Like YearPicker, binds ExpirationMonth two-way and disables itself while IsBusy is true.
        /// </summary>
        private static View MonthPicker()
        {
            var expirationMonth = new FloatLabelPicker
                                  {
                                      HorizontalOptions = LayoutOptions.FillAndExpand,
                                      Placeholder = Mobile.Core.Resources.Labels.ExpirationMonth
                                  };

            expirationMonth.SetBinding(FloatLabelPicker.SelectedValueProperty, new Binding("ExpirationMonth", BindingMode.TwoWay));
            expirationMonth.SetBinding(IsEnabledProperty, new Binding
                                                          {
                                                              Path = "IsBusy",
                                                              Converter = new InvertedBooleanConverter()
                                                          });

            // Each item pairs a month number, 1 through 12, with that month's localized name.
            var monthPickerSource = new List<ListPickerItem>
                                    {
                                        new ListPickerItem(1, Mobile.Core.Resources.Labels.January),
                                        new ListPickerItem(2, Mobile.Core.Resources.Labels.February),
                                        new ListPickerItem(3, Mobile.Core.Resources.Labels.March),
                                        new ListPickerItem(4, Mobile.Core.Resources.Labels.April),
                                        new ListPickerItem(5, Mobile.Core.Resources.Labels.May),
                                        new ListPickerItem(6, Mobile.Core.Resources.Labels.June),
                                        new ListPickerItem(7, Mobile.Core.Resources.Labels.July),
                                        new ListPickerItem(8, Mobile.Core.Resources.Labels.August),
                                        new ListPickerItem(9, Mobile.Core.Resources.Labels.September),
                                        new ListPickerItem(10, Mobile.Core.Resources.Labels.October),
                                        new ListPickerItem(11, Mobile.Core.Resources.Labels.November),
                                        new ListPickerItem(12, Mobile.Core.Resources.Labels.December),
                                    };

            expirationMonth.ItemsSource = monthPickerSource;
            return expirationMonth;
        }

        /// <summary>
        /// Each bank field is a plain FloatLabelEntry bound to one view-model property: BankName
        /// here, with AccountNumber and RoutingNumber below.
        /// </summary>
        private View BankNameEntry()
        {
            var bankNameEntry = new FloatLabelEntry
                                {
                                    Placeholder = Mobile.Core.Resources.Labels.BankName
                                };

            bankNameEntry.SetBinding(FloatLabelEntry.TextProperty, "BankName");
            return bankNameEntry;
        }

        private View AccountNumberEntry()
        {
            var accountNumberEntry = new FloatLabelEntry
                                     {
                                         Placeholder = Mobile.Core.Resources.Labels.BankAccountNumber
                                     };

            accountNumberEntry.SetBinding(FloatLabelEntry.TextProperty, "AccountNumber");
            return accountNumberEntry;
        }

        /// <summary>
        /// Writes the routing number to RoutingNumber; no keyboard or input format is set on this
        /// entry.
        /// </summary>
        private View RoutingNumberEntry()
        {
            var routingNumberEntry = new FloatLabelEntry
                                     {
                                         Placeholder = Mobile.Core.Resources.Labels.BankRoutingNumber
                                     };

            routingNumberEntry.SetBinding(FloatLabelEntry.TextProperty, "RoutingNumber");
            return routingNumberEntry;
        }
    }
}
