/*
 * Loads one customer by CustomerID and exposes derived values for display. CustomerID must be set
 * before GetCustomerAsync, which replaces Customer. The Customer setter clears the cached
 * enrollment check and notifies the derived IsPersonallyEnrolled and RankIdentifier.
 */
using System.Threading.Tasks;
using Mobile.Core.Models;

namespace Mobile.Core.ViewModels
{
    public class CustomerViewModel : ViewModel
    {
        int _customerId;
        Customer _customer;
        bool? _isPersonallyEnrolled;


        public int CustomerID
        {
            get
            {
                return _customerId;
            }
            set
            {
                if (_customerId == value)
                    return;

                _customerId = value;
                OnPropertyChanged();
            }
        }

        public Customer Customer
        {
            get { return _customer; }
            set
            {
                if (_customer == value)
                    return;

                _customer = value;
                // Clearing the cache makes IsPersonallyEnrolled recompute against the new customer
                // on its next read.
                _isPersonallyEnrolled = null;

                OnPropertyChanged(nameof(IsPersonallyEnrolled));
                OnPropertyChanged(nameof(RankIdentifier));
                OnPropertyChanged(nameof(Customer));
            }
        }

        /// <summary>
        /// The cached result is not recomputed if App.Identity changes while the same Customer
        /// stays loaded.
        /// </summary>
        public bool IsPersonallyEnrolled
        {
            // Computed on the first read and cached until Customer changes. False while no
            // customer is loaded. A null EnrollerID counts as 0.
            get { if (Customer == null) return false; return (bool)(_isPersonallyEnrolled = _isPersonallyEnrolled ?? (Customer.EnrollerID ?? 0) == App.Identity.CustomerID); }
        }

        public string RankIdentifier
        {
            get
            {
                string rank = "";

                // Empty unless the customer, its type and its rank are all present; for example,
                // rank "Gold" and type "Distributor" give "Gold Distributor".
                if (Customer != null && Customer.CustomerType != null && Customer.Rank != null)
                {
                    rank = string.Format("{0} {1}", Customer.Rank.RankDescription, Customer.CustomerType.CustomerTypeDescription);
                }

                return rank;
            }
        }

        public async Task GetCustomerAsync()
        {
            IsBusy = true;

            try
            {
                Customer = await App.DataService.GetCustomerAsync(CustomerID, true, true);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
