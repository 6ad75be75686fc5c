/*
 * Builds the account settings page as a scrolling list of tappable rows, each of which opens
 * another page or, for the avatar row, an action sheet. OnInitializing wraps the layout building
 * in OnInitializingSuccessAsync so that any exception becomes an error alert. The avatar sheet
 * either resets the avatar through the service, or captures, crops and uploads a new image. On
 * success, both paths broadcast an "AvatarUpdated" message for other listeners.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Mobile.Core.Controls;
using Mobile.Core.Gestures;
using Mobile.Core.Helpers;
using Mobile.Core.Services;
using Mobile.Core.Models.Images;

namespace Mobile.Core.Views
{
	public class AccountPortalView : AuthenticatedContentPage
	{
		public AccountPortalView ()
		{
			Title = Mobile.Core.Resources.Labels.Settings;
		}
		/// <summary>
		/// A failure is caught here, and its message is put into the generic error alert.
		/// </summary>
		protected override async void OnInitializing()
		{
			// Base initialization runs before the page content is built.
			base.OnInitializing ();

			try
			{
				await OnInitializingSuccessAsync();
			}
			catch (Exception ex)
			{
				//If something goes wrong here, its probably a connection issue.
				this.LogWithAlert(ex, string.Format(Mobile.Core.Resources.Labels.Alert_GenericErrorBodyWithExceptionFormat, ex.Message));
			}
		}

		protected override async Task OnInitializingSuccessAsync()
		{
			var scrollView = new ScrollView
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand
			};

			var content = new StackLayout
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand,
				Spacing = 0
			};

			// Builds one row with the title label first and a tap gesture that invokes the given
			// action, so each row's behaviour is set entirely by the delegate passed in below.
			Func<string, string, Action, ListItemLayout> newItemLayout = (title, description, clicked) => {
				var view = new ListItemLayout
				{
					PrimaryContent = new List<View> { App.Controls.PrimaryContentLabel(title) },
					PrimaryGestures = new List<IGestureRecognizer> { GestureRecognizerFactory.AnimatedTap (sender => clicked()) }
				};

				// A null or empty description leaves the row with only its title; of the rows
				// below, only About passes null.
				if (!string.IsNullOrEmpty(description))
				{
					view.PrimaryContent.Add(App.Controls.SecondaryContentLabel(description));
				}

				return view;
			};

			// List order is the on-screen order, and each navigation row pushes a new page
			// instance on every tap.
			var layouts = new List<View> {
				newItemLayout(Mobile.Core.Resources.Labels.General, Mobile.Core.Resources.Labels.NamePhoneEmail, () => App.Navigation.PushAsync(new ManageProfileView())),
				newItemLayout(Mobile.Core.Resources.Labels.Avatar, Mobile.Core.Resources.Labels.ManageProfilePicture, PresentAvatarOptions),
				newItemLayout(Mobile.Core.Resources.Labels.Addresses, Mobile.Core.Resources.Labels.AddOrEditSavedAddress, () => App.Navigation.PushAsync(new ManageAddressesView())),
				newItemLayout(Mobile.Core.Resources.Labels.Payments, Mobile.Core.Resources.Labels.ManageSavedPayementMethods, () => App.Navigation.PushAsync(new Account.ManagePaymentMethodsView())),
				newItemLayout(Mobile.Core.Resources.Labels.Commissions, Mobile.Core.Resources.Labels.ManageCommissions, () => App.Navigation.PushAsync(new ManageCommissionsView())),
				newItemLayout(Mobile.Core.Resources.Labels.PushNotifications, Mobile.Core.Resources.Labels.ViewPushNotifications, () => App.Navigation.PushAsync(new PushNotificationListView())),
				newItemLayout(Mobile.Core.Resources.Labels.Privacy, Mobile.Core.Resources.Labels.ManagePrivacyPreference, () => App.Navigation.PushAsync(new ManagePrivacyView())),
				newItemLayout(Mobile.Core.Resources.Labels.About, null, () => App.Navigation.PushAsync(new AboutView()))
			};

			foreach(var layout in layouts)
			{
				// A separator goes before every row except the first, so eight rows give seven
				// separators and fifteen children in total.
				if (content.Children.Count > 0)
				{
					content.Children.Add(App.Controls.Separator());
				}

				content.Children.Add(layout);
			}

			scrollView.Content = content;
			Content = scrollView;
		}

		private async void PresentAvatarOptions()
		{
			// The result is compared with the same label strings below, so any other result, such
			// as Cancel, matches no branch and does nothing.
			string action = await DisplayActionSheet (
				Mobile.Core.Resources.Labels.SetProfilePicture,
				Mobile.Core.Resources.Labels.Cancel,
				Mobile.Core.Resources.Labels.RemoveCurrentPhoto,
				Mobile.Core.Resources.Labels.TakePhoto,
				Mobile.Core.Resources.Labels.ChooseFromLibrary
			);

			if (action == Mobile.Core.Resources.Labels.RemoveCurrentPhoto)
			{
				try
				{
					// Resets the avatar for the signed-in customer; the message is sent only if
					// this call completes without throwing.
					await TeltaLorService.SetDefaultCustomerAvatar(App.Identity.CustomerID);
					MessagingCenter.Send(this, "AvatarUpdated");
				}
				catch (Exception ex)
				{
					this.LogWithAlert(ex, "Unable to remove avatar photo, please try again.");
				}
			}
			else if (action == Mobile.Core.Resources.Labels.TakePhoto || action == Mobile.Core.Resources.Labels.ChooseFromLibrary)
			{
				try
				{
					// The chosen label is passed through so the helper receives which of the two
					// options was picked.
					var image = await AvatarHelper.TakePhoto(action);

					// A zero-length image uploads nothing and sends no update message.
					if (image.Bytes.Length > 0)
					{
						// IsBusy covers the crop and upload, and the catch also resets it so a
						// failure does not leave the page marked busy.
						IsBusy = true;

						// The image is cropped to 500 by 500 before it is set as the new avatar.
						await AvatarHelper.SetNewAvatar(AvatarHelper.CropImage(image, 500, 500));

						App.Logger.Log("Customer avatar updated");
						MessagingCenter.Send(this, "AvatarUpdated");
						IsBusy = false;
					}

					image = null;
				}
				catch (Exception ex)
				{
					IsBusy = false;
					this.LogWithAlert(ex, "Unable to upload new avatar photo, please try again.");
				}
			}
		}
	}
}
