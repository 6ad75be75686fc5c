/*
 * Shows a form for adding or editing an address, bound to an AddressViewModel that supplies the
 * country and region lists and performs the save. Either constructor only sets the title, padding
 * and binding context, then shows a loading layout. The real form is built in
 * OnAuthenticatedAppearing after the lists are loaded. CreateButtons appends Save and Cancel
 * buttons plus an activity indicator that swap visibility on the view model's IsBusy value, and
 * both buttons pop the page when done.
 */
using System;
using Xamarin.Forms;
using Mobile.Core.Services;
using Mobile.Core.Models;
using Mobile.Core.Converters;
using Mobile.Core.Controls;
using Mobile.Core.ViewModels;

namespace Mobile.Core.Views
{
	public class AddressView : AuthenticatedContentPage
	{
		AddressViewModel _viewModel;
		/// <summary>
		/// Created lazily on first read, so the parameterless constructor gets a fresh view model,
		/// and a null passed to the other constructor is also replaced by a new one.
		/// </summary>
		AddressViewModel ViewModel
		{
			get { return (_viewModel = _viewModel ?? new AddressViewModel()); }
		}
		public AddressView ()
		{
			this.Title = "Add New Address";
			this.Padding = App.Layouts.ModalPadding;
			// Bindings set later resolve names such as Countries, Zip and IsBusy against this view
			// model.
			this.BindingContext = ViewModel;

			//SHOW LOADER
			Content = new LoadingLayout();


		}

		/// <summary>
		/// The supplied view model becomes the binding context, so the fields show whatever values
		/// it already holds.
		/// </summary>
		public AddressView (AddressViewModel addressModel)
		{
			this.Title = "Edit Address";
			this.Padding = App.Layouts.ModalPadding; 
			_viewModel = addressModel;
			this.BindingContext = ViewModel;


			//SHOW LOADER
			Content = new LoadingLayout();
		}


		/// <summary>
		/// Rebuilds the whole form each time the page appears, replacing the loading layout set in
		/// the constructor.
		/// </summary>
		protected override async void OnAuthenticatedAppearing() 
		{
			base.OnAuthenticatedAppearing();

			//load country
			if(ViewModel.Countries.Count == 0)
			{
				// Lists load only while Countries is empty, so later appearances reuse them.
				// Regions are fetched after countries, for the view model's current Country.
				await ViewModel.GetCountriesAsync();
				await ViewModel.GetRegionsAsync(ViewModel.Country);
			}

			//MAIN STACK----------------------------------------------
			var mainStack = new StackLayout ()
			{
				BackgroundColor = Color.White, 
				Padding = new Thickness(App.Layouts.Margin), 
				Orientation = StackOrientation.Vertical, 
				HorizontalOptions = LayoutOptions.FillAndExpand, 
				VerticalOptions = LayoutOptions.FillAndExpand, 
				Spacing = 10
			};

			//CONTENT STACK--------------------------------------------
			var contentStack = new StackLayout ()
			{
				Padding = new Thickness(0), 
				Spacing = 8, 
				Orientation = StackOrientation.Vertical, 
				HorizontalOptions = LayoutOptions.FillAndExpand, 
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			//Country Picker--------------------------------------------
			var country = new FloatLabelPicker<string> () { Placeholder = "Country" };
			// Items come from Countries and the selection is bound to Country; in this method,
			// regions are loaded only once, for the country current at that time.
			country.SetBinding (FloatLabelPicker<string>.ItemsSourceProperty, "Countries");
			country.SetBinding (FloatLabelPicker<string>.SelectedValueProperty, "Country");
			contentStack.Children.Add (country);


			//street address, --------------------------------
			var address1 = new FloatLabelEntry () { Placeholder = "Street Address"}; //ADDRESS1
			address1.SetBinding (FloatLabelEntry.TextProperty, "Address1");
			contentStack.Children.Add (address1);


			//apt, suite or box # (optional) -----------------
			var address2 = new FloatLabelEntry () { Placeholder = "Apt, suite or box # (optional)" }; //ADDRESS2
			address2.SetBinding (FloatLabelEntry.TextProperty, "Address2");
			contentStack.Children.Add (address2);

			//city ---------------------------------------------
			var city = new FloatLabelEntry () { Placeholder = Mobile.Core.Resources.Labels.City };
			city.SetBinding (FloatLabelEntry.TextProperty, "City");
			contentStack.Children.Add (city);

			//state --------------------------------------------
			var countryState = new FloatLabelPicker<string> () { Placeholder = "State" };
			countryState.SetBinding (FloatLabelPicker<string>.ItemsSourceProperty, "Regions");
			countryState.SetBinding (FloatLabelPicker<string>.SelectedValueProperty, "State");
			contentStack.Children.Add (countryState);


			//postal code --------------------------------------
			var zip = new FloatLabelEntry () { Placeholder = "Postal code", Keyboard = Keyboard.Numeric}; //ZIP
			// The numeric keyboard is only an input hint; the entered text is bound to Zip as
			// typed.
			zip.SetBinding (FloatLabelEntry.TextProperty, "Zip");
			contentStack.Children.Add (zip);

			mainStack.Children.Add (contentStack);



			// Buttons and the loading indicator are appended after the field stack, inside the
			// main stack.
			CreateButtons (mainStack);
			Content = mainStack;
		}

		void CreateButtons(Layout<View> parentLayout)
		{
			//SUBMIT BUTTON
			var submitButton = new Button()
			{
				BackgroundColor = App.Colors.Primary, 
				BorderRadius = 0, 
				HorizontalOptions = LayoutOptions.FillAndExpand, 
				TextColor = Color.White, 
				Text = "SAVE", 
			};

			//when the submit button is clicked
			submitButton.Clicked += async (sender, args) => 
			{
				//SAVE ADDRESS
				await ViewModel.SaveAsync();

				// The page is popped only after SaveAsync completes, so the form stays on screen
				// while saving.
				await App.Navigation.PopAsync();
			};

			//CANCEL BUTTON
			var cancelButton = new Button()
			{
				BackgroundColor = Color.Transparent, 
				BorderRadius = 0, 
				HorizontalOptions = LayoutOptions.FillAndExpand, 
				TextColor = App.Colors.Primary, 
				Text = "CANCEL"
			};

			//when the cancel button is clicked
			cancelButton.Clicked += async (sender, args) => 
			{	
				await App.Navigation.PopAsync();
			};
			var buttonStack = new StackLayout() { Orientation = StackOrientation.Horizontal };
			buttonStack.Children.Add(submitButton);
			buttonStack.Children.Add(cancelButton);

			//SET BINDING FOR IF STACK IS VISIBLE
			buttonStack.SetBinding(IsVisibleProperty, new Binding
				(
					"IsBusy",
					converter:new InvertedBooleanConverter()
					)
			);

			// The indicator binds to IsBusy directly, while the button stack uses the inverted
			// value, so exactly one of them shows: with IsBusy true the spinner runs and the
			// buttons hide.
			var loaderIndicator = new ActivityIndicator()
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				IsRunning = false,
				IsVisible = false
			};

			loaderIndicator.SetBinding (ActivityIndicator.IsRunningProperty, "IsBusy");
			loaderIndicator.SetBinding (ActivityIndicator.IsVisibleProperty, "IsBusy");


			// The indicator is added before the button row, so it sits above the buttons in the
			// parent layout.
			parentLayout.Children.Add (loaderIndicator);
			//ADD TO PARENT
			parentLayout.Children.Add(buttonStack);
		} 
	}
}
