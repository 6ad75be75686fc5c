/*
 * A BoxView carrying four bindable values: corner radius, stroke colour, stroke thickness and a
 * shadow flag. They default to 0, transparent, 0 and false, and this class draws none of them
 * itself. Every setter writes and notifies only when the value differs from the stored one.
 */
using Xamarin.Forms;

namespace Mobile.Core.Controls
{
	public class CircleView : BoxView
	{
		public CircleView ()
		{
		
		}

		public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create<CircleView, double> (p => p.CornerRadius, 0.0);

		public double CornerRadius {
			get {
				return (double)GetValue (CornerRadiusProperty);
			} set {
				// Uses exact double equality, so a value that differs even slightly, such as
				// 10.0001 against 10, is written and notified.
				if (this.CornerRadius != value) {
					SetValue (CornerRadiusProperty, value);
					OnPropertyChanged ();
				}
			}
		}
		
		
		public static readonly BindableProperty StrokeProperty = BindableProperty.Create<CircleView, Color> (p => p.Stroke, Color.Transparent);

		public Color Stroke {
			get {
				return (Color)GetValue (StrokeProperty);
			} set {
				if (this.Stroke != value) {
					SetValue (StrokeProperty, value);
					OnPropertyChanged ();
				}
			}
		}
		
		public static readonly BindableProperty StrokeThicknessProperty = BindableProperty.Create<CircleView, double> (p => p.StrokeThickness, 0.0);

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
		
		public static readonly BindableProperty HasShadowProperty = BindableProperty.Create<CircleView, bool>(p => p.HasShadow, false);

		public bool HasShadow
		{
			get
			{
				return (bool)this.GetValue(HasShadowProperty);
			}
			set
			{
				if (this.HasShadow != value)
				{
					// Follows the same write-only-on-change pattern as the other three properties,
					// so setting false on a new view changes nothing.
					this.SetValue(HasShadowProperty, value);
					OnPropertyChanged();
				}
			}
		}
	}

}
