/*
 * Describes one text style as a family, size, attributes and an optional text formatter, each read
 * through a protected virtual method so a subclass overrides only what differs. Implicit
 * conversions let a style stand in for a Font, a size, a family name, attributes or a converter.
 */
using Mobile.Core.Converters;
using Xamarin.Forms;

namespace Mobile.Core.Styles.Fonts
{
    public class FontConfiguration : IFontConfiguration
    {
        public string FontFamily
        {
            get { return GetFontFamily(); }
        }

        public double FontSize
        {
            get { return GetFontSize(); }
        }

        public FontAttributes FontAttributes
        {
            get { return GetFontAttributes(); }
        }

        public ValueConverter<string> Formatter
        {
            get { return GetFormatter(); }
        }

        protected virtual string GetFontFamily()
        {
            return Font.Default.FontFamily;
        }

        protected virtual double GetFontSize()
        {
            // The base size is 14, which every subclass that does not override this keeps.
            return 14;
        }

        protected virtual FontAttributes GetFontAttributes()
        {
            return Font.Default.FontAttributes;
        }

        protected virtual ValueConverter<string> GetFormatter()
        {
            // There is no formatter by default, so converting a plain style to
            // ValueConverter<string> yields null.
            return null;
        }

        #region Operators

        public static implicit operator Font(FontConfiguration font)
        {
            // Combines all three parts, calling each virtual getter once per conversion.
            return Font.OfSize(font.FontFamily, font.FontSize).WithAttributes(font.FontAttributes);
        }

        public static implicit operator double(FontConfiguration font)
        {
            return font.FontSize;
        }

        public static implicit operator string(FontConfiguration font)
        {
            return font.FontFamily;
        }

        public static implicit operator FontAttributes(FontConfiguration font)
        {
            return font.FontAttributes;
        }

        public static implicit operator ValueConverter<string>(FontConfiguration font)
        {
            return font.Formatter;
        }

        #endregion
    }

    #region Extensions

    public static class FontConfigurationExtensions
    {
        /// <summary>
        /// Passes only the font size and a fixed 1 to CalculateLineHeight, so family and attributes
        /// do not affect the result.
        /// </summary>
        public static double LineHeight(this FontConfiguration font)
        {
            // The estimated line height for a fixed size applied to the font.
            return GlobalUtilities.CalculateLineHeight(font.FontSize, 1);
        }
    }

    #endregion
}
