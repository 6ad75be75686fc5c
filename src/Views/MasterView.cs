using Mobile.Core.Models;
using Mobile.Core.Resources;
using Xamarin.Forms;

namespace Mobile.Core.Views
{
    /// <summary>
    /// Menu goes in Master. Detail is the login page when App.Identity is null, otherwise the
    /// dashboard inside a NavigationPage.
    /// </summary>
    public class MasterView : MasterDetailPage
    {
        public MasterView()
        {
            MasterBehavior = MasterBehavior.Default;

            // The login page is not wrapped in a NavigationPage, so OnAppearing applies no bar
            // theme and leaves App.Navigation unchanged. The menu reads the identity as it is
            // built, so without one the master is a plain, empty page.
            if (App.Identity == null)
            {
                Master = new ContentPage { Title = Labels.Menu };
                Detail = new LoginView();
            }
            else
            {
                Master = new MainNavigationView();
                Detail = new NavigationPage(new DashboardView());
                // This fires only when an identity already exists while the shell is built.
                MessagingCenter.Send(App.Identity, "Authenticated");
            }

            // An existing App.Navigation is kept here. OnAppearing replaces it whenever Detail is
            // a NavigationPage.
            if (App.Navigation == null)
            {
                App.Navigation = Detail.Navigation;
            }
        }

        /// <summary>
        /// Applies the global theme
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            var navigationPage = Detail as NavigationPage;
            if (navigationPage != null)
            {
                App.Navigation = navigationPage.Navigation;

                // Nav bar styles
                navigationPage.BarBackgroundColor = App.Colors.Primary;
                navigationPage.BarTextColor = Color.White;
            }

            App.MasterPage = this;
        }

        /// <summary>
        /// Handles the "hardware" back button behavior
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            // Ignore on iOS
            if (Device.OS == TargetPlatform.iOS)
            {
                // Returning false leaves the platform default in place.
                return false;
            }

            // When unauthenticated, back button always closes app
            if (App.Identity == null)
            {
                App.Device.CloseApplication();
                return false;
            }

            // From the authenticated navigation stack, simple go back if possible
            if (App.Navigation.NavigationStack.Count > 1)
            {
                return base.OnBackButtonPressed();
            }

            // No where left to navigate, open menu if already there
            if (!IsPresented)
            {
                // At the root, the first back press opens the menu and a second press closes the
                // app.
                IsPresented = true;
                return true;
            }

            // Fail safe; close app
            App.Device.CloseApplication();
            return false;
        }
    }
}
