using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Mobile.Core.Controls;

namespace Mobile.Core.Views
{
	public class AlertsListItemCell : ViewCell
	{
		protected override void OnBindingContextChanged ()
		{
			base.OnBindingContextChanged ();

			// BindingContext must be a CustomerWallItem or this cast throws; a cell the list lets
			// go of (a new page replaces WallItems) gets null and is left as it is. The whole view
			// is rebuilt on every context change.
			var item = (Models.CustomerWallItem)BindingContext;
			if (item == null)
				return;

			// primary content cell
			var primaryContentLayout = App.Controls.PrimaryContentLabel (item.Text, lines: 1);
			primaryContentLayout.SetBinding (Label.TextProperty, "Text");

			// secondary content cell
			var entrydate = GlobalUtilities.GetFormattedTimeDifference(Convert.ToDateTime(item.EntryDate), DateTime.Now);

			var secondaryContentLayout = App.Controls.SecondaryContentLabel (entrydate, lines: 1);

			// create item layout
			var content = new ListItemLayout {

				ForcePrimaryIconSpacing = true,

				// show primary and secondary text
				PrimaryContent = new List<View>{
					primaryContentLayout,
					secondaryContentLayout
				}
			};

			// check to see if customer has a customerID (needs for avatar)
			// The avatar needs a customer ID, so it is added only when Field2 parses as an
			// integer.
			if(int.TryParse(item.Field2,out _))
			{
				// show avatar
				var avatar = new Avatar(cache: true);
				avatar.SetBinding (Avatar.CustomerIDProperty, "Field2");
				content.PrimaryIcon = avatar;
			}

			this.View = content;
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
            // Sends this item's ID to AlertsListView, which decides whether to load the next page.
            MessagingCenter.Send<AlertsListItemCell, int>(this, "CellAppearing", ((Mobile.Core.Models.CustomerWallItem)this.BindingContext).CustomerWallItemID);
		}
	}
}
