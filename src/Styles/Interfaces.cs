/*
 * Declares the contracts for app styling: one color, a font with family, size, attributes and a
 * string formatter, a set of ten named text styles, and a layout with a margin and a modal
 * padding.
 */
using Mobile.Core.Converters;
using Xamarin.Forms;

namespace Mobile.Core.Styles.Colors
{
    public interface IColorConfiguration
    {
        Color Color { get; }
    }
}

namespace Mobile.Core.Styles.Fonts
{
    public interface IFontConfiguration
    {
        string FontFamily { get; }
        double FontSize { get; }
        FontAttributes FontAttributes { get; }
        ValueConverter<string> Formatter { get; }
    }

    public interface IFontConfigurationCollection
    {
        /// <summary>
        /// Each of the ten styles returns the concrete FontConfiguration class, not
        /// IFontConfiguration, so an implementation must hand out that class.
        /// </summary>
        FontConfiguration Body { get; }
        FontConfiguration Button { get; }
        FontConfiguration Heading1 { get; }
        FontConfiguration Heading2 { get; }
        FontConfiguration Heading3 { get; }
        FontConfiguration Heading4 { get; }
        FontConfiguration Heading5 { get; }
        FontConfiguration Heading6 { get; }
        FontConfiguration Lead { get; }
        FontConfiguration Small { get; }
    }
}

namespace Mobile.Core.Styles.Layouts
{
    public interface ILayoutConfiguration
    {
        double Margin { get; }
        Thickness ModalPadding { get; }
    }
}
