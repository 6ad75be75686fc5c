using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Mobile.Core.Models;
using Mobile.Core.Views;
using Xamarin.Forms;

namespace Mobile.Core.ViewModels
{
    /// <summary>
    /// The member's orders, newest first, a page at a time. The page asks for the next page when
    /// the row dated LastID (the last one loaded) appears.
    /// </summary>
    public class OrderListViewModel : ViewModel
    {
        public const int PageSize = 20;

        private readonly OrderSummaryList _orders = new OrderSummaryList();
        private DateTime _lastID;
        private bool _hasMoreOrders = true;
        private bool _isLoadingMore;
        private ICommand _addOrderCommand;

        /// <summary>
        /// One list for the life of the page. It tells the list view of the rows each page adds,
        /// so the rows already shown stay where they are.
        /// </summary>
        public List<OrderSummary> Orders
        {
            get { return _orders; }
        }

        /// <summary>
        /// The date of the last order loaded; the next page starts there.
        /// </summary>
        public DateTime LastID
        {
            get { return _lastID; }
            set
            {
                if (_lastID == value) return;
                _lastID = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts a new order in the shop.
        /// </summary>
        public ICommand AddOrderCommand => _addOrderCommand ?? (_addOrderCommand =
            new Command(async () => await App.Navigation.PushAsync(new ItemCategoryListView())));

        /// <summary>
        /// Loads the first page, or with more the page after the last order loaded. Asking for
        /// more once every order is loaded, or while a page is loading, does nothing.
        /// </summary>
        public async Task GetOrdersAsync(bool more)
        {
            if (more && (!_hasMoreOrders || _isLoadingMore || IsBusy))
                return;

            if (more)
                _isLoadingMore = true;
            else
                IsBusy = true;

            try
            {
                DateTime? startDate = more && _orders.Count > 0 ? LastID : (DateTime?)null;
                var page = await App.DataService.GetCustomerOrderSummariesAsync(App.Identity.CustomerID, PageSize, startDate) ?? new OrderSummary[0];

                // A page that starts at the last loaded date can repeat orders of that date.
                var loaded = more ? new HashSet<int>(_orders.Select(c => c.OrderID)) : new HashSet<int>();
                var added = page.Where(c => !loaded.Contains(c.OrderID)).ToList();

                if (more)
                    _orders.AddRange(added);
                else
                    _orders.ReplaceAll(added);

                _hasMoreOrders = page.Length >= PageSize && added.Count > 0;
                if (_orders.Count > 0)
                    LastID = _orders[_orders.Count - 1].OrderDate;

                OnPropertyChanged(nameof(Orders));
            }
            finally
            {
                if (more)
                    _isLoadingMore = false;
                else
                    IsBusy = false;
            }
        }

        /// <summary>
        /// Drops the cached order pages and loads the first page again.
        /// </summary>
        public async Task RefreshDataAsync()
        {
            await App.Cache.InvalidateMatchingAsync("OrderSummaries_{0}_", App.Identity.CustomerID);
            _hasMoreOrders = true;
            await GetOrdersAsync(false);
        }

        /// <summary>
        /// A list of orders that reports what is added to it.
        /// </summary>
        private class OrderSummaryList : List<OrderSummary>, INotifyCollectionChanged
        {
            public event NotifyCollectionChangedEventHandler CollectionChanged;

            public new void AddRange(IEnumerable<OrderSummary> orders)
            {
                var added = orders.ToList();
                if (added.Count == 0)
                    return;

                var index = Count;
                base.AddRange(added);
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added, index));
            }

            public void ReplaceAll(IEnumerable<OrderSummary> orders)
            {
                Clear();
                base.AddRange(orders);
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
    }
}
