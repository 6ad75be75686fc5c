using System.Collections.Generic;
using System.Threading.Tasks;
using Mobile.Core.Models;

namespace Mobile.Core.ViewModels
{
    /// <summary>
    /// The member's saved addresses (main, mailing, other), each opened in its own editor.
    /// </summary>
    public class ManageAddressesViewModel : ViewModel
    {
        private List<Address> _addresses;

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

        public async Task GetCustomerAddresses()
        {
            IsBusy = true;
            try
            {
                var customer = await App.DataService.GetCustomerAsync(App.Identity.CustomerID);
                Addresses = customer != null && customer.CompleteAddresses != null
                    ? new List<Address>(customer.CompleteAddresses)
                    : new List<Address>();
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The editor's view model for one of the listed addresses, keeping its type.
        /// </summary>
        public AddressViewModel ToViewModel(Address address)
        {
            return address.ToViewModel();
        }
    }
}
