/*
 * Lets the customer choose the address an order ships to. The choice is either a saved Main, Mail
 * or Other address that GetCustomerAddressesAsync loads into Addresses, or a new address typed
 * into NewAddress. ShipToAddressCommand copies the chosen address into the shopping context's
 * shipping address and passes it to SetShippingAddressAsync. That method either shows an
 * incomplete-address alert or saves the context and pops back a page. A saved type can only be
 * picked after Addresses is loaded, because the command looks up a match in that list.
 */
using Mobile.Core.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Linq;
using Xamarin.Forms;
using Mobile.Core.Helpers;
using Mobile.Core.Views;

namespace Mobile.Core.ViewModels
{
	public class ChooseShippingAddressViewModel : ShoppingViewModel<OrderSession>
	{
		private AddressType selected;
		private List<Address> addresses;
		private Address newAddress;
		private ICommand shipToAddressCommand;

		public ChooseShippingAddressViewModel()
		{
			// The preselected type copies the type of the shipping address the context already
			// holds.
			this.SelectedAddressType = this.ShoppingContext.ShippingAddress.Type;
			this.Addresses = new List<Address>();
			this.NewAddress = new Address();
			this.RegisterEventHandlers();
			// A new address entered earlier goes back into the form so it can be edited; otherwise
			// NewAddress stays the blank Address made above.
			if (this.ShoppingContext.ShippingAddress.Type == AddressType.New)
			{
				this.NewAddress = this.ShoppingContext.ShippingAddress;
			}
		}

		public AddressType SelectedAddressType
		{
			get
			{
				return this.selected;
			}
			set
			{
				if (this.selected == value) return;
				this.selected = value;
				this.OnPropertyChanged("SelectedAddressType");
			}
		}

		public List<Address> Addresses
		{
			get
			{
				return this.addresses;
			}
			set
			{
				if (this.addresses == value) return;
				this.addresses = value;
				this.OnPropertyChanged("Addresses");
			}
		}
        
		public Address NewAddress
		{
			get
			{
				return this.newAddress;
			}
			set
			{
				if (this.newAddress == value) return;
				this.newAddress = value;
				this.OnPropertyChanged("NewAddress");
			}
		}

		private void RegisterEventHandlers()
		{
			// The command parameter is the chosen address type. For saved types, First throws
			// InvalidOperationException if Addresses holds no address of that type, for example
			// before the addresses have loaded.
			this.ShipToAddressCommand = new Command<AddressType>(async addressType =>
			{
				// SetAddress fills the context's existing shipping address object in place, and
				// that same object is then validated and saved.
				ShippingAddress shippingAddress = this.ShoppingContext.ShippingAddress;
                switch (addressType)
                {
                    case AddressType.Main:
                        shippingAddress.SetAddress(this.Addresses.First(x => x.Type == AddressType.Main));
                        break;
                    case AddressType.Mail:
                        shippingAddress.SetAddress(this.Addresses.First(x => x.Type == AddressType.Mail));
                        break;
                    case AddressType.Other:
                        shippingAddress.SetAddress(this.Addresses.First(x => x.Type == AddressType.Other));
                        break;
                    case AddressType.New:
                        shippingAddress.SetAddress(this.NewAddress);
                        break;
                }
                await this.SetShippingAddressAsync(shippingAddress);
			});
		}

		public ICommand ShipToAddressCommand
		{
			get
			{
				return this.shipToAddressCommand;
			}
			set
			{
				if (this.shipToAddressCommand == value) return;
				this.shipToAddressCommand = value;
				this.OnPropertyChanged("ShipToAddressCommand");
			}
		}

		public async Task GetCustomerAddressesAsync()
		{
			this.IsBusy = true;
			try
			{
				// A faulted fetch is rethrown as an AggregateException, so the awaited call fails
				// and the finally block still clears IsBusy. Addresses is replaced only when the
				// fetch succeeds.
				await App.DataService.GetCustomerAsync(this.ShoppingContext.CustomerID, false, false).ContinueWith(t =>
                {
                    if (t.IsFaulted)
                        throw new AggregateException(t.Exception);
                    this.Addresses = t.Result.CompleteAddresses;
                });
			}
			finally
			{
				this.IsBusy = false;
			}
		}

		public async Task SetShippingAddressAsync(ShippingAddress address)
		{
			try
			{
				List<string> errorMessages = new List<string>();
				// IsComplete is the only check. The list form allows several messages to be joined
				// with newlines into one alert.
				if (!address.IsComplete)
				{
					errorMessages.Add("Please provide a complete address before proceeding.");
				}

                if (errorMessages.Any())
                {
                    // The alert is queued on the UI thread through Device.BeginInvokeOnMainThread.
                    Device.BeginInvokeOnMainThread(() => {
                        this.Page.DisplayAlert("Incomplete Address", string.Join("\n", errorMessages), Resources.Labels.OK);
                    });
                }
                else
                {
                    this.ShoppingContext.ShippingAddress = address;
                    this.ShoppingContext.SaveChanges();
                    // The context is saved before PopAsync, so the page underneath already has the
                    // new address when it shows again.
                    await App.Navigation.PopAsync();
                }
			}
			catch (Exception ex)
			{
				// Errors from saving or navigating are logged and shown with the save-address
				// error label, and they do not reach the caller.
				this.Page.LogWithAlert(ex, Resources.Labels.Error_SaveAddress);
			}
		}

		public override bool AllowSearch()
		{
			return false;
		}

		public override bool AllowViewCart()
		{
			return false;
		}
	}
}
