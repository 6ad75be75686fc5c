/*
 * Shows a form for editing one address. A loading placeholder stays until the page appears for an
 * authenticated user; then the country list is fetched, a Done toolbar item is registered and the
 * form is built. Every field is bound by property name to the AddressViewModel set as
 * BindingContext, so the entries and pickers read and write its Address1, Address2, Country,
 * State, City and Zip values. The Done item runs the view model's DoneCommand with the page as its
 * parameter, and the zip keyboard follows the selected country.
 */
using System;
using System.Linq;
using Mobile.Core.Controls;
using Mobile.Core.Helpers;
using Mobile.Core.Resources;
using Mobile.Core.ViewModels;
using Xamarin.Forms;

namespace Mobile.Core.Views.Account
{
    class ManageAddressView : AuthenticatedContentPage
    {
        /// <summary>
        /// Backing field for ViewModel; both constructors assign it, and the property creates a
        /// fresh AddressViewModel only if the field is still null when read.
        /// </summary>
        AddressViewModel _viewModel;
        AddressViewModel ViewModel => _viewModel ?? (_viewModel = new AddressViewModel());

        /// <summary>
        /// Chains to the other constructor with a new view model; that constructor runs first, so
        /// its Title is overwritten here with the new-address label.
        /// </summary>
        public ManageAddressView() : this(new AddressViewModel())
        {
            Title = Labels.NewAddress;
        }

        public ManageAddressView(AddressViewModel viewModel)
        {
            _viewModel = viewModel;
            BindingContext = ViewModel;
            // Joins the view model's Type text directly to the address label, with no separator
            // added between them.
            Title = viewModel.Type + Labels.Address;
            // Placeholder shown until BuildUi replaces Content once the countries have loaded.
            Content = new LoadingLayout();
        }

        /// <summary>
        /// Countries are awaited before the form is built so the country picker's bound source is
        /// already filled when the UI appears.
        /// </summary>
        protected override async void OnAuthenticatedAppearing()
        {
            base.OnAuthenticatedAppearing();

            await ViewModel.GetCountriesAsync();
            RegisterDoneToolbarItem();
            BuildUi();
        }

        void RegisterDoneToolbarItem()
        {
            // The page can appear more than once, so any earlier Done item is found by its text
            // and removed, which keeps a single Done button after each appearing.
            var existingToolbarItem = ToolbarItems.FirstOrDefault(c => c.Text == Labels.Done);

            if (existingToolbarItem != null)
            {
                ToolbarItems.Remove(existingToolbarItem);
            }

            var toolbarItem = new ToolbarItem
            {
                Text = Labels.Done,
                Order = ToolbarItemOrder.Primary,
                Icon = "toolbar_check.png",
                CommandParameter = this
            };

            // The path resolves against the BindingContext, so the command comes from the view
            // model, and CommandParameter hands it this page.
            toolbarItem.SetBinding(MenuItem.CommandProperty, "DoneCommand");
            ToolbarItems.Add(toolbarItem);
        }

        /// <summary>
        /// Builds a white RelativeLayout holding a ScrollView that wraps a vertical stack of the
        /// address fields, spaced and padded by App.Layouts.Margin.
        /// </summary>
        void BuildUi()
        {
            var relativeLayout = new RelativeLayout
            {
                BackgroundColor = Color.White,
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
                Padding = new Thickness(App.Layouts.Margin),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = App.Layouts.Margin
            };

            stackLayout.Children.Add(Address1Entry());
            stackLayout.Children.Add(Address2Entry);
            stackLayout.Children.Add(RegionsPickers());
            stackLayout.Children.Add(CityAndZipEntry());

            scrollView.Content = stackLayout;

            // Pinned at (0,0) and sized to the parent's full width and height, so the scroll view
            // fills the page.
            relativeLayout.Children.Add(scrollView, Constraint.Constant(0), Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));

            // Replaces the LoadingLayout set in the constructor.
            Content = relativeLayout;
        }

        FloatLabelEntry Address1Entry()
        {
            var entry = new FloatLabelEntry
            {
                Placeholder = Labels.Address1,
                Keyboard = Keyboard.Chat
            };
            // Default binding mode of the entry's TextProperty decides whether typing writes back
            // to Address1.
            entry.SetBinding(FloatLabelEntry.TextProperty, "Address1");
            return entry;
        }

        FloatLabelEntry Address2Entry()
        {
            var entry = new FloatLabelEntry
            {
                Placeholder = Labels.Address2,
                Keyboard = Keyboard.Chat
            };
            entry.SetBinding(FloatLabelEntry.TextProperty, "Address2");
            return entry;
        }

        StackLayout RegionsPickers()
        {
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };

            // State choices come from the view model's Regions.
            var stateRegionPicker = new FloatLabelPicker<string>
            {
                Placeholder = Labels.State,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            stateRegionPicker.SetBinding(FloatLabelPicker<string>.ItemsSourceProperty, "Regions");
            // TwoWay, so picking a state writes State back to the view model as well as showing
            // its current value.
            stateRegionPicker.SetBinding(FloatLabelPicker<string>.SelectedValueProperty, new Binding("State", BindingMode.TwoWay));

            var countryRegionPicker = new FloatLabelPicker<string>
            {
                Placeholder = Labels.Country,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            countryRegionPicker.SetBinding(FloatLabelPicker<string>.ItemsSourceProperty, "Countries");
            // TwoWay on Country, which also drives the zip keyboard below.
            countryRegionPicker.SetBinding(FloatLabelPicker<string>.SelectedValueProperty, new Binding("Country", BindingMode.TwoWay));

            // Country is added above State in the stack.
            layout.Children.Add(countryRegionPicker);
            layout.Children.Add(stateRegionPicker);

            return layout;
        }

        StackLayout CityAndZipEntry()
        {
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };

            var zipEntry = new FloatLabelEntry
            {
                Placeholder = Labels.Zip,
                Keyboard = Keyboard.Numeric
            };
            zipEntry.SetBinding(FloatLabelEntry.TextProperty, "Zip");
            // Replaces the Numeric keyboard set above with one chosen by
            // InputHelper.GetZipCodeKeyboard from the string form of the bound Country.
            zipEntry.Bind(FloatLabelEntry.KeyboardProperty, "Country", value => InputHelper.GetZipCodeKeyboard(value.ToString()));
            zipEntry.HorizontalOptions = LayoutOptions.FillAndExpand;

            var cityEntry = new FloatLabelEntry
            {
                Placeholder = Labels.City
            };
            cityEntry.SetBinding(FloatLabelEntry.TextProperty, "City");
            cityEntry.HorizontalOptions = LayoutOptions.FillAndExpand;

            // City is placed above Zip.
            layout.Children.Add(cityEntry);
            layout.Children.Add(zipEntry);

            return layout;
        }
    }
}
