/*
 * Defines a type scale of text styles and a collection that hands out one shared instance of each.
 * Each style class overrides only what differs from the FontConfiguration defaults (size 14,
 * default family and attributes, no formatter), mostly the size. MaterialFonts creates each style
 * on first access and caches it in its field.
 */
using System;
using Xamarin.Forms;

namespace Mobile.Core.Styles.Fonts
{

    #region Font Defintions

    /// <summary>
    /// Body is 16, larger than the base 14 that Small, Button and Heading6 use.
    /// </summary>
    public class BodyFont : FontConfiguration
    {
        protected override double GetFontSize()
        {
            return 16;
        }
    }

    /// <summary>
    /// Button keeps the base size of 14 and adds bold plus an uppercase formatter.
    /// </summary>
    public class ButtonFont : FontConfiguration
    {
        protected override FontAttributes GetFontAttributes()
        {
            return FontAttributes.Bold;
        }

        protected override Converters.ValueConverter<string> GetFormatter()
        {
            // A new converter is built on every read of Formatter, since the base getter calls
            // this method each time.
            return new Converters.ValueConverter<string>((value) =>
            {
                // A non-empty string is uppercased with invariant culture rules, e.g. "save" gives
                // "SAVE". Null, an empty string, or a value that is not a string gives an empty
                // string.
                return !String.IsNullOrEmpty(value as string) ? value.ToString().ToUpperInvariant() : string.Empty;
            });
        }
    }

    /// <summary>
    /// Heading sizes fall from 56 for Heading1 through 45, 34, 24 and 20, down to 14 for Heading6.
    /// </summary>
    public class Heading1Font : FontConfiguration
    {
        protected override double GetFontSize()
        {
            return 56;
        }
    }

    public class Heading2Font : FontConfiguration
    {
        protected override double GetFontSize()
        {
            return 45;
        }
    }

    public class Heading3Font : FontConfiguration
    {
        protected override double GetFontSize()
        {
            return 34;
        }
    }

    public class Heading4Font : FontConfiguration
    {
        protected override double GetFontSize()
        {
            return 24;
        }
    }

    public class Heading5Font : FontConfiguration
    {
        protected override double GetFontSize()
        {
            return 20;
        }
    }

    /// <summary>
    /// Heading6 returns the same size as the base, so only its bold attribute sets it apart from
    /// Small.
    /// </summary>
    public class Heading6Font : FontConfiguration
    {
        protected override double GetFontSize()
        {
            return 14;
        }

        protected override FontAttributes GetFontAttributes()
        {
            return FontAttributes.Bold;
        }
    }

    public class LeadFont : FontConfiguration
    {
        protected override double GetFontSize()
        {
            return 18;
        }
    }

    public class SmallFont : FontConfiguration
    {
        protected override double GetFontSize()
        {
            return 14;
        }
    }

    #endregion

    #region Font Collection

    /// <summary>
    /// Each property below returns the same cached object after its first read, so every caller of
    /// one MaterialFonts instance shares the same styles.
    /// </summary>
    public class MaterialFonts : IFontConfigurationCollection
    {
        FontConfiguration _body;
        FontConfiguration _button;
        FontConfiguration _heading1;
        FontConfiguration _heading2;
        FontConfiguration _heading3;
        FontConfiguration _heading4;
        FontConfiguration _heading5;
        FontConfiguration _heading6;
        FontConfiguration _lead;
        FontConfiguration _small;

        public FontConfiguration Body
        {
            get { return _body ?? (_body = new BodyFont()); }
        }

        public FontConfiguration Button
        {
            get { return _button ?? (_button = new ButtonFont()); }
        }

        public FontConfiguration Heading1
        {
            get { return _heading1 ?? (_heading1 = new Heading1Font()); }
        }

        public FontConfiguration Heading2
        {
            get { return _heading2 ?? (_heading2 = new Heading2Font()); }
        }

        public FontConfiguration Heading3
        {
            get { return _heading3 ?? (_heading3 = new Heading3Font()); }
        }

        public FontConfiguration Heading4
        {
            get { return _heading4 ?? (_heading4 = new Heading4Font()); }
        }

        public FontConfiguration Heading5
        {
            get { return _heading5 ?? (_heading5 = new Heading5Font()); }
        }

        public FontConfiguration Heading6
        {
            get { return _heading6 ?? (_heading6 = new Heading6Font()); }
        }

        public FontConfiguration Lead
        {
            get { return _lead ?? (_lead = new LeadFont()); }
        }

        public FontConfiguration Small
        {
            get { return _small ?? (_small = new SmallFont()); }
        }
    }
    #endregion
}
