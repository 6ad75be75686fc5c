/*
 * Builds a centered placeholder for an empty list: an image over one line of secondary text,
 * spaced and padded by the app's shared margin.
 */
using Xamarin.Forms;

namespace Mobile.Core.Views
{
	/// <summary>
	/// Empty list layout.
	/// </summary>
	public class EmptyListLayout : StackLayout
	{
        public EmptyListLayout(string text, string imageSource, bool transparentBackground = false, double imageSize = 100)
		{
            Spacing = App.Layouts.Margin;
            Orientation = StackOrientation.Vertical;
            HorizontalOptions = LayoutOptions.CenterAndExpand;
            VerticalOptions = LayoutOptions.Center;
            // Defaults to the app's divider color; pass true to let the parent's background show
            // through.
            BackgroundColor = transparentBackground ? Color.Transparent : App.Colors.Divider;
            Padding = new Thickness(App.Layouts.Margin);

            // EndAndExpand on the image and StartAndExpand on the label push the pair together at
            // the vertical middle.
            var icon = new Image {
                Source = imageSource,
                WidthRequest = imageSize,
                HeightRequest = imageSize,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            Children.Add(icon);

            var label = App.Controls.SecondaryContentLabel(text, lines: 1);

            label.HorizontalOptions = LayoutOptions.CenterAndExpand;
            label.VerticalOptions = LayoutOptions.StartAndExpand;
            label.HorizontalTextAlignment = TextAlignment.Center;

            Children.Add(label);

		}
	}
}
