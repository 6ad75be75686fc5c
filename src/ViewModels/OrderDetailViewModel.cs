/*
 * Fetches one of the member's orders by OrderID and holds it for the page. OrderID has to be set
 * before GetOrderAsync is called.
 */
using System.Threading.Tasks;
using Mobile.Core.Models;

namespace Mobile.Core.ViewModels
{
    /// <summary>
    /// One of the member's orders in full: lines, payments, recipient and totals.
    /// </summary>
    public class OrderDetailViewModel : ViewModel
    {
        private int _orderID;
        private Order _order;

        public int OrderID
        {
            get { return _orderID; }
            set
            {
                if (_orderID == value) return;
                _orderID = value;
                OnPropertyChanged();
            }
        }

        public Order Order
        {
            get { return _order; }
            set
            {
                if (_order == value) return;
                _order = value;
                OnPropertyChanged();
            }
        }

        public async Task GetOrderAsync()
        {
            IsBusy = true;
            try
            {
                // Whatever the service returns, null included, replaces Order. A change is raised
                // unless it is the same reference.
                Order = await App.DataService.GetCustomerOrderAsync(App.Identity.CustomerID, OrderID);
            }
            finally
            {
                // Cleared in the finally block, so a failed fetch does not leave the page busy.
                IsBusy = false;
            }
        }
    }
}
