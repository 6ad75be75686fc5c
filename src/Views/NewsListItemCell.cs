/*
 * Rebuilds a news row each time the cell's binding context changes, with a title styled by read
 * state and a creation time shown relative to now.
 */
using System;
using System.Collections.Generic;
using Mobile.Core.Converters;
using Mobile.Core.Models;
using Xamarin.Forms;


namespace Mobile.Core.Views
{
	public class NewsListItemCell : ViewCell
	{

		protected override void OnBindingContextChanged ()
		{
			base.OnBindingContextChanged ();

			// Primary content container
			var primaryContent = new List<View> {
				App.Controls.SecondaryContentLabel (null, 1, false)
					.Bind (Label.TextProperty, "Title")
					.Bind (Label.TextColorProperty, "IsRead", isRead => (bool)isRead ? App.Colors.Muted : App.Colors.Text)
					.Bind (Label.FontAttributesProperty, "IsRead", isRead => (bool)isRead ? FontAttributes.None : FontAttributes.Bold),
				App.Controls.SecondaryContentLabel (null, 1, false)
					.Bind (Label.TextProperty, "CreatedDate", value => GlobalUtilities.GetFormattedTimeDifference (Convert.ToDateTime (value), DateTime.Now))
			};

			// Cell layout
			var cellLayout = new Controls.ListItemLayout {
				PrimaryContent = primaryContent,
			};

			View = cellLayout;
		}
	}
}
