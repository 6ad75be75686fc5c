using System;
using Xamarin.Forms;

namespace Mobile.Core.Helpers
{
    public static class InputHelper
    {
        /// <summary>
        /// Countries whose postal codes are digits only. Elsewhere (e.g. CA "K1A 0B1", GB "SW1A
        /// 1AA") codes carry letters, so the full keyboard is kept.
        /// </summary>
        static readonly string[] NumericPostalCodeCountries = { "US", "MX", "DE", "FR", "ES", "IT", "AU", "JP", "CN", "IN", "BR", "RU", "CH", "AT", "BE", "DK", "NO", "SE", "FI", "NZ", "ZA", "PH", "TW", "KR", "CO", "PE", "CL" };

        /// <summary>
        /// The keyboard for a postal code in the given country (ISO code, any case): numeric where
        /// codes are digits only, the default keyboard otherwise or when the country is unknown.
        /// </summary>
        public static Keyboard GetZipCodeKeyboard(string countryCode)
        {
            if (string.IsNullOrWhiteSpace(countryCode))
                return Keyboard.Default;

            var code = countryCode.Trim().ToUpperInvariant();
            return Array.IndexOf(NumericPostalCodeCountries, code) >= 0 ? Keyboard.Numeric : Keyboard.Default;
        }
    }
}
