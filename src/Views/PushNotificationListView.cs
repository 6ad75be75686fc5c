/*
 * Lists stored push-notification messages, routes a tapped message when it carries an action, and
 * offers a Clear toolbar action while messages exist. OnInitializing loads the messages, builds a
 * relative layout that stacks the list, an empty-list message and a busy overlay, and subscribes
 * to the view model's "Refresh" message. That message reloads the list and drops the toolbar item
 * once no messages remain. OnAuthenticatedAppearing adds the Clear item only when messages exist,
 * and OnDisappearing removes it, so each appearance adds at most one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Mobile.Core;
using Mobile.Core.Converters;
using Mobile.Core.Helpers;
using Mobile.Core.Models;
using Mobile.Core.Resources;
using Mobile.Core.Services;
using Xamarin.Forms;
using Mobile.Core.ViewModels.PushNotification;

namespace Mobile.Core.Views
{
	public class PushNotificationListView : AuthenticatedContentPage<PushNotificationViewModel>
	{
		public PushNotificationListView ()
		{

			Title = Labels.PushNotifications;
			Content = new LoadingLayout ();
		}

        protected override async void OnAuthenticatedAppearing()
        {

            base.OnAuthenticatedAppearing();

            // A null or empty Messages list leaves the toolbar without a Clear item.
            if (ViewModel.Messages != null && ViewModel.Messages.Count > 0)
            {
                RegisterToolbar();
            }
        }

        /// <summary>
        /// On iOS the Clear item is primary and runs ClearCommand from a Clicked handler. On other
        /// platforms it is a destructive secondary item, usually shown in the overflow menu, with
        /// the command assigned directly.
        /// </summary>
        protected void RegisterToolbar()
        {
            // Build toolbar actions
			if (Device.OS == TargetPlatform.iOS) {

			    var toolbarActionClear = new ToolbarItem
	            {
			        Text = Labels.Clear
	            };

				toolbarActionClear.Clicked += async (object sender, EventArgs e) => {
					ViewModel.ClearCommand.Execute (null);
				};

				ToolbarItems.Add (toolbarActionClear);

	        } else {

				var toolbarActionClear = new ToolbarItem
				{
					Text = Labels.Clear,
					IsDestructive = true,
					Order = ToolbarItemOrder.Secondary,
					Command = ViewModel.ClearCommand
				};

				ToolbarItems.Add (toolbarActionClear);
	        }
        }

        protected void UnregisterToolbar()
        {
            ToolbarItems.Clear();
        }

		protected override void OnDisappearing () {
			base.OnDisappearing ();
			UnregisterToolbar ();
		}

        /// <summary>
        /// Load errors become an alert rather than going to OnInitializingError. The Refresh
        /// subscription follows the try/catch, so it is registered even when the first load fails.
        /// </summary>
        protected override async void OnInitializing()
        {

            // Additional setup required during OnInitializing
			base.OnInitializing();

            try
            {
                ViewModel.LoadMessages();
                await OnInitializingSuccessAsync();
            }
            catch (Exception exception)
            {
				ExceptionExtensions.LogWithAlert (this, exception, Labels.Error_LoadingListFailed);
            }

			// Reloads synchronously on each Refresh message and removes the Clear item once the
			// reloaded list is empty; a null list leaves the toolbar unchanged.
			MessagingCenter.Subscribe<PushNotificationViewModel> (this, "Refresh", (sender) => {
                try
				{
	                // Refresh message list
	                ViewModel.LoadMessages();

	                // Remove the action after all messages have been removed
	                if (ViewModel.Messages != null && ViewModel.Messages.Count == 0)
	                {
                        UnregisterToolbar();
	                }
				}
				catch (Exception exception)
				{
					ExceptionExtensions.LogWithAlert (this, exception, Labels.Error_LoadingListFailed);
				}
			});
        }

	    protected override async Task OnInitializingSuccessAsync () {

		    var layout = new RelativeLayout {
			    HorizontalOptions = LayoutOptions.StartAndExpand,
			    VerticalOptions = LayoutOptions.StartAndExpand
		    };

	        // Each cell's MessageID and MessageActionType come from the item's Id and
	        // MessageActionType.
	        var template = new DataTemplate (typeof(PushNotificationListItemCell));
	        template.SetBinding (PushNotificationListItemCell.MessageIDProperty, "Id");
	        template.SetBinding (PushNotificationListItemCell.MessageActionTypeProperty, "MessageActionType");

		    // Primary content view
		    var list = new ListView {
		    	HasUnevenRows = true,
				ItemsSource = ViewModel.Messages,
		    	ItemTemplate = template
			};

			// The binding replaces the items whenever the view model signals a change to Messages;
			// the direct assignment above fills the list before the binding resolves.
			list.SetBinding (ListView.ItemsSourceProperty, nameof (ViewModel.Messages));
			list.ItemTapped += async (object sender, ItemTappedEventArgs e) => {

		        var message = e.Item as Mobile.Core.Services.PushNotification.PushNotificationMessage;

		        // Only messages whose action type is not defaultAction are routed; the selection
		        // is cleared either way.
		        if (message != null &&
		            message.MessageActionType != Mobile.Core.Services.PushNotification.MessageActionType.defaultAction) {

			        Mobile.Core.Services.PushNotification.PushNotificationServiceBase
				        .RouteNotification (message);
		        }

				(sender as ListView).SelectedItem = null;
			};

			// Display only when the alert Notification list is not empty.
			list.SetBinding (IsVisibleProperty,
				new Binding {
					Path = "Messages",
					Converter = new ValueConverter<bool> (
						(value) => value is List<Mobile.Core.Services.PushNotification.PushNotificationMessage>
							&& (value as List<Mobile.Core.Services.PushNotification.PushNotificationMessage>).Count > 0
					) // ValueConverter
				} // Binding
			);

		    layout.Children.Add (list,
				Constraint.Constant (0),
				Constraint.Constant (0),
				Constraint.RelativeToParent (parent => parent.Width),
				Constraint.RelativeToParent (parent => parent.Height)
			);

		    // Secondary, hidden layout for empty messages
		    var emptyListLayout = new EmptyListLayout (
				Labels.NoNotificationsFound,
				imageSource: "emptylist_alerts.png"
		    );

		    // This is the complement of the list's visibility: a list with zero messages shows it.
		    // A null Messages value hides both.
		    emptyListLayout.SetBinding (IsVisibleProperty,
			    new Binding {
				    Path = "Messages",
				    Converter = new ValueConverter<bool> (
					    (value) => value is List<Mobile.Core.Services.PushNotification.PushNotificationMessage>
						    && (value as List<Mobile.Core.Services.PushNotification.PushNotificationMessage>).Count == 0
				    ) // ValueConverter
			    } // Binding
		    );

		    // The empty message copies the list's frame so it occupies the same area.
		    layout.Children.Add (emptyListLayout,
			    Constraint.RelativeToView (list, (parent, sibling) => { return sibling.X; }),
			    Constraint.RelativeToView (list, (parent, sibling) => { return sibling.Y; }),
			    Constraint.RelativeToView (list, (parent, sibling) => { return sibling.Width; }),
			    Constraint.RelativeToView (list, (parent, sibling) => { return sibling.Height; })
		    );

			// Secondary, hidden layout for active request (if exists)
			var loadingLayout = new LoadingLayout ();
			// Added last, so the busy overlay draws above the other layers while IsBusy is true.
			loadingLayout.SetBinding (IsVisibleProperty, nameof (ViewModel.IsBusy));

			layout.Children.Add (loadingLayout,
				Constraint.RelativeToView (list, (parent, sibling) => { return sibling.X; }),
				Constraint.RelativeToView (list, (parent, sibling) => { return sibling.Y; }),
				Constraint.RelativeToView (list, (parent, sibling) => { return sibling.Width; }),
				Constraint.RelativeToView (list, (parent, sibling) => { return sibling.Height; })
			);

		    Content = layout;
	    }
	}
}
