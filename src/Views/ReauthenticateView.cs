/*
 * Shows a spinner and an authenticating message while it checks the signed-in customer's
 * StarRating subscription. If that check returns false, the app root becomes LoginView. Otherwise
 * SubscriptionID is reset to None and checked again. It is raised to StarRating if the check
 * passes, or set to UnableToConnect if the check throws. After that the app root becomes
 * MasterView.
 */
using System;
using Xamarin.Forms;

using Mobile.Core.ViewModels;

namespace Mobile.Core.Views
{
	public class ReauthenticateView:ContentPage
	{
		public ReauthenticateView():base()
		{
			// The page exists only to show progress, so it is marked busy from the start.
			this.IsBusy = true;

			this.BackgroundColor = Color.FromHex("#eee");

			// header
			var spinner = new ActivityIndicator{ 
				IsVisible=true, 
				IsRunning=true, 
				IsEnabled=true,
				WidthRequest = 50,
				HeightRequest = 50,
				Color = App.Colors.Muted
			};

			var lblAttemptingAuth = new Label {
				Text = Mobile.Core.Resources.Labels.AuthenticatingMessage,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				TextColor = App.Colors.Muted
			};

			var spinnerLayout = new StackLayout {
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.Fill,
				Padding = App.Layouts.Margin,
				Orientation = StackOrientation.Vertical,
				Spacing = 0
			};

			spinnerLayout.Children.Add (spinner);
			spinnerLayout.Children.Add (lblAttemptingAuth);

			Content = spinnerLayout;
		}

		protected override async void OnAppearing ()
		{
			base.OnAppearing ();

            bool ret = await App.DataService.CheckSubscriptionStatus(App.Identity.CustomerID, (int)Constants.Constants.SubscriptionType.StarRating);

            if (!ret) {
                Xamarin.Forms.Application.Current.MainPage = new LoginView();
                return;
            }

            // The reset to None comes first, so a false second check leaves None rather than an
            // earlier value.
            App.Identity.SubscriptionID = (int)Constants.Constants.SubscriptionType.None;

            try {
                // determine which subscription levels the store has (allows for notification features)
                if( await App.DataService.CheckSubscriptionStatus(App.Identity.CustomerID, (int)Constants.Constants.SubscriptionType.StarRating))
                {
                    App.Identity.SubscriptionID = (int)Constants.Constants.SubscriptionType.StarRating;
                }
            } catch (Exception ex) {
                App.Logger.Error (ex);
                // A connection failure is recorded as its own level, and navigation to MasterView
                // still goes ahead.
                App.Identity.SubscriptionID = (int)Constants.Constants.SubscriptionType.UnableToConnect;
            }

            Application.Current.MainPage = new MasterView ();
		}
	}
}
