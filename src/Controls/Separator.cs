/*
 * Draws a horizontal rule as a ContentView whose only content is a BoxView. The BoxView gives the
 * line's colour and height, and the view's own top and bottom padding gives the space around it.
 * Each of the four bindable properties reruns UpdateLine when it changes, so the line follows the
 * latest values.
 */
using Xamarin.Forms;

namespace Mobile.Core.Controls
{
    /// <summary>
    /// A horizontal rule: a line Thickness high in Color, with SpacingBefore of empty space above
    /// it and SpacingAfter below. The space shows the BackgroundColor.
    /// </summary>
    public class Separator : ContentView
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(Separator), Color.Default, propertyChanged: (b, o, n) => ((Separator)b).UpdateLine());
        public static readonly BindableProperty ThicknessProperty = BindableProperty.Create(nameof(Thickness), typeof(double), typeof(Separator), 1d, propertyChanged: (b, o, n) => ((Separator)b).UpdateLine());
        public static readonly BindableProperty SpacingBeforeProperty = BindableProperty.Create(nameof(SpacingBefore), typeof(double), typeof(Separator), 0d, propertyChanged: (b, o, n) => ((Separator)b).UpdateLine());
        public static readonly BindableProperty SpacingAfterProperty = BindableProperty.Create(nameof(SpacingAfter), typeof(double), typeof(Separator), 0d, propertyChanged: (b, o, n) => ((Separator)b).UpdateLine());

        private readonly BoxView _line;

        public Separator()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.Start;
            // Setting Color here fires UpdateLine before _line exists, which is why UpdateLine
            // returns early on a null line; the call below applies everything once the line is
            // made.
            Color = App.Colors.Divider;

            _line = new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand };
            Content = _line;
            UpdateLine();
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public double Thickness
        {
            get { return (double)GetValue(ThicknessProperty); }
            set { SetValue(ThicknessProperty, value); }
        }

        public double SpacingBefore
        {
            get { return (double)GetValue(SpacingBeforeProperty); }
            set { SetValue(SpacingBeforeProperty, value); }
        }

        public double SpacingAfter
        {
            get { return (double)GetValue(SpacingAfterProperty); }
            set { SetValue(SpacingAfterProperty, value); }
        }

        void UpdateLine()
        {
            if (_line == null)
                return;

            _line.Color = Color;
            _line.HeightRequest = Thickness;
            // A thickness of zero or less hides the line, but the padding is still set, so the
            // spacing stays.
            _line.IsVisible = Thickness > 0;
            // Only top and bottom padding are replaced, and left and right keep what was set. For
            // example, SpacingBefore 8, Thickness 1 and SpacingAfter 4 take 13 units of height.
            Padding = new Thickness(Padding.Left, SpacingBefore, Padding.Right, SpacingAfter);
        }
    }
}
