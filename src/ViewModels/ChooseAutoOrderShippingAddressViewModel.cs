using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Mobile.Core.Models;
using Mobile.Core.Resources;
using Xamarin.Forms;

namespace Mobile.Core.ViewModels
{
    /// <summary>
    /// Chooses where the autoship in the autoship session is shipped: one of the member's saved
    /// addresses or a new one typed in. The recipient's name, e-mail and phone are edited on the
    /// session's shipping address itself; the chosen address lines are copied onto it, and it is
    /// saved only when complete.
    /// </summary>
    public class ChooseAutoOrderShippingAddressViewModel : ShoppingViewModel<AutoOrderSession>
    {
        private AddressType _selectedAddressType;
        private List<Address> _addresses = new List<Address>();
        private Address _newAddress;
        private ICommand _shipToAddressCommand;

        public ChooseAutoOrderShippingAddressViewModel()
        {
            if (ShoppingContext.ShippingAddress == null)
                ShoppingContext.ShippingAddress = new ShippingAddress();

            var shippingAddress = ShoppingContext.ShippingAddress;
            SelectedAddressType = shippingAddress.Type;

            // A new address entered earlier is offered again, as a copy so the session keeps its
            // own until the member ships to it.
            NewAddress = new Address { Type = AddressType.New, Country = App.Identity.Country };
            if (shippingAddress.Type == AddressType.New)
                NewAddress.SetAddress(shippingAddress);
        }

        public AddressType SelectedAddressType
        {
            get { return _selectedAddressType; }
            set
            {
                if (_selectedAddressType == value) return;
                _selectedAddressType = value;
                OnPropertyChanged();
            }
        }

        public List<Address> Addresses
        {
            get { return _addresses; }
            set
            {
                if (_addresses == value) return;
                _addresses = value;
                OnPropertyChanged();
            }
        }

        public Address NewAddress
        {
            get { return _newAddress; }
            set
            {
                if (_newAddress == value) return;
                _newAddress = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The parameter is the AddressType of the chosen row: a saved address of that type, or
        /// New for NewAddress.
        /// </summary>
        public ICommand ShipToAddressCommand => _shipToAddressCommand ?? (_shipToAddressCommand =
            new Command<AddressType>(async addressType => await ShipToAddressAsync(addressType)));

        public async Task GetCustomerAddressesAsync()
        {
            IsBusy = true;
            try
            {
                var customer = await App.DataService.GetCustomerAsync(ShoppingContext.CustomerID, false, false);
                Addresses = customer != null && customer.CompleteAddresses != null
                    ? customer.CompleteAddresses.ToList()
                    : new List<Address>();
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task ShipToAddressAsync(AddressType addressType)
        {
            var address = addressType == AddressType.New
                ? NewAddress
                : Addresses.FirstOrDefault(c => c.Type == addressType);
            if (address == null)
                return;

            SelectedAddressType = addressType;

            var shippingAddress = ShoppingContext.ShippingAddress;
            shippingAddress.SetAddress(address);
            shippingAddress.Type = addressType;

            if (!shippingAddress.IsComplete)
            {
                await Page.DisplayAlert(Labels.ShippingAddress, "Please provide a complete address before proceeding.", Labels.OK);
                return;
            }

            try
            {
                ShoppingContext.SaveChanges();
                App.Logger.Log(string.Format("Autoship shipping address {0} chosen", addressType));
                await App.Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                Page.LogWithAlert(ex, Labels.Error_SaveAddress);
            }
        }

        public override bool AllowViewCart()
        {
            return false;
        }
    }
}
