/*
 * Declares eleven named color roles, from Primary through Divider, each exposed as a
 * ColorConfiguration; all are get-only, so only an implementation sets them.
 */
namespace Mobile.Core.Styles.Colors
{
    public interface IColorConfigurationCollection
    {
        ColorConfiguration Primary { get; }
        ColorConfiguration Secondary { get; }
        ColorConfiguration Muted { get; }
        ColorConfiguration Success { get; }
        ColorConfiguration Info { get; }
        ColorConfiguration Warning { get; }
        ColorConfiguration Danger { get; }
        ColorConfiguration Inverted { get; }
        ColorConfiguration Text { get; }
        ColorConfiguration Disabled { get; }
        ColorConfiguration Divider { get; }
    }
}
