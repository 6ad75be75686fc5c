/*
 * Holds one editable postal address for the signed-in customer and copies every field into a
 * private Address that the save path reads. Setting Country, or raising its change notice, starts
 * a region load that replaces Regions and may change State. GetCountriesAsync fills the country
 * list and then re-raises Country, so the region list follows. DoneCommand checks the copied
 * fields, and then SaveAsync sends only the block of customer fields that matches Type and clears
 * the cached customer. ViewModelExtensions converts between this class and Address in both
 * directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TeltaLor.WebService;
using Mobile.Core.Controls;
using Mobile.Core.Models;
using Mobile.Core.Resources;
using Mobile.Core.Services.Solnenia;
using Xamarin;
using Xamarin.Forms;

namespace Mobile.Core.ViewModels
{
	public class AddressViewModel : ViewModel, IEditable
	{
		/// <summary>
		/// Each field setter also writes its new value here, so this copy stays in step with the
		/// public properties; DoneCommand and SaveAsync read it instead of the properties.
		/// </summary>
		private readonly Address _addressData;

		#region Data

		public AddressViewModel()
		{
			// This must be created before Country is set, because the Country setter writes into
			// it. Country starts from the signed-in identity, which also starts a region load for
			// that country.
			_addressData = new Address();
			Country = App.Identity.Country;
		}

		private string _address1;
		public string Address1
		{
			get { return _address1; }
			set
			{
				if (_address1 != value)
				{
					_address1 = value;
					OnPropertyChanged("AddressDisplay");
					_addressData.Address1 = _address1;
					OnPropertyChanged("Address1");
				}
			}
		}

		private AddressType _type;
		public AddressType Type
		{
			get { return _type; }
			set
			{
				if (_type != value)
				{
					_type = value;
					_addressData.Type = _type;
					OnPropertyChanged("Type");
				}
			}
		}

		private string _address2;
		public string Address2
		{
			get { return _address2; }
			set
			{
				if (_address2 != value)
				{
					_address2 = value;
					OnPropertyChanged("AddressDisplay");
					_addressData.Address2 = _address2;
					OnPropertyChanged("Address2");
				}
			}
		}

		private string _city;
		public string City
		{
			get { return _city; }
			set
			{
				if (_city != value)
				{
					_city = value;
					OnPropertyChanged("CityStateZip");
					_addressData.City = _city;
					OnPropertyChanged("City");
				}
			}
		}


		private string _state;
		public string State
		{
			get { return _state; }
			set
			{
				if (_state == value)
					return;

				_state = value;
				OnPropertyChanged("CityStateZip");
				_addressData.State = _state;
				OnPropertyChanged("State");
			}
		}

		private string _zip;
		public string Zip
		{
			get { return _zip; }
			set
			{
				if (_zip != value)
				{
					_zip = value;
					OnPropertyChanged("CityStateZip");
					_addressData.Zip = _zip;
					OnPropertyChanged("Zip");
				}
			}
		}

		private string _country;
		public string Country
		{
			get { return _country; }
			set
			{
				if (_country == value)
					return;

				_country = value;
				_addressData.Country = _country;
				OnPropertyChanged("Country");
			}
		}

		/// <summary>
		/// Example: Address1 "12 Main St" and Address2 "Apt 4" give "12 Main St Apt 4"; an empty
		/// Address2 adds nothing. The Address1 and Address2 setters raise this notice.
		/// </summary>
		public string AddressDisplay
		{
			get { return Address1 + (!string.IsNullOrEmpty(Address2) ? " " + Address2 : ""); }
		}

		/// <summary>
		/// The City, State and Zip setters raise this notice. Examples: "Austin", "TX", "78701"
		/// gives "Austin, TX 78701"; an empty City gives "TX 78701"; all three empty give an empty
		/// string.
		/// </summary>
		public string CityStateZip
		{
			get
			{
				if (string.IsNullOrEmpty(City) && string.IsNullOrEmpty(State) && string.IsNullOrEmpty(Zip))
					return string.Empty;

				if (string.IsNullOrEmpty(City))
					return string.Format("{0} {1}", State, Zip);

				return string.Format("{0}, {1} {2}", City, State, Zip);
			}
		}

		private List<ListItem<string>> _countries = new List<ListItem<string>>();
		public List<ListItem<string>> Countries
		{
			get { return _countries; }
			set
			{
				if (_countries == value)
					return;

				_countries = value;
				OnPropertyChanged("Countries");
			}
		}

		private List<ListItem<string>> _regions = new List<ListItem<string>>();
		public List<ListItem<string>> Regions
		{
			get { return _regions; }
			set
			{
				if (_regions == value)
					return;

				_regions = value;
				OnPropertyChanged("Regions");
			}
		}

		private string _defaultLabel;
		public string DefaultLabel
		{
			get { return _defaultLabel; }
			set
			{
				if (String.Equals(_defaultLabel, value, StringComparison.Ordinal))
					return;

				_defaultLabel = value;
				OnPropertyChanged("DefaultLabel");
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// State is set before Country, so when Country changes, the region load that follows may
		/// replace State if it is not in the new region list.
		/// </summary>
		public void Populate(Address address)
		{
			Type = address.Type;
			Address1 = address.Address1;
			Address2 = address.Address2;
			City = address.City;
			State = address.State;
			Zip = address.Zip;
			Country = address.Country;
		}

		public async Task<bool> GetCountriesAsync()
		{
			var countries = await App.DataService.GetCountriesAsync();

			Countries = countries
					.Select(c =>
				new ListItem<string>
				{
					Description = c.CountryDescription,
					Value = c.CountryCode
				})
			.OrderBy(c => c.Description).ToList();

			// With no Country yet, the alphabetically first country is chosen. Otherwise Country
			// is raised again so a picker bound to it can select it now that Countries is filled;
			// through the override this also reloads the regions.
			if (string.IsNullOrEmpty(Country))
				Country = Countries.FirstOrDefault().Value;
			else
				OnPropertyChanged("Country");

			return true;
		}

		public async Task<bool> GetRegionsAsync(string countryCode)
		{
			// An empty or null code asks for the "US" regions.
			var regions = await App.DataService.GetRegionsAsync(!string.IsNullOrEmpty(countryCode) ? countryCode : "US");

			// A load for a country chosen before the current one is dropped, so it cannot replace
			// the current country's regions and State when it arrives last.
			if (countryCode != Country)
				return false;

			Regions = regions.Select(c => new ListItem<string>
			{
				Description = c.RegionDescription,
				Value = c.RegionCode
			})
			.OrderBy(c => c.Description).ToList();

			// Keep the current State when the new list contains it. Otherwise take the first
			// region alphabetically, or none for a country without regions.
			var existingRegion = State;
			if (Regions.All(c => c.Value != existingRegion))
			{
				State = Regions.Count > 0 ? Regions.First().Value : string.Empty;
			}
			// This is raised even when State was kept, so a picker bound to State can select it
			// again within the replaced Regions list.
			OnPropertyChanged("State");

			return true;
		}

		public List<EditableField> GetFields()
		{
			return new List<EditableField>();
		}

		protected override void OnPropertyChanged(string name)
		{
			base.OnPropertyChanged(name);
			// Every Country notice, from the setter or from GetCountriesAsync, starts a region
			// load for the current value. This method returns while that load is still running,
			// and the country check in GetRegionsAsync handles loads that overlap.
			if (name == "Country")
			{
				GetRegionsAsync(Country);
			}
		}

		#endregion

		#region Editable

		public Views.AuthenticatedContentPage GetEditor()
		{
			return new Views.AddressView(this);
		}

		#endregion

		#region Save Commands

		public ICommand DoneCommand
		{
			get
			{
				// The command is built on first read and then reused. Its parameter is the page
				// that shows the alerts. The checks run in the order Address1, Zip, Country and
				// stop at the first empty one, so only one alert shows.
				return _doneCommand ?? (_doneCommand = new Command<Views.Account.ManageAddressView>(async (view) =>
				{
					if (string.IsNullOrEmpty(_addressData.Address1))
					{
						await view.DisplayAlert(Labels.Error, Labels.Error_AddressLine1, Labels.OK);
						return;
					}
					else if (string.IsNullOrEmpty(_addressData.Zip))
					{
						await view.DisplayAlert(Labels.Error, Labels.Error_AddressZip, Labels.OK);
						return;
					}
					else if (string.IsNullOrEmpty(_addressData.Country))
					{
						await view.DisplayAlert(Labels.Error, Labels.Error_AddressCountry, Labels.OK);
						return;
					}

					try
					{
						// After a successful save the page is popped without animation and a
						// "Refresh" message is sent with this view model as the sender. If
						// SaveAsync or the pop throws, the catch shows an alert and the page stays
						// open.
						await SaveAsync();

						await App.Navigation.PopAsync(false);

						App.Logger.Log("Customer " + Type.ToString() + " address updated");

						MessagingCenter.Send(this, "Refresh");
					}
					catch (Exception e)
					{
						view.LogWithAlert(e, Labels.Error_SaveAddress);
						return;
					}
				}));
			}
		}

		private ICommand _doneCommand;

		/// <summary>
		/// Fills only the Main, Mail or Other fields of the request, chosen by Type, plus
		/// CustomerID. The cached customer entry is cleared only after the update returns. IsBusy
		/// is reset even when the update throws, and the exception still reaches the caller.
		/// </summary>
		public async Task SaveAsync()
		{
			IsBusy = true;

			var identity = App.Identity;

			var request = new UpdateCustomerRequest();

			if (Type == AddressType.Main)
			{
				request = new UpdateCustomerRequest
				{
					CustomerID = identity.CustomerID,
					MainAddress1 = _addressData.Address1,
					MainAddress2 = _addressData.Address2,
					MainCity = _addressData.City,
					MainState = _addressData.State,
					MainZip = _addressData.Zip,
					MainCountry = _addressData.Country
				};
			}
			else if (Type == AddressType.Mail)
			{
				request = new UpdateCustomerRequest
				{
					CustomerID = identity.CustomerID,
					MailAddress1 = _addressData.Address1,
					MailAddress2 = _addressData.Address2,
					MailCity = _addressData.City,
					MailState = _addressData.State,
					MailZip = _addressData.Zip,
					MailCountry = _addressData.Country
				};
			}
			else if (Type == AddressType.Other)
			{
				request = new UpdateCustomerRequest
				{
					CustomerID = identity.CustomerID,
					OtherAddress1 = _addressData.Address1,
					OtherAddress2 = _addressData.Address2,
					OtherCity = _addressData.City,
					OtherState = _addressData.State,
					OtherZip = _addressData.Zip,
					OtherCountry = _addressData.Country
				};
			}

			try
			{
				await App.DataService.UpdateCustomerAsync(request);

				await App.Cache.InvalidateAsync("Customer_" + identity.CustomerID);
			}
			finally
			{
				IsBusy = false;
			}
		}

		#endregion
	}

	#region Extensions

	public static class ViewModelExtensions
	{
		/// <summary>
		/// A null view model gives an empty Address, never null.
		/// </summary>
		public static Address ToModel(this AddressViewModel address)
		{
			var output = new Address();

			if (address == null)
				return output;

			output.Type = address.Type;
			output.Address1 = address.Address1;
			output.Address2 = address.Address2;
			output.City = address.City;
			output.State = address.State;
			output.Zip = address.Zip;
			output.Country = address.Country;

			return output;
		}

		/// <summary>
		/// Unlike ToModel, a null input still gives a view model whose Country comes from the
		/// signed-in identity through the constructor. State is set before Country here, as in
		/// Populate.
		/// </summary>
		public static AddressViewModel ToViewModel(this Address address)
		{
			var output = new AddressViewModel();

			if (address == null)
				return output;

			output.Type = address.Type;
			output.Address1 = address.Address1;
			output.Address2 = address.Address2;
			output.City = address.City;
			output.State = address.State;
			output.Zip = address.Zip;
			output.Country = address.Country;

			return output;
		}
	}

	#endregion
}
