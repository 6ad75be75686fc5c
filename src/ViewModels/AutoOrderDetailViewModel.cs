/*
 * Loads one auto order of the signed-in customer by AutoOrderID and exposes it for binding.
 * AutoOrderID must be set before GetAutoOrderAsync is called, and IsBusy is cleared even when the
 * load throws.
 */
using System;
using System.Threading.Tasks;
using Mobile.Core.Models;

namespace Mobile.Core.ViewModels
{
	public class AutoOrderDetailViewModel : ViewModel
	{
		private int _autoOrderID;
		public int AutoOrderID
		{
			get { return _autoOrderID; }
			set
			{
				if (_autoOrderID == value)
					return;

				_autoOrderID = value;
				OnPropertyChanged("AutoOrderID");
			}
		}

		private AutoOrder _autoOrder;
		public AutoOrder AutoOrder
		{
			get
			{
				return _autoOrder;
			}
			set
			{
				if (_autoOrder == value)
					return;

				_autoOrder = value;
				OnPropertyChanged("AutoOrder");
			}
		}

		public async Task GetAutoOrderAsync()
		{
			IsBusy = true;

			try
			{
				AutoOrder = await App.DataService.GetCustomerAutoOrderAsync(App.Identity.CustomerID, AutoOrderID);
			}
			finally
			{
				IsBusy = false;
			}
		}
	}
}
