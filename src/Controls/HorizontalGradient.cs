using Xamarin.Forms;

namespace Mobile.Core.Controls
{
    /// <summary>
    /// Which way a HorizontalGradient darkens: Down is darkest at the top edge and fades out
    /// downwards (a shadow under a header); Up is darkest at the bottom edge (a shade over the
    /// foot of an image).
    /// </summary>
    public enum HorizontalGradientOrientation
    {
        Up,
        Down
    }

    /// <summary>
    /// A full-width shadow band. The gradient itself is drawn by a platform renderer where one
    /// exists; elsewhere it shows as an even, faint shade of StartColor.
    /// </summary>
    public class HorizontalGradient : BoxView
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(HorizontalGradientOrientation), typeof(HorizontalGradient), HorizontalGradientOrientation.Down);

        public static readonly BindableProperty StartColorProperty = BindableProperty.Create(nameof(StartColor), typeof(Color), typeof(HorizontalGradient), Color.FromRgba(0, 0, 0, 0.25), propertyChanged: (b, o, n) => ((HorizontalGradient)b).UpdateColor());

        public static readonly BindableProperty EndColorProperty = BindableProperty.Create(nameof(EndColor), typeof(Color), typeof(HorizontalGradient), Color.Transparent);

        public HorizontalGradient()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            InputTransparent = true;
            UpdateColor();
        }

        public HorizontalGradientOrientation Orientation
        {
            get { return (HorizontalGradientOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public Color StartColor
        {
            get { return (Color)GetValue(StartColorProperty); }
            set { SetValue(StartColorProperty, value); }
        }

        public Color EndColor
        {
            get { return (Color)GetValue(EndColorProperty); }
            set { SetValue(EndColorProperty, value); }
        }

        void UpdateColor()
        {
            // Half the start colour's strength approximates the band's average shade.
            Color = StartColor.MultiplyAlpha(0.5);
        }
    }
}
