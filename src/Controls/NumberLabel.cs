namespace Mobile.Core.Controls
{
    using Xamarin.Forms;

    /// <summary>
    ///     The number label.
    /// </summary>
    public class NumberLabel : Label
    {
    }
}
