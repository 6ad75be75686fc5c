/*
 * Backs the commission payout page, which keeps two sets of fields: a payee name for checks, and
 * the bank details for direct deposit. SelectedPayableType chooses which set is shown and which
 * one DoneCommand saves. GetCustomerAsync fills both sets from the service. Setting BankCountry
 * starts a background reload of Regions, and that reload clears a BankState the new country does
 * not offer. DoneCommand rejects a direct deposit account number that is empty or still masked,
 * runs SaveAsync, and pops the page only if the save succeeds. IsBusy is shared by loading and
 * saving and makes DoneCommand ignore taps while either runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Mobile.Core.Controls;
using Mobile.Core.Resources;
using TeltaLor.WebService;
using Xamarin.Forms;

namespace Mobile.Core.ViewModels.Account
{
    /// <summary>
    /// How the member's commissions are paid: by check to a payee name, or by direct deposit to a
    /// bank account. SelectedPayableType holds the choice ("Check" or "DirectDeposit") and decides
    /// which fields show and what Done saves.
    /// </summary>
    public class ManageCommissionsViewModel : ViewModel
    {
        /// <summary>
        /// These are the only two values the view model tests for. Any other value makes both bools
        /// false, and SaveAsync then takes the check path.
        /// </summary>
        public const string CheckPayableType = "Check";
        public const string DirectDepositPayableType = "DirectDeposit";

        /// <summary>
        /// The page starts on check payment until the member switches.
        /// </summary>
        private string _selectedPayableType = CheckPayableType;
        private string _payableToName;
        private string _nameOnAccount;
        /// <summary>
        /// Holds either the masked number loaded from the back office or the full number the member
        /// typed; the same field is sent on save.
        /// </summary>
        private string _bankAccountNumberDisplay;
        private string _bankRoutingNumber;
        private string _bankName;
        private string _bankAddress;
        private string _bankCity;
        private string _bankState;
        private string _bankZip;
        private string _bankCountry;
        /// <summary>
        /// IBAN and SWIFT have no bindable property: the loaded values go back unchanged on save,
        /// and they are null when no deposit account is on file.
        /// </summary>
        private string _iban;
        private string _swiftCode;
        /// <summary>
        /// Starts as Checking and is replaced only by the loaded account's type; nothing on the
        /// page changes it.
        /// </summary>
        private DepositAccountType _depositAccountType = DepositAccountType.Checking;
        /// <summary>
        /// Both lists start empty rather than null, so the pickers have a list to bind to before
        /// any load finishes.
        /// </summary>
        private List<ListItem<string>> _countries = new List<ListItem<string>>();
        private List<ListItem<string>> _regions = new List<ListItem<string>>();
        /// <summary>
        /// Built on the first read of DoneCommand and reused after that.
        /// </summary>
        private ICommand _doneCommand;

        #region Properties

        public string SelectedPayableType
        {
            get { return _selectedPayableType; }
            set
            {
                // Skipping equal values avoids extra change notifications and repeated view
                // toggles.
                if (_selectedPayableType == value) return;
                _selectedPayableType = value;
                OnPropertyChanged();
                // The two bools are computed from SelectedPayableType and have no setters, so
                // their change must be raised here for the bound sections to show or hide.
                OnPropertyChanged(nameof(CheckPropertyBool));
                OnPropertyChanged(nameof(DirectDepositPropertyBool));
            }
        }

        public bool CheckPropertyBool
        {
            get { return SelectedPayableType == CheckPayableType; }
        }

        public bool DirectDepositPropertyBool
        {
            get { return SelectedPayableType == DirectDepositPayableType; }
        }

        public string PayableToName
        {
            get { return _payableToName; }
            set { if (_payableToName == value) return; _payableToName = value; OnPropertyChanged(); }
        }

        public string NameOnAccount
        {
            get { return _nameOnAccount; }
            set { if (_nameOnAccount == value) return; _nameOnAccount = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The account number as the back office shows it, masked with '*'. The member types the
        /// full number to change it.
        /// </summary>
        public string BankAccountNumberDisplay
        {
            get { return _bankAccountNumberDisplay; }
            set { if (_bankAccountNumberDisplay == value) return; _bankAccountNumberDisplay = value; OnPropertyChanged(); }
        }

        public string BankRoutingNumber
        {
            get { return _bankRoutingNumber; }
            set { if (_bankRoutingNumber == value) return; _bankRoutingNumber = value; OnPropertyChanged(); }
        }

        public string BankName
        {
            get { return _bankName; }
            set { if (_bankName == value) return; _bankName = value; OnPropertyChanged(); }
        }

        public string BankAddress
        {
            get { return _bankAddress; }
            set { if (_bankAddress == value) return; _bankAddress = value; OnPropertyChanged(); }
        }

        public string BankCity
        {
            get { return _bankCity; }
            set { if (_bankCity == value) return; _bankCity = value; OnPropertyChanged(); }
        }

        public string BankState
        {
            get { return _bankState; }
            set { if (_bankState == value) return; _bankState = value; OnPropertyChanged(); }
        }

        public string BankZip
        {
            get { return _bankZip; }
            set { if (_bankZip == value) return; _bankZip = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// A new country reloads the regions for the state picker.
        /// </summary>
        public string BankCountry
        {
            get { return _bankCountry; }
            set
            {
                // The equality guard also stops a region reload when the same country is set
                // again.
                if (_bankCountry == value) return;
                _bankCountry = value;
                OnPropertyChanged();
                // LoadRegions is not awaited, so the setter returns before Regions is replaced,
                // and a load failure is only logged.
                LoadRegions();
            }
        }

        public List<ListItem<string>> Countries
        {
            get { return _countries; }
            set { if (_countries == value) return; _countries = value; OnPropertyChanged(); }
        }

        public List<ListItem<string>> Regions
        {
            get { return _regions; }
            set { if (_regions == value) return; _regions = value; OnPropertyChanged(); }
        }

        #endregion

        #region Loading

        /// <summary>
        /// Service errors are not caught here and pass to the caller; the list is sorted by display
        /// name, not by code.
        /// </summary>
        public async Task GetCountriesAsync()
        {
            var countries = await App.DataService.GetCountriesAsync();

            Countries = countries
                .Select(c => new ListItem<string> { Description = c.CountryDescription, Value = c.CountryCode })
                .OrderBy(c => c.Description)
                .ToList();
        }

        /// <summary>
        /// For example, a null countryCode with an identity country of "CA" loads the "CA" regions,
        /// and if both are empty, "US" is used.
        /// </summary>
        public async Task GetRegionsAsync(string countryCode)
        {
            // Without a country the member's own country's regions are offered, else the US ones.
            var code = !string.IsNullOrEmpty(countryCode) ? countryCode : App.Identity.Country;
            if (string.IsNullOrEmpty(code))
                code = "US";
            var regions = await App.DataService.GetRegionsAsync(code);

            Regions = regions
                .Select(c => new ListItem<string> { Description = c.RegionDescription, Value = c.RegionCode })
                .OrderBy(c => c.Description)
                .ToList();

            // A state not offered for the country is cleared, and the picker reselects.
            if (!string.IsNullOrEmpty(BankState) && Regions.All(c => c.Value != BankState))
                BankState = null;
            // Raised even when BankState is unchanged, so the picker matches the current value
            // against the new Regions list.
            OnPropertyChanged(nameof(BankState));
        }

        /// <summary>
        /// Loads the payee name from the customer record and the direct deposit account on file.
        /// </summary>
        public async Task GetCustomerAsync()
        {
            // Setting IsBusy here also blocks DoneCommand while the load runs.
            IsBusy = true;
            try
            {
                var customerID = App.Identity.CustomerID;

                var customer = await App.DataService.GetCustomerAsync(customerID);
                PayableToName = customer.PayableToName;

                var directDeposit = await App.DataService.GetAccountDirectDepositAsync(customerID);
                // A null answer means no deposit account is on file, and the bank fields keep
                // their current values.
                if (directDeposit != null)
                {
                    NameOnAccount = directDeposit.NameOnAccount;
                    BankAccountNumberDisplay = directDeposit.BankAccountNumberDisplay;
                    BankRoutingNumber = directDeposit.BankRoutingNumber;
                    BankName = directDeposit.BankName;
                    BankAddress = directDeposit.BankAddress;
                    BankCity = directDeposit.BankCity;
                    BankZip = directDeposit.BankZip;
                    // BankState is set before BankCountry, so the region reload that the country
                    // setter starts checks the loaded state against that country's list.
                    BankState = directDeposit.BankState;
                    BankCountry = directDeposit.BankCountry;
                    // These three are written to fields directly because they have no properties
                    // or bindings.
                    _iban = directDeposit.Iban;
                    _swiftCode = directDeposit.SwiftCode;
                    _depositAccountType = directDeposit.DepositAccountType;
                }

                // Without a bank country the member's own country is offered.
                if (string.IsNullOrEmpty(BankCountry))
                    BankCountry = App.Identity.Country;
            }
            finally
            {
                // IsBusy is reset even when a service call throws; the exception still passes to
                // the caller.
                IsBusy = false;
            }
        }

        /// <summary>
        /// An exception leaving an async void method cannot be awaited by the setter that started
        /// it, so it is caught and logged here.
        /// </summary>
        private async void LoadRegions()
        {
            try
            {
                await GetRegionsAsync(BankCountry);
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex);
            }
        }

        #endregion

        #region Saving

        /// <summary>
        /// The parameter is the commissions page, which shows the alerts.
        /// </summary>
        public ICommand DoneCommand => _doneCommand ?? (_doneCommand =
            new Command<Page>(async page =>
            {
                // A null command parameter falls back to the view model's own Page for the alerts.
                page = page ?? Page;
                if (IsBusy)
                    return;

                // A loaded number such as "****1234" contains '*' and is rejected, so changing
                // other bank details still requires retyping the full account number. The check
                // path has no validation.
                if (DirectDepositPropertyBool && (string.IsNullOrEmpty(BankAccountNumberDisplay) || BankAccountNumberDisplay.Contains("*")))
                {
                    await page.DisplayAlert(Labels.Alert_GenericErrorTitle, Labels.Error_MethodMissingAccountNumber, Labels.OK);
                    return;
                }

                try
                {
                    // The page is popped only after the save succeeds; on failure the catch below
                    // shows the alert and the member stays on the page.
                    await SaveAsync();
                    await App.Navigation.PopAsync(false);

                    App.Logger.Log(string.Format("Customer commissions paid by {0}", SelectedPayableType));
                }
                catch (Exception ex)
                {
                    page.LogWithAlert(ex, string.Format(Labels.Alert_GenericErrorBodyWithExceptionFormat, ex.Message));
                }
            }));

        /// <summary>
        /// Sends exactly one request, chosen by DirectDepositPropertyBool; the other payout
        /// method's data is not sent.
        /// </summary>
        public async Task SaveAsync()
        {
            IsBusy = true;
            try
            {
                var customerID = App.Identity.CustomerID;

                if (DirectDepositPropertyBool)
                {
                    // BankAccountNumberDisplay goes out as the account number, which is why
                    // DoneCommand refuses a masked value before calling this.
                    await App.DataService.SetAccountDirectDepositAsync(new SetAccountDirectDepositRequest
                    {
                        CustomerID = customerID,
                        NameOnAccount = NameOnAccount,
                        BankAccountNumber = BankAccountNumberDisplay,
                        BankRoutingNumber = BankRoutingNumber,
                        DepositAccountType = _depositAccountType,
                        BankName = BankName,
                        BankAddress = BankAddress,
                        BankCity = BankCity,
                        BankState = BankState,
                        BankZip = BankZip,
                        BankCountry = BankCountry,
                        Iban = _iban,
                        SwiftCode = _swiftCode
                    });
                }
                else
                {
                    // Only the payee name is filled in on this request.
                    await App.DataService.UpdateCustomerAsync(new UpdateCustomerRequest
                    {
                        CustomerID = customerID,
                        PayableToName = PayableToName ?? ""
                    });

                    // Drops the cached customer so that the next customer read returns the new
                    // payee name. The direct deposit path invalidates nothing.
                    await App.Cache.InvalidateAsync("Customer_{0}", customerID);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion
    }
}
