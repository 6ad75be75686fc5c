/*
 * Loads the customer's wall feed in pages of RowCount items, using a date as the position in the
 * feed. Each load moves StartDate and LastID to the last item received. The first load replaces
 * WallItems and later pages add to its end. A page shorter than RowCount ends paging by
 * unsubscribing Page from the cell-appearing message. Separate busy flags let the first load and
 * paging show different indicators, and both flags are set on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mobile.Core.Models;
using Xamarin.Forms;

namespace Mobile.Core.ViewModels
{
	public class AlertsListViewModel : ViewModel
	{
		private List<CustomerWallItem> _wallItems;
		/// <summary>
		/// This is the position passed to each request. It starts from DateTime.Now.EndOfDay() and
		/// then follows the EntryDate of the last item loaded.
		/// </summary>
		private DateTime _startDate;
		private int _lastID;
		private bool _isPaginationBusy;

		public int RowCount = 25;

		#region Data

		public AlertsListViewModel()
		{
			WallItems = new List<CustomerWallItem>();
			StartDate = DateTime.Now.EndOfDay();
		}

		public List<CustomerWallItem> WallItems
		{
			get { return _wallItems; }
			set
			{
				if (_wallItems == value)
					return;

				_wallItems = value;
				OnPropertyChanged("WallItems");
			}
		}

		public DateTime StartDate
		{
			get { return _startDate; }
			set
			{
				if (DateTime.Equals(_startDate, value))
					return;

				_startDate = value;
				OnPropertyChanged("StartDate");
			}
		}

		public int LastID
		{
			get { return _lastID; }
			set
			{
				if (_lastID == value)
					return;

				_lastID = value;
				OnPropertyChanged("LastID");
			}
		}

		public event EventHandler IsPaginationBusyChanged;
		protected virtual void OnIsPaginationBusyChanged()
		{
			var handler = IsPaginationBusyChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}
		/// <summary>
		/// The setter raises IsPaginationBusyChanged before the property notice, so code that does
		/// not use bindings can react too.
		/// </summary>
		public bool IsPaginationBusy
		{
			get { return _isPaginationBusy; }
			set
			{
				if (_isPaginationBusy == value)
					return;

				_isPaginationBusy = value;
				OnIsPaginationBusyChanged();
				OnPropertyChanged("IsPaginationBusy");
			}
		}

		#endregion

		#region Methods

		public async Task GetCustomerWallItemsAsync(bool isPagination = false)
		{
			// This is queued on the main thread, so the flag may turn on after the request below
			// has started.
			Device.BeginInvokeOnMainThread(() =>
			{
				if (isPagination)
					IsPaginationBusy = true;
				else
					IsBusy = true;
			});

			try
			{
				var items = (await App.DataService.GetCustomerWallItemsAsync(App.Identity.CustomerID, RowCount, StartDate)).ToList();

				if (items.Count > 0)
				{
					// Example: with RowCount 25, a page of 25 items moves StartDate and LastID to
					// the 25th item, and the next call asks for rows from that point.
					StartDate = items.Last().EntryDate;
					LastID = items.Last().CustomerWallItemID;
				}

				// A later page extends the list; the first load replaces it.
				WallItems = isPagination ? WallItems.Concat(items).ToList() : items.ToList();

				// A short page means the feed is exhausted. Unsubscribing the page (the subscriber)
				// from CellAppearing stops scrolling from asking for more.
				if (items.Count != RowCount)
					MessagingCenter.Unsubscribe<Views.AlertsListItemCell, int>(Page, "CellAppearing");

				if (items.Count == RowCount)
					App.DataService.GetCustomerWallItemsAsync(App.Identity.CustomerID, RowCount, StartDate);
			}
			finally
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					if (isPagination)
						IsPaginationBusy = false;
					else
						IsBusy = false;
				});
			}
		}

		#endregion
	}
}
