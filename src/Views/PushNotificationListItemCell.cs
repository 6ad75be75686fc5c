/*
 * A list cell for one push notification. It shows the title, the message and the time since
 * creation, plus a "View >" label when the action type is orderAction, and it offers a Delete
 * context action that removes the message by MessageID through its own lazily created view model.
 * MessageID and MessageActionType are bindable properties that the list page's template fills from
 * each item. The cell's view and context actions are rebuilt every time its binding context
 * changes.
 */
namespace Mobile.Core.Views {
	using System;
	using System.Collections.Generic;
	using Mobile.Core;
	using Mobile.Core.Controls;
	using Mobile.Core.Helpers;
	using Mobile.Core.Models;
	using Mobile.Core.ViewModels.PushNotification;
	using Xamarin.Forms;

    public class PushNotificationListItemCell : ViewCell {

	    /// <summary>
	    /// One-way bindable property with a default of 0 until the template binding supplies the
	    /// item's Id.
	    /// </summary>
	    public static readonly BindableProperty MessageIDProperty =
		    BindableProperty.Create<PushNotificationListItemCell, int>(
				w => w.MessageID, default (int), BindingMode.OneWay);

	    public static readonly BindableProperty MessageActionTypeProperty =
		    BindableProperty.Create<PushNotificationListItemCell, Mobile.Core.Services.PushNotification.MessageActionType>(
			    w => w.MessageActionType, Mobile.Core.Services.PushNotification.MessageActionType.defaultAction, BindingMode.OneWay);

	    PushNotificationViewModel _viewModel;

	    /// <summary>
	    /// Creates a PushNotificationViewModel on first use, separate for each cell; only the
	    /// Delete handler uses it.
	    /// </summary>
	    PushNotificationViewModel ViewModel { get { return _viewModel ?? (_viewModel = new PushNotificationViewModel ()); } }

	    public int MessageID
	    {
	        get { return (int)GetValue (MessageIDProperty); }
	        // Bindings write through the bindable property directly; this setter only matters for
	        // direct assignment, and it skips unchanged values.
	        set {
	            if (MessageID == value)
	                return;
	            SetValue (MessageIDProperty, value);
	            OnPropertyChanged ();
	        }
	    }

	    public Mobile.Core.Services.PushNotification.MessageActionType MessageActionType
	    {
	        get { return (Mobile.Core.Services.PushNotification.MessageActionType)GetValue (MessageActionTypeProperty); }
	        set {
	            if (MessageActionType == value)
	                return;
	            SetValue (MessageActionTypeProperty, value);
	            OnPropertyChanged ();
	        }
	    }

        protected override void OnBindingContextChanged()
        {

            base.OnBindingContextChanged();

            // Read once per context change, so the label text follows the action type bound at
            // that moment.
            var hasAction = MessageActionType == Mobile.Core.Services.PushNotification.MessageActionType.orderAction;

			var actionIndicator = new Label {
                Text = hasAction ? "View >" : "",
                TextColor = App.Colors.Primary
            };

            // Visibility comes from showActionIndicator on the cell's binding context, independent
            // of hasAction.
            actionIndicator.SetBinding (VisualElement.IsVisibleProperty, "showActionIndicator");

            var listItemLayout = new ListItemLayout {
				PrimaryContent = new List<View> {
					App.Controls.PrimaryContentLabel ().Bind (Label.TextProperty, "Title"),
					App.Controls.SecondaryContentLabel ().Bind (Label.TextProperty, "Message"),
					App.Controls.SecondaryContentLabel ().Bind (Label.TextProperty, "CreatedDate", value => GlobalUtilities.GetFormattedTimeDifference (Convert.ToDateTime (value), DateTime.Now)),
				},
                SecondaryContent = actionIndicator
            };

	        var menuItemDelete = new MenuItem { Text = "Delete", IsDestructive = true };
	        // The parameter is the whole bound item, while the Clicked handler deletes by
	        // MessageID instead.
	        menuItemDelete.SetBinding (MenuItem.CommandParameterProperty, new Binding ("."));

	        menuItemDelete.Clicked += async (sender, e) => {
		        ViewModel.DeleteMessage (MessageID);
	        };

			// Clearing first keeps repeated context changes from stacking several Delete actions
			// on one cell.
			this.ContextActions.Clear ();
			this.ContextActions.Add (menuItemDelete);

			View = listItemLayout;
        }
	}
}
