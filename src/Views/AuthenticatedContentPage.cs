using Mobile.Core.Resources;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Mobile.Core.Repositories;
using Mobile.Core.ViewModels;

namespace Mobile.Core.Views
{
	/// <summary>
	/// A universal authenticated content page.
	/// </summary>
    public class AuthenticatedContentPage<T> : AuthenticatedContentPage where T : IViewModel, new()
    {
        private T _viewModel;

        public T ViewModel
        {
            get
            {
                // if we don't have a view model, create one
                if (_viewModel == null)
                {
                    // Created on first access with Page set to this page. The constructor reads
                    // ViewModel for BindingContext, so in practice this runs during construction.
                    _viewModel = new T {Page = this};
                }

                return _viewModel;
            }
        }

        public event EventHandler<DisplayAlertArgs> OnDisplayAlert;

        public AuthenticatedContentPage()
        {
            BindingContext = ViewModel;
            // The page keeps this one handler so that it can be removed by reference. Adding a
            // different lambda each time would leave handlers on the view model that could never
            // be removed.
            OnDisplayAlert = async (sender, args) =>
            {
                await DisplayAlert(args.Title, args.Message, args.Cancel);
            };
        }

        protected override void OnAuthenticatedAppearing()
        {
            // The base method runs Initialize, raises AuthenticatedAppearing and then calls
            // ContentPage.OnAppearing. All of that happens before the alert handler is attached.
            base.OnAuthenticatedAppearing();

            ViewModel.OnDisplayAlert += OnDisplayAlert;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // This also runs when the page was never authenticated. Removing a handler that was
            // never added leaves the event unchanged.
            ViewModel.OnDisplayAlert -= OnDisplayAlert;
        }
    }

	/// <summary>
	/// A universal authenticated content page.
	/// </summary>
	public class AuthenticatedContentPage : ContentPage
	{
		private bool _initialized;

		public AuthenticatedContentPage()
		{
            BackgroundColor = Color.White;

            SetPageStyles();
        }

		/// <summary>
		/// Overriding OnAppearing checks the authentication state, and acts accordingly.
		/// </summary>
		protected override async void OnAppearing()
		{
            // Repeated here because the constructor call has no effect when Parent is not yet a
            // NavigationPage.
            SetPageStyles();
            App.Logger.LogPageRequest(this);

			// get our authentication state
            var authenticated = await App.DataService.IsAuthenticatedAsync();

            // if we are authenticated, trigger the callback
            if (authenticated)
            {
                // ContentPage.OnAppearing is deferred into this call, so it runs only for
                // authenticated users.
                OnAuthenticatedAppearing();
            }
            // otherwise, set the form as our login form
            else
            {
                // Replacing MainPage drops the current page and its whole navigation stack.
                Application.Current.MainPage = new LoginView();
            }
		}

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // update metrics
            Metrics.Current.Width = width;
            Metrics.Current.Height = height;
        }

		/// <summary>
		/// Occurs when appearing on the authenticated page.
		/// </summary>
        public event EventHandler AuthenticatedAppearing;
		/// <summary>
		/// Order matters here: one-time initialization, then the AuthenticatedAppearing event, then
		/// the base appearing logic.
		/// </summary>
		protected virtual void OnAuthenticatedAppearing()
		{
		    // trigger initializing
            Initialize();

            // trigger the callback
		    AuthenticatedAppearing?.Invoke(this, EventArgs.Empty);

			// call the base method
			base.OnAppearing();
		}

		/// <summary>
		/// Occurs after authentication check when the page is loaded
		/// </summary>
		public event EventHandler Initializing;
		private void Initialize()
		{
            // if we have initialized, bail out right here
            if (_initialized)
            {
                return;
            }

            // The flag is set only after the handlers return. If a handler throws, the next
            // authenticated appearance runs initialization again.
            OnInitializing();

			_initialized = true;
		}
		protected virtual void OnInitializing()
		{
			// get our event
			var initializing = Initializing;

			// if we have no callbacks, bail out right here
			if (initializing == null)
			{
				return;
			}

			// otherwise, fire the event
			initializing(this, EventArgs.Empty);
		}

        /// <summary>
        /// Handler is executed when initializing has successfully completed.
        /// </summary>
        protected virtual async Task OnInitializingSuccessAsync()
        {
        }

        /// <summary>
        /// Handler to occur when a initializing error has occurred.
        /// </summary>
        /// <param name="exception">Exception.</param>
        protected virtual void OnInitializingError<T>(T exception) where T : Exception
        {
            // Marshalled to the main thread so this can be called from background continuations.
            // GetBaseException shows the innermost message, for example the inner exception of an
            // AggregateException.
            Device.BeginInvokeOnMainThread(() =>
                DisplayAlert(
                    Labels.Alert_GenericErrorTitle,
                    string.Format(Labels.Alert_GenericErrorBodyWithExceptionFormat, exception.GetBaseException().Message),
                    Labels.OK));
        }

        protected void SetPageStyles()
        {
            // Only affects a page whose direct parent is a NavigationPage. Otherwise nothing is
            // changed.
            if ((Parent is NavigationPage navigationPage))
            {
                navigationPage.BarBackgroundColor = App.Colors.Primary;
                navigationPage.BarTextColor = Color.White;
            }
        }
	}

    /// <summary>
    /// Authenticated master detail page.
    /// </summary>
    public class AuthenticatedMasterDetailPage : MasterDetailPage
    {
        private bool _initialized;

        /// <summary>
        /// Overriding OnAppearing checks the authentication state, and acts accordingly.
        /// </summary>
        protected override async void OnAppearing()
        {
            // get our authentication state
            var authenticated = await App.DataService.IsAuthenticatedAsync();

            // if we are not authenticated, set the form as our login form
            if (authenticated == false)
            {
                Application.Current.MainPage = new LoginView();
                return;
            }

            // Unlike the content page, there is no AuthenticatedAppearing event here. Base
            // OnAppearing runs on every authenticated appearance, before the once-only check.
            OnAuthenticatedAppearing();
        }

        /// <summary>
        /// Occurs when appearing on the authenticated page.
        /// </summary>
        protected virtual void OnAuthenticatedAppearing()
        {
            // call the base method
            base.OnAppearing();

            // if we have initialized, bail out right here
            if (_initialized)
            {
                return;
            }

            OnInitializing();

            _initialized = true;
        }


        /// <summary>
        /// Occurs after authentication check when the page is loaded
        /// </summary>
        public event EventHandler Initializing;
        protected virtual void OnInitializing()
        {
            // get our event
            var initializing = Initializing;

            // if we have no callbacks, bail out right here
            if (initializing == null)
            {
                return;
            }

            // otherwise, fire the event
            initializing(this, EventArgs.Empty);
        }
    }
}
