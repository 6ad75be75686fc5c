namespace Mobile.Core.Controls
{
    /// <summary>
    /// How large a ListItemLayout icon is drawn: Full is the 48-unit icon column, Half is 24 units,
    /// centred in that column.
    /// </summary>
    public enum IconSize
    {
        Full,
        Half
    }
}
