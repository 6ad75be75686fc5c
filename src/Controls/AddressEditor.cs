/*
 * Edits one postal address in place: the constructor fills in a missing country, binds each field
 * two-way to the Address, and starts loading countries without waiting for them. When the
 * countries arrive, the country is settled on one the list offers and its regions are loaded.
 * Later country picks reload the regions through the picker's PropertyChanged handler.
 * _regionsCountry is shared by these loads and names the country whose regions were last
 * requested, so a repeated request for it is skipped and an answer for a country no longer chosen
 * is dropped. Load failures are logged and leave the pickers as they were.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mobile.Core.Helpers;
using Mobile.Core.Models;
using Mobile.Core.Resources;
using Xamarin.Forms;

namespace Mobile.Core.Controls
{
    /// <summary>
    /// Form for one postal address: street lines, city, country, state or region and postal code,
    /// written straight into the Address it is given (two-way bindings, the Address is the
    /// editor's BindingContext). Countries come from the data service, and the regions follow the
    /// chosen country. An address with no country starts with the session's default country, or
    /// the signed-in customer's.
    /// </summary>
    public class AddressEditor : StackLayout
    {
        private readonly FloatLabelPicker<string> _countryPicker;
        private readonly FloatLabelPicker<string> _regionPicker;
        /// <summary>
        /// Country whose regions were last requested; null before the first load and after a failed
        /// one.
        /// </summary>
        private string _regionsCountry;

        public AddressEditor(Address address, ShoppingCartSession session)
        {
            Address = address ?? new Address();

            // Only an empty country is defaulted. If neither the session configuration nor the
            // identity gives one, it stays empty until LoadCountriesAsync takes the first offered
            // country.
            if (string.IsNullOrEmpty(Address.Country))
                Address.Country = session?.GetConfiguration()?.DefaultCountryCode ?? App.Identity?.Country;

            BindingContext = Address;
            Orientation = StackOrientation.Vertical;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Spacing = App.Layouts.Margin / 2;

            Children.Add(AddressEntry(Labels.Address1, nameof(Models.Address.Address1)));
            Children.Add(AddressEntry(Labels.Address2, nameof(Models.Address.Address2)));
            Children.Add(AddressEntry(Labels.City, nameof(Models.Address.City)));

            _countryPicker = new FloatLabelPicker<string>
            {
                Placeholder = Labels.Country,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            _countryPicker.SetBinding(FloatLabelPicker<string>.SelectedValueProperty, new Binding(nameof(Models.Address.Country), BindingMode.TwoWay));
            // Each change of selection, by the user or by LoadCountriesAsync, reloads the regions;
            // LoadRegionsAsync catches its own errors, so this async handler does not throw.
            _countryPicker.PropertyChanged += async (sender, e) =>
            {
                if (e.PropertyName == nameof(FloatLabelPicker<string>.SelectedValue))
                    await LoadRegionsAsync(_countryPicker.SelectedValue);
            };
            Children.Add(_countryPicker);

            _regionPicker = new FloatLabelPicker<string>
            {
                Placeholder = Labels.State,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            _regionPicker.SetBinding(FloatLabelPicker<string>.SelectedValueProperty, new Binding(nameof(Models.Address.State), BindingMode.TwoWay));
            Children.Add(_regionPicker);

            var zip = AddressEntry(Labels.Zip, nameof(Models.Address.Zip));
            zip.Keyboard = InputHelper.GetZipCodeKeyboard(Address.Country);
            // This binding makes the zip keyboard follow later country changes, not only the
            // starting country used on the line above.
            zip.SetBinding(FloatLabelEntry.KeyboardProperty, new Binding(nameof(Models.Address.Country), converter: new Converters.ValueConverter<Keyboard>(value => InputHelper.GetZipCodeKeyboard(value as string))));
            Children.Add(zip);

            // Not awaited: the constructor returns at once and the pickers fill in when the data
            // service answers; errors are logged inside.
            LoadCountriesAsync();
        }

        /// <summary>
        /// The address being edited.
        /// </summary>
        public Address Address { get; }

        static FloatLabelEntry AddressEntry(string placeholder, string path)
        {
            var entry = new FloatLabelEntry
            {
                Placeholder = placeholder,
                Keyboard = Keyboard.Chat
            };
            entry.SetBinding(FloatLabelEntry.TextProperty, new Binding(path, BindingMode.TwoWay));
            return entry;
        }

        async void LoadCountriesAsync()
        {
            try
            {
                var countries = await App.DataService.GetCountriesAsync() ?? new Country[0];
                var items = countries
                    .Select(c => new ListItem<string> { Value = c.CountryCode, Description = c.CountryDescription })
                    .ToList();

                // An address whose country is not offered takes the first one.
                if (items.Count > 0 && items.All(c => c.Value != Address.Country))
                    Address.Country = items[0].Value;

                // The country is read before the items are replaced and set back afterwards, so
                // the picker shows it whatever the new list does to the selection.
                var country = Address.Country;
                _countryPicker.ItemsSource = items;
                _countryPicker.SelectedValue = country;

                // Needed when SelectedValue did not change, because no PropertyChanged fires then.
                // When it did change, the handler's call has already claimed the country and this
                // call returns at once.
                await LoadRegionsAsync(country);
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex);
            }
        }

        async Task LoadRegionsAsync(string countryCode)
        {
            // Skips an empty code and a repeat of the country already loaded or loading, such as
            // the second of the two calls made after the countries load.
            if (string.IsNullOrEmpty(countryCode) || countryCode == _regionsCountry)
                return;

            // Claimed before the await, so a switch to another country while waiting is caught by
            // the check below.
            _regionsCountry = countryCode;

            try
            {
                var regions = await App.DataService.GetRegionsAsync(countryCode) ?? new CountryRegion[0];

                // The country changed again while these were loading.
                if (countryCode != _regionsCountry)
                    return;

                var items = regions
                    .Select(r => new ListItem<string> { Value = r.RegionCode, Description = r.RegionDescription })
                    .ToList();

                // A state that is not a region of the new country gives way to the first region.
                if (items.Count > 0 && items.All(r => r.Value != Address.State))
                    Address.State = items[0].Value;

                // Read before the items are replaced, for the same reason as the country above.
                var state = Address.State;
                _regionPicker.ItemsSource = items;
                _regionPicker.SelectedValue = state;
            }
            catch (Exception ex)
            {
                // Forgets the country so that choosing it again retries the load.
                _regionsCountry = null;
                App.Logger.Error(ex);
            }
        }
    }
}
