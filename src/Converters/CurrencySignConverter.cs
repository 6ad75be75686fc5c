using System;
using System.Globalization;
using Xamarin.Forms;

namespace Mobile.Core.Converters
{
    /// <summary>
    /// Formats an amount as money ("c") in the signed-in customer's market culture, e.g. 12.5
    /// gives "$12.50" for en-US. Without an identity or market the device culture is used. A null
    /// value gives an empty string; text that is not a number is shown as it is.
    /// </summary>
    public class CurrencySignConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            decimal amount;
            try
            {
                amount = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return value.ToString();
            }

            return amount.ToString("c", MarketCulture() ?? culture ?? CultureInfo.CurrentCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            decimal amount;
            var text = value as string;
            if (text != null && decimal.TryParse(text, NumberStyles.Currency, MarketCulture() ?? culture ?? CultureInfo.CurrentCulture, out amount))
                return amount;

            return Binding.DoNothing;
        }

        internal static CultureInfo MarketCulture()
        {
            var cultureCode = App.Identity?.Market?.CultureCode;
            if (string.IsNullOrEmpty(cultureCode))
                return null;

            try
            {
                return new CultureInfo(cultureCode);
            }
            catch (CultureNotFoundException)
            {
                return null;
            }
        }
    }
}
