/*
 * Adds a bindable ring colour and thickness to WebImage, defaulting to transparent and zero. The
 * class only stores these values and draws nothing itself.
 */
using Xamarin.Forms;

namespace Mobile.Core.Controls
{
	public class CircleImage : WebImage
	{

		public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create<CircleImage, Color> (p => p.StrokeColor, Color.Transparent);

		public static readonly BindableProperty StrokeThicknessProperty = BindableProperty.Create<CircleImage, double> (p => p.StrokeThickness, 0.0);

		public Color StrokeColor {
			get {
				return (Color)GetValue (StrokeColorProperty);
			} set {
				// The setter skips equal values, so assigning the current colour writes nothing
				// and raises no extra notification.
				if (this.StrokeColor != value) {
					SetValue (StrokeColorProperty, value);
					OnPropertyChanged ();
				}
			}
		}
		
		public double StrokeThickness {
			get {
				return (double)GetValue (StrokeThicknessProperty);
			} set {
				if (this.StrokeThickness != value) {
					SetValue (StrokeThicknessProperty, value);
					OnPropertyChanged ();
				}
			}
		}
		
		public CircleImage ()
		{

		}
		
	}
}
