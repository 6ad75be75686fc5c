/*
 * Supplies a fixed 16-unit margin, and modal padding with a 20-unit top inset on iOS only.
 */
using Xamarin.Forms;

namespace Mobile.Core.Styles.Layouts
{
    public class MaterialLayouts : ILayoutConfiguration
    {
        public double Margin
        {
            get { return 16; }
        }

        public Thickness ModalPadding
        {
            get { return new Thickness(0, Device.OnPlatform(20, 0, 0), 0, 0); }
        }
    }
}
