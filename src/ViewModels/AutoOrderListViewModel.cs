using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Mobile.Core.Models;
using Mobile.Core.Views;
using Xamarin.Forms;

namespace Mobile.Core.ViewModels
{
    /// <summary>
    /// The member's autoships, soonest next run first.
    /// </summary>
    public class AutoOrderListViewModel : ViewModel
    {
        private List<AutoOrderSummary> _autoOrders;
        private ICommand _addAutoshipCommand;

        public List<AutoOrderSummary> AutoOrders
        {
            get { return _autoOrders; }
            set
            {
                if (_autoOrders == value) return;
                _autoOrders = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts a new autoship in the autoship shop.
        /// </summary>
        public ICommand AddAutoshipCommand => _addAutoshipCommand ?? (_addAutoshipCommand =
            new Command(async () => await App.Navigation.PushAsync(new AutoOrderItemCategoryListView())));

        /// <summary>
        /// With refresh, the cached list is dropped first so a change made elsewhere shows.
        /// </summary>
        public async Task GetAutoOrdersAsync(bool refresh)
        {
            IsBusy = true;
            try
            {
                var customerID = App.Identity.CustomerID;
                if (refresh)
                    await App.Cache.InvalidateMatchingAsync("AutoOrderSummaries_{0}", customerID);

                var autoOrders = await App.DataService.GetCustomerAutoOrderSummariesAsync(customerID) ?? new AutoOrderSummary[0];
                AutoOrders = autoOrders.OrderBy(c => c.NextRunDate).ToList();
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
