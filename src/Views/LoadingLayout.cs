/*
 * Shows a running spinner centered on a white background that fills its area.
 */
namespace Mobile.Core.Views
{
    using Mobile.Core.Resources;
    using Xamarin.Forms;

    public class LoadingLayout : AbsoluteLayout
	{
		public ActivityIndicator Indicator;

		public LoadingLayout()
		{
            BackgroundColor = Color.White;
			HorizontalOptions = LayoutOptions.FillAndExpand;
			VerticalOptions = LayoutOptions.Fill;
			Padding = new Thickness(0);

            // PositionProportional places the 50x50 box at half the width and height, while its
            // size stays absolute.
            Children.Add(Indicator = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, IsVisible = true, IsRunning = true }, new Rectangle(0.5, 0.5, 50, 50), AbsoluteLayoutFlags.PositionProportional);
		}
	}
}
