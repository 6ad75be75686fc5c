/*
 * Builds a Xamarin.Forms page for creating or editing a lead by binding entry fields and pickers
 * to a LeadViewModel and its MainAddress. The constructor shows only a loading layout. Each time
 * the authenticated page appears, it re-registers the Done toolbar item, fetches countries and
 * regions if the country list is still empty, and then builds the form, which replaces the loading
 * content. Name and phone fields bind to the lead itself, while the address fields bind to
 * MainAddress, and the zip keyboard follows the selected country.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Mobile.Core.ViewModels;
using Mobile.Core.Resources;
using Mobile.Core.Helpers;

namespace Mobile.Core.Views
{
	public class LeadEditView : AuthenticatedContentPage
	{
		LeadViewModel _viewModel;

		LeadViewModel ViewModel =>
			_viewModel ?? (_viewModel = new LeadViewModel());

		/// <summary>
		/// Title is assigned after the chained constructor has run, so NewLead overwrites the
		/// EditLead title that constructor sets.
		/// </summary>
		public LeadEditView()
			: this(new LeadViewModel())
		{
			Title = Labels.NewLead;
		}

		public LeadEditView(LeadViewModel viewModel)
		{
			_viewModel = viewModel;

			// Workaround: binding the Address to a picker needs an existing address.
			if (_viewModel.MainAddress == null)
			{
				// CreateAddressEditor and OnAuthenticatedAppearing dereference MainAddress without
				// a null check, so it must exist before either runs.
				_viewModel.MainAddress = new AddressViewModel();
			}

			Title = Labels.EditLead;
			BindingContext = ViewModel;

			ViewModel.Page = this;

			// Display a loading page while we get the lists from the server...
			Content = new LoadingLayout();
		}

		/// <summary>
		/// Runs after every appearing, so the whole control tree is recreated and replaces whatever
		/// Content held, including the loading layout.
		/// </summary>
		private void BuildUI()
		{
			var innerLayout = new RelativeLayout
			{
				BackgroundColor = Color.White,
				Padding = new Thickness(App.Layouts.Margin),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand
			};

			var scrollView = new ScrollView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.White,
				IsClippedToBounds = true
			};

			var stackLayout = new StackLayout
			{
				Padding = App.Layouts.Margin,
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Spacing = App.Layouts.Margin
			};

			stackLayout.Children.Add(CreateFirstNameEditor());
			stackLayout.Children.Add(CreateLastNameEditor());
			stackLayout.Children.Add(CreatePrimaryPhoneEditor());
			stackLayout.Children.Add(CreateMobilePhoneEditor());
			stackLayout.Children.Add(CreateAddressEditor());

			// Only iOS gets an in-form delete button; its command binds by name to DeleteCommand
			// on the page's BindingContext.
			if (Device.OS == TargetPlatform.iOS)
			{
				var deleteButton = App.Controls.IosDeleteButton(Mobile.Core.Resources.Labels.DeleteLead);
				deleteButton.Bind(Button.CommandProperty, "DeleteCommand");
				stackLayout.Children.Add(deleteButton);
			}

			scrollView.Content = stackLayout;

			// The constraints pin the scroll view to the layout's origin and give it the parent's
			// full width and height, so the form scrolls inside the white padded area.
			innerLayout.Children.Add(scrollView,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent((parent) => parent.Width),
				Constraint.RelativeToParent((parent) => parent.Height));

			Content = innerLayout;
		}

		private Controls.FloatLabelEntry CreateFirstNameEditor()
		{
			var editor = new Controls.FloatLabelEntry
			{
				Placeholder = Labels.FirstName,
				Keyboard = Keyboard.Chat,
			};
			editor.SetBinding(Controls.FloatLabelEntry.TextProperty, "FirstName");
			return editor;
		}

		private Controls.FloatLabelEntry CreateLastNameEditor()
		{
			var editor = new Controls.FloatLabelEntry
			{
				Placeholder = Labels.LastName,
				Keyboard = Keyboard.Chat
			};
			editor.SetBinding(Controls.FloatLabelEntry.TextProperty, "LastName");
			return editor;
		}

		private Controls.FloatLabelEntry CreatePrimaryPhoneEditor()
		{
			var editor = new Controls.FloatLabelEntry
			{
				Placeholder = Labels.PrimaryPhone,
				Keyboard = Keyboard.Telephone
			};
			editor.SetBinding(Controls.FloatLabelEntry.TextProperty, "Phone");
			return editor;
		}

		private Controls.FloatLabelEntry CreateMobilePhoneEditor()
		{
			var editor = new Controls.FloatLabelEntry
			{
				Placeholder = Labels.Mobile,
				Keyboard = Keyboard.Telephone
			};
			editor.SetBinding(Controls.FloatLabelEntry.TextProperty, "MobilePhone");
			return editor;
		}

		private StackLayout CreateAddressEditor()
		{
			var stackLayout = new StackLayout
			{
				Padding = new Thickness(0),
				Spacing = App.Layouts.Margin / 2,
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			// Each address control gets MainAddress as its BindingContext explicitly, so paths
			// like "Address1" resolve against the address and not the lead.
			var address1Entry = new Controls.FloatLabelEntry
			{
				Placeholder = Labels.Address1,
				BindingContext = ViewModel.MainAddress,
				Keyboard = Keyboard.Chat,
			};
			address1Entry.SetBinding(Controls.FloatLabelEntry.TextProperty, "Address1");
			stackLayout.Children.Add(address1Entry);

			var address2Entry = new Controls.FloatLabelEntry
			{
				Placeholder = Labels.Address2,
				BindingContext = ViewModel.MainAddress,
				Keyboard = Keyboard.Chat
			};
			address2Entry.SetBinding(Controls.FloatLabelEntry.TextProperty, "Address2");
			stackLayout.Children.Add(address2Entry);

			var regionsPickers = RegionsPickers();
			regionsPickers.BindingContext = ViewModel.MainAddress;
			stackLayout.Children.Add(regionsPickers);

			var cityEntry = new Controls.FloatLabelEntry
			{
				Placeholder = Labels.City,
				BindingContext = ViewModel.MainAddress,
				Keyboard = Keyboard.Chat
			};
			cityEntry.SetBinding(Controls.FloatLabelEntry.TextProperty, "City");
			stackLayout.Children.Add(cityEntry);

			var zipEntry = new Controls.FloatLabelEntry
			{
				Placeholder = Labels.Zip,
				BindingContext = ViewModel.MainAddress,
			};
			zipEntry.SetBinding(Controls.FloatLabelEntry.TextProperty, "Zip");
			// The keyboard is recomputed whenever Country changes. Picking a country writes
			// Country through the two-way picker binding, and this binding then passes the new
			// value, cast to string, to InputHelper.GetZipCodeKeyboard.
			zipEntry.SetBinding(Controls.FloatLabelEntry.KeyboardProperty, new Binding
			{
				Path = "Country",
				Converter = new Converters.ValueConverter<Keyboard>((selectedCountry) =>
				{
					return InputHelper.GetZipCodeKeyboard((string)selectedCountry);
				})
			});
			stackLayout.Children.Add(zipEntry);

			return stackLayout;
		}

		/// <summary>
		/// The returned container has no BindingContext of its own; CreateAddressEditor sets it to
		/// MainAddress, so Regions, State, Countries and Country resolve against the address.
		/// </summary>
		private StackLayout RegionsPickers()
		{
			var container = new StackLayout
			{
				Orientation = StackOrientation.Vertical
			};

			// The Country picker comes first: you have to select the Country before filling the State
			var statePicker = new Controls.FloatLabelPicker<string>
			{
				Placeholder = Labels.State,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			statePicker.SetBinding(Controls.FloatLabelPicker<string>.ItemsSourceProperty, "Regions");
			// TwoWay writes the picked value back to State. Without it, the selection would only
			// be displayed.
			statePicker.SetBinding(Controls.FloatLabelPicker<string>.SelectedValueProperty, new Binding("State", BindingMode.TwoWay));

			var countryPicker = new Controls.FloatLabelPicker<string>
			{
				Placeholder = Labels.Country,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			countryPicker.SetBinding(Controls.FloatLabelPicker<string>.ItemsSourceProperty, "Countries");
			countryPicker.SetBinding(Controls.FloatLabelPicker<string>.SelectedValueProperty, new Binding("Country", BindingMode.TwoWay));

			container.Children.Add(countryPicker);
			// The state picker is created first but added after the country picker, so the country
			// appears above the state.
			container.Children.Add(statePicker);

			return container;
		}

		/// <summary>
		/// async void means callers cannot await this method. Exceptions from the two fetches are
		/// caught here so that they cannot escape.
		/// </summary>
		protected override async void OnAuthenticatedAppearing()
		{
			base.OnAuthenticatedAppearing();

			RegisterDoneToolbarItem();

			// An empty country list is the signal that nothing has been loaded yet. If a fetch
			// fails, the list may stay empty, and both fetches are retried on the next appearing.
			if (ViewModel.MainAddress.Countries.Count == 0)
			{
				try
				{
					await ViewModel.MainAddress.GetCountriesAsync();
				}
				catch (System.Exception ex)
				{
					this.LogWithAlert(ex, Labels.Error_LoadingListFailed);
				}

				// The regions fetch runs even when the countries fetch has failed. Each failure
				// logs and alerts separately.
				try
				{
					await ViewModel.MainAddress.GetRegionsAsync(ViewModel.MainAddress.Country);
				}
				catch (System.Exception ex)
				{
					this.LogWithAlert(ex, Labels.Error_LoadingListFailed);
				}
			}

			// BuildUI runs after the awaits so the pickers bind to already loaded lists. It runs
			// even if loading failed, leaving those lists empty.
			BuildUI();
		}

		private void RegisterDoneToolbarItem()
		{
			// Appearing can happen more than once, so any previous Done item, matched by its text,
			// is removed to avoid duplicates.
			var existingItem = ToolbarItems.FirstOrDefault(c => c.Text == Labels.Done);

			if (existingItem != null)
			{
				ToolbarItems.Remove(existingItem);
			}

			var item = new ToolbarItem
			{
				Text = Labels.Done,
				Order = ToolbarItemOrder.Primary,
				Icon = "toolbar_check.png"
			};
			// The Done command binds by name to DoneCommand on the page's BindingContext.
			item.SetBinding(MenuItem.CommandProperty, "DoneCommand");

			ToolbarItems.Add(item);
		}
	}
}
