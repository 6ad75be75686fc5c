using Xamarin.Forms;

namespace Mobile.Core.Styles.Colors
{
    /// <summary>
    /// The base colour is Transparent; subclasses override GetColor. The implicit conversion lets a
    /// configuration be used anywhere a Color is expected.
    /// </summary>
    public class ColorConfiguration : IColorConfiguration
    {
        public Color Color
        {
            get { return GetColor(); }
        }

        protected virtual Color GetColor()
        {
            return Color.Transparent;
        }

        #region Operators

        public static implicit operator Color(ColorConfiguration color)
        {
            return color.Color;
        }

        #endregion
    }

    #region Extensions

    public static class ColorConfigurationExtensions
    {
        /// <summary>
        /// Dark, Darker and Darkest step luminosity down by 0.1, 0.25 and 0.4, so a colour at 0.5
        /// gives 0.4, 0.25 and 0.1. The Light variants mirror these steps upward.
        /// </summary>
        public static Color Dark(this ColorConfiguration color)
        {
            return color.Darken();
        }

        public static Color Darker(this ColorConfiguration color)
        {
            return color.Darken(0.25);
        }

        public static Color Darkest(this ColorConfiguration color)
        {
            return color.Darken(0.4);
        }

        public static Color Darken(this ColorConfiguration color, double interval = 0.1)
        {
            // We're using a negative value here because since the luminosity is between 0-1,
            // a negative is needed to make the Color's luminosity "darker".
            return color.Color.AddLuminosity(-interval);
        }

        public static Color Light(this ColorConfiguration color)
        {
            return color.Lighten();
        }

        public static Color Lighter(this ColorConfiguration color)
        {
            return color.Lighten(0.25);
        }

        public static Color Lightest(this ColorConfiguration color)
        {
            return color.Lighten(0.4);
        }

        public static Color Lighten(this ColorConfiguration color, double interval = 0.1)
        {
            // Since the luminosity is between 0-1,
            // a positive value is needed to make the Color's luminosity "brighter".
            return color.Color.AddLuminosity(interval);
        }
    }

    #endregion
}
