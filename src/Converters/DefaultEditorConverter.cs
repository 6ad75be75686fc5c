using System;
using System.Globalization;
using Xamarin.Forms;

namespace Mobile.Core.Converters
{
    /// <summary>
    /// Type-safe converter between an editable field's value and the text of its entry. It
    /// remembers the type of the last value shown, and turns edited text back into that type
    /// (numbers, dates, booleans...). Text that does not parse as that type is not written back,
    /// so the field keeps its last valid value. Values that were strings or null stay text.
    /// </summary>
    public class DefaultEditorConverter : IValueConverter
    {
        private Type _valueType;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            _valueType = value.GetType();

            return value is IFormattable
                ? ((IFormattable)value).ToString(null, culture ?? CultureInfo.CurrentCulture)
                : value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;

            if (_valueType == null || _valueType == typeof(string))
                return text;

            var type = Nullable.GetUnderlyingType(_valueType) ?? _valueType;

            if (string.IsNullOrWhiteSpace(text))
                return _valueType.IsValueType ? Activator.CreateInstance(_valueType) : null;

            try
            {
                if (type.IsEnum)
                    return Enum.Parse(type, text.Trim(), true);
                if (type == typeof(Guid))
                    return Guid.Parse(text.Trim());

                return System.Convert.ChangeType(text.Trim(), type, culture ?? CultureInfo.CurrentCulture);
            }
            catch (Exception)
            {
                return Binding.DoNothing;
            }
        }
    }
}
