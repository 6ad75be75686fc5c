/*
 * Defines the app's fixed palette. Each color class overrides GetColor to return one hard-coded
 * hex value, and MaterialColors exposes one instance of each under a role name such as Primary,
 * Danger or Text. Because ColorConfiguration converts implicitly to Color, a palette entry can be
 * passed wherever a Xamarin.Forms Color is expected, or shaded first with the Dark and Light
 * extensions. Each property creates its color object on first read and returns that same instance
 * afterwards.
 */
using Xamarin.Forms;

namespace Mobile.Core.Styles.Colors
{
    #region Color Definitions

    /// <summary>
    /// Every subclass here changes only GetColor. The base Color property calls it on each read, so
    /// FromHex parses the string again every time the color is used.
    /// </summary>
    public class DangerColor : ColorConfiguration
    {
        protected override Color GetColor()
        {
            return Color.FromHex("#F44336");
        }
    }

    public class DisabledColor : ColorConfiguration
    {
        protected override Color GetColor()
        {
            return Color.FromHex("#B8B8B8");
        }
    }

    public class DividerColor : ColorConfiguration
    {
        protected override Color GetColor()
        {
            return Color.FromHex("#DADADA");
        }
    }

    public class InfoColor : ColorConfiguration
    {
        protected override Color GetColor()
        {
            return Color.FromHex("#00BCD4");
        }
    }

    public class InvertedColor : ColorConfiguration
    {
        protected override Color GetColor()
        {
            return Color.FromHex("#FDFDFD");
        }
    }

    public class MutedColor : ColorConfiguration
    {
        protected override Color GetColor()
        {
            return Color.FromHex("#727272");
        }
    }

    /// <summary>
    /// Lighter and darker variants are not separate classes; they come from the extension methods.
    /// For example, Primary.Darker() lowers this color's luminosity by 0.25.
    /// </summary>
    public class PrimaryColor : ColorConfiguration
    {
        protected override Color GetColor()
        {
            return Color.FromHex("#129BC7");
        }
    }

    public class SecondaryColor : ColorConfiguration
    {
        protected override Color GetColor()
        {
            return Color.FromHex("#79BF43");
        }
    }

    public class SuccessColor : ColorConfiguration
    {
        protected override Color GetColor()
        {
            return Color.FromHex("#4CAF50");
        }
    }

    public class TextColor : ColorConfiguration
    {
        protected override Color GetColor()
        {
            return Color.FromHex("#212121");
        }
    }

    public class WarningColor : ColorConfiguration
    {
        protected override Color GetColor()
        {
            return Color.FromHex("#FFC107");
        }
    }

    #endregion

    #region Collection

    /// <summary>
    /// Implements IColorConfigurationCollection. Each field stays null until its property is first
    /// read.
    /// </summary>
    public class MaterialColors : IColorConfigurationCollection
    {
        ColorConfiguration _primary;
        ColorConfiguration _secondary;
        ColorConfiguration _muted;
        ColorConfiguration _success;     
        ColorConfiguration _info;
        ColorConfiguration _warning;
        ColorConfiguration _danger;
        ColorConfiguration _inverted;
        ColorConfiguration _text;
		ColorConfiguration _disabled;
        ColorConfiguration _divider;

        public ColorConfiguration Primary
        {
            // The null-coalescing assignment builds the color object once, and later reads return
            // the cached instance, so every caller of one MaterialColors shares a single object
            // per role.
            get { return _primary ?? (_primary = new PrimaryColor()); }
        }

        public ColorConfiguration Secondary
        {
            get { return _secondary ?? (_secondary = new SecondaryColor()); }
        }

        public ColorConfiguration Muted
        {
            get { return _muted ?? (_muted = new MutedColor()); }
        }

        public ColorConfiguration Success
        {
            get { return _success ?? (_success = new SuccessColor()); }
        }

        public ColorConfiguration Info
        {
            get { return _info ?? (_info = new InfoColor()); }
        }

        public ColorConfiguration Warning
        {
            get { return _warning ?? (_warning = new WarningColor()); }
        }

        public ColorConfiguration Danger
        {
            get { return _danger ?? (_danger = new DangerColor()); }
        }

        public ColorConfiguration Inverted
        {
            get { return _inverted ?? (_inverted = new InvertedColor()); }
        }

        public ColorConfiguration Text
        {
            get { return _text ?? (_text = new TextColor()); }
        }

        public ColorConfiguration Disabled
        {
            get { return _disabled ?? (_disabled = new DisabledColor()); }
        }

        public ColorConfiguration Divider
        {
            // Divider follows the same lazy pattern as the others; adding a role means adding a
            // subclass, a field and a property like these.
            get { return _divider ?? (_divider = new DividerColor()); }
        }
    }
    #endregion
}
