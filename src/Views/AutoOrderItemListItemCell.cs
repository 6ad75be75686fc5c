/*
 * Builds the row for one auto-order item: a one-line label bound to ItemDescription beside an icon
 * bound to ImageUrl, both placed in a ListItemLayout.
 */
namespace Mobile.Core.Views
{
	using System;
	using System.Collections.Generic;
	using Xamarin.Forms;
	using Mobile.Core.Controls;
	using Mobile.Core.Converters;
	using Mobile.Core.Models;

	/// <summary>
	/// Auto order tem list item cell.
	/// </summary>
	public class AutoOrderItemListItemCell : ViewCell
	{
		/// <summary>
		/// The whole row view is rebuilt each time the binding context changes, and its bindings
		/// resolve against the new context.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged ();

			var primaryContent = App.Controls.MultilineLabel (lines: 1);
			primaryContent.SetBinding (Label.TextProperty, "ItemDescription");
			var primaryIcon = new Image {
				Aspect = Aspect.AspectFit
			};
			primaryIcon.SetBinding(Image.SourceProperty, new Binding {
                Path = "ImageUrl",
                Converter = new ValueConverter<ImageSource> (value => {
                    // A null, empty or non-string value falls back to the bundled missing-image
                    // icon; any other string is loaded as a URI.
                    var url = value as string;
                    return String.IsNullOrEmpty (url) ? ImageSource.FromFile ("icon_missingimage.png") : ImageSource.FromUri (new Uri (url));
                })
            });

			View = new Mobile.Core.Controls.ListItemLayout {
				PrimaryIcon = primaryIcon,
				PrimaryContent = new System.Collections.Generic.List<Xamarin.Forms.View> { primaryContent }
			};
		}
	}
}
