using System;
using System.Globalization;
using Xamarin.Forms;

namespace Mobile.Core.Converters
{
    /// <summary>
    /// A one-way converter built from a lambda: it turns the bound value (and, in the two-argument
    /// form, the binding's ConverterParameter) into a T. Going back, the source is left as it is.
    /// </summary>
    public class ValueConverter<T> : IValueConverter
    {
        private readonly Func<object, object, T> _convert;

        public ValueConverter(Func<object, T> convert)
        {
            if (convert == null) throw new ArgumentNullException(nameof(convert));
            _convert = (value, parameter) => convert(value);
        }

        public ValueConverter(Func<object, object, T> convert)
        {
            if (convert == null) throw new ArgumentNullException(nameof(convert));
            _convert = convert;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return _convert(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
