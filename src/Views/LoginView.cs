/*
 * Builds the sign-in page and runs the login flow against a single, lazily created LoginViewModel
 * that also serves as the binding context. Entries and the button bind to the view model's
 * Username, Password and IsBusy, and a RelativeLayout places a background, a logo, the form and a
 * bottom image as fractions of the page size. OnAppearing fades and slides the logo and form into
 * view. A tap or the password entry's Completed event goes through EntryCompleted to
 * OnLoginClicked, which calls LoginAsync and shows an alert for each failure status. For the IBO
 * customer types it then replaces the app's main page with MasterView and routes any queued push
 * message.
 */
using System;
using System.Dynamic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;

using Mobile.Core.Controls;
using Mobile.Core.Converters;
using Mobile.Core.Models;
using Mobile.Core.ViewModels;
using Mobile.Core.Services.PushNotification;

namespace Mobile.Core.Views
{
	public class LoginView : ContentPage
	{
		private LoginViewModel _viewModel;
		private Button _loginButton;

		private Image _logo;
		private StackLayout _form;

		/// <summary>
		/// Created on first read, so the BindingContext set in the constructor and every later
		/// handler share one instance.
		/// </summary>
		private LoginViewModel ViewModel
		{
			get
			{
				if (_viewModel == null)
					_viewModel = new LoginViewModel();

				return _viewModel;
			}
		}

		public LoginView()
		{
			BindingContext = ViewModel;

			// Bind returns the entry, so the calls chain. The inverted converter sets IsEnabled to
			// the opposite of IsBusy, which locks the field while a login runs.
			var usernameEntry = new FloatLabelEntry
			{ 
				VerticalOptions = LayoutOptions.Start,
				Placeholder = Mobile.Core.Resources.Labels.Username,
				Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence | KeyboardFlags.Spellcheck)
			}.Bind(FloatLabelEntry.TextProperty, "Username")
			.Bind(IsEnabledProperty, "IsBusy", converter: new InvertedBooleanConverter());

			var passwordEntry = new FloatLabelEntry
			{
				VerticalOptions = LayoutOptions.Start,
				Placeholder = Mobile.Core.Resources.Labels.Password,
				IsPassword = true,
				Keyboard = Keyboard.Default
			}.Bind(FloatLabelEntry.TextProperty, "Password")
			.Bind(IsEnabledProperty, "IsBusy", converter: new InvertedBooleanConverter());

			// The button is hidden rather than disabled while IsBusy is true, and the activity
			// indicator bound to the same flag appears in its place.
			_loginButton = new Button
			{
				VerticalOptions = LayoutOptions.Start,
				Text = Mobile.Core.Resources.Labels.SignIn.ToUpper(),
				BackgroundColor = App.Colors.Secondary,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TextColor = Color.White,
				BorderRadius = 5
			}.Bind(IsVisibleProperty, "IsBusy", converter: new InvertedBooleanConverter());
			// Enabled only while the view model can log in. CanLogin is read again when the
			// credentials change.
			_loginButton.IsEnabled = false;
			// Only Username and Password changes re-evaluate CanLogin. Because the button starts
			// disabled, an untouched form can't be submitted by a tap, but the password entry's
			// Completed event still reaches OnLoginClicked, which checks CanLogin again.
			ViewModel.PropertyChanged += (sender, e) =>
			{
				if (e.PropertyName == "Username" || e.PropertyName == "Password")
					_loginButton.IsEnabled = ViewModel.CanLogin;
			};

			// A tap on the button, or the return key in the password entry, signs in.
			_loginButton.Clicked += async (sender, e) => await EntryCompleted();
			passwordEntry.Completed += async (sender, e) => await EntryCompleted();

			var loginActivity = new ActivityIndicator
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Center
			}
			.Bind(ActivityIndicator.IsRunningProperty, "IsBusy")
			.Bind(IsVisibleProperty, "IsBusy");

			// The logo and form start fully transparent, and OnAppearing reveals them.
			_logo = new Image()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Source = "logo_white.png",
				Opacity = 0,
				Aspect = Aspect.AspectFit
			};

			_form = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.White,
				Padding = App.Layouts.Margin,
				Spacing = App.Layouts.Margin / 2,
				Opacity = 0,
				Children =
				{
					usernameEntry, passwordEntry, _loginButton, loginActivity

				}
			};

			var backgroundImage = new Image{ Source = "login_background.png", Aspect = Aspect.AspectFill };

			var layout = new RelativeLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Transparent,
				Padding = App.Layouts.ModalPadding
			};

			var solneniaLogo = new Image();
			solneniaLogo.Source = "solnenia.png";
				
			solneniaLogo.Aspect = Aspect.AspectFit;

			// The background fills the whole parent: it sits at 0,0 and its width and height match
			// the parent's.
			layout.Children.Add(backgroundImage,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent(delegate(RelativeLayout parent) { return parent.Width; }),
				Constraint.RelativeToParent(delegate(RelativeLayout parent) { return parent.Height; })
			);
				
			// Starting at 20% of the width with 60% width centres the logo. On a 400-wide page
			// that gives x 80 and width 240, at y 20 with a fixed height of 70.
			layout.Children.Add(_logo,
				Constraint.RelativeToParent(delegate(RelativeLayout parent)
					{
						return parent.Width * 0.2;
					}),      
                Constraint.Constant(20),
                Constraint.RelativeToParent(delegate(RelativeLayout parent)
					{
						return parent.Width * 0.6;
					}), 
				Constraint.Constant(70)
			);

			// Spanning 10% to 90% of the width centres the form. Its y is height/2 - 70, so an
			// 800-high page gives 330. No height constraint is passed, so the form keeps its own
			// height.
			layout.Children.Add(_form,
				Constraint.RelativeToParent(delegate(RelativeLayout parent)
					{
						return parent.Width * 0.1;
					}),
				Constraint.RelativeToParent(delegate(RelativeLayout parent)
					{
						return ((parent.Height / 2) - 100) + 30;
					}),
				Constraint.RelativeToParent(delegate(RelativeLayout parent)
					{
					return parent.Width * 0.8;
					})
			);

			// A 16-high strip across the full width near the bottom. Its y is the height minus 36
			// on iOS or 16 elsewhere, minus App.Layouts.Margin; with a height of 800 and a margin
			// of 10 on Android it sits at 774.
			layout.Children.Add(solneniaLogo,
				Constraint.RelativeToParent(delegate(RelativeLayout parent)
					{
						return parent.X;
					}), 
				Constraint.RelativeToParent(delegate(RelativeLayout parent)
					{
						return parent.Height - (Device.OS == TargetPlatform.iOS ? 36 : 16) - App.Layouts.Margin;
					}), 
				Constraint.RelativeToParent(delegate(RelativeLayout parent)
					{
						return parent.Width;
					}), 
				Constraint.Constant(16)
			);

			// Wrapping the layout in a ScrollView lets it scroll when it doesn't fit the screen.
			var scrollView = new ScrollView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand, 
				VerticalOptions = LayoutOptions.FillAndExpand, 
				Content = layout
			};

			Content = scrollView;
		}

		/// <summary>
		/// The logo starts after 500 ms and the form after 750 ms. The fade and translate of each
		/// run together because only the form's translate is awaited, so the logo moves 30 down
		/// during 500 to 1000 ms and the form moves 30 up during 750 to 1250 ms.
		/// </summary>
		protected async override void OnAppearing()
		{
			base.OnAppearing();

			await Task.Delay(500);
			_logo.FadeTo(1, 500, Easing.SinOut);
			_logo.TranslateTo(0, 30, 500, Easing.SinOut);

			await Task.Delay(250);
			_form.FadeTo(1, 500, Easing.SinOut);
			await _form.TranslateTo(0, -30, 500, Easing.SinOut);
		}

		/// <summary>
		/// Any exception that escapes OnLoginClicked is logged and shown through LogWithAlert.
		/// </summary>
		protected async Task EntryCompleted()
		{
			try 
			{
				await OnLoginClicked();
			}
			catch (Exception ex) 
			{
				this.LogWithAlert(ex, "Unable to Authenticate");
			}
		}

		private async Task OnLoginClicked()
		{
			try
			{
				if (ViewModel.CanLogin)
				{
					var cancellationTokenSource = new CancellationTokenSource();
					var response = await ViewModel.LoginAsync(cancellationTokenSource.Token);

					// Any status not listed in the switch keeps the "Unknown error" text.
					// UnexpectedError shows the Error text carried in the response instead of a
					// resource label.
					if (response.Result.Status != AuthenticationStatus.Authorized)
					{
						var customMessage = "Unknown error";

						switch (response.Result.Status)
						{
							case AuthenticationStatus.UnexpectedError:
								customMessage = response.Result.Error;
								break;
							case AuthenticationStatus.InvalidCredentials:
								customMessage = Mobile.Core.Resources.Labels.Error_InvalidLoginCredentials;
								break;
							case AuthenticationStatus.Forbidden:
								customMessage = Mobile.Core.Resources.Labels.Error_ForbiddenLogin;
								break;
							case AuthenticationStatus.RequestTimeout:
								customMessage = Mobile.Core.Resources.Labels.Error_RequestTimeoutLogin;
								break;
						}
						await DisplayAlert(Mobile.Core.Resources.Labels.Error_GenericLoginFailure, customMessage, Mobile.Core.Resources.Labels.OK);
					}
					else 
					{
                        // Only the two IBO types enter the app. RetailCustomer and type 4 get an
                        // alert and stay on this page, and any other type gets no message at all.
                        if(App.Identity.CustomerTypeID == CustomerTypes.IBO || App.Identity.CustomerTypeID == CustomerTypes.PreferredIBO)
						{
							// Setting IsBusy hides the button, disables the entries and shows the
							// spinner while the prompts and navigation run.
							ViewModel.IsBusy = true;
							if (App.Identity.Configuration.IsFirstLaunch)
							{
								// The privacy prompt is asked only on first launch and only if
								// logging isn't already allowed. Accept returns true, and that
								// choice is passed to ToggleActivityLogging.
								if (!App.Identity.Configuration.AllowActivityLogging)
								{
									var loggingResult = await DisplayAlert(
		                                Mobile.Core.Resources.Labels.PrivacyMessageTitle,
		                                Mobile.Core.Resources.Labels.PrivacyMessage,
		                                Mobile.Core.Resources.Labels.PrivacyAccept,
		                                Mobile.Core.Resources.Labels.PrivacyReject
									);
									App.Sqlite.ToggleActivityLogging(loggingResult);
									if (!loggingResult)
									{
										await DisplayAlert(
			                                Mobile.Core.Resources.Labels.PrivacyMessageTitle,
			                                Mobile.Core.Resources.Labels.PrivacyDisableMessage,
			                                Mobile.Core.Resources.Labels.OK
										);
									}
								}
								// First launch is marked as done whether or not the prompt was
								// shown.
								App.Sqlite.ToggleFirstLaunch(false);
							}
                            // The queued push message is routed only after the main page has been
                            // replaced, and then cleared so it is routed once.
                            Application.Current.MainPage = new MasterView();
                            if (App.Identity != null && App.QueuedPushIntentMessage != null)
                            {
                                PushNotificationServiceBase.RouteNotification(App.QueuedPushIntentMessage);
                                App.QueuedPushIntentMessage = null;
                            }
							ViewModel.IsBusy = false;
						}
                        else if (App.Identity.CustomerTypeID == CustomerTypes.RetailCustomer)
                        {
                            // The customer's ID is inserted into the link shown in the alert.
                            await DisplayAlert("Customer Type-Retail Customer", String.Format("If you're a MELTANIA Retail Customer, please go to this website https://replicated.example/?repid={0}", App.Identity.CustomerID), Mobile.Core.Resources.Labels.OK);
                        }
                        else if (App.Identity.CustomerTypeID == 4)
                        {
                            await DisplayAlert("Customer Type-Terminated IBO", "Your account is currently Inactive. Please call MELTANIA Customer Service", Mobile.Core.Resources.Labels.OK);
                        }

					}
				}
				else 
				{
					// When CanLogin is false, no request is made and the view model's
					// ValidationErrors text is shown instead.
					await DisplayAlert(Mobile.Core.Resources.Labels.Alert_GenericErrorTitle, ViewModel.ValidationErrors, Mobile.Core.Resources.Labels.OK);
				}
			}
			catch (Exception ex)
			{
                // The innermost exception's message is shown, not the outer wrapper's.
                DisplayAlert(Mobile.Core.Resources.Labels.Alert_GenericErrorTitle, ex.GetBaseException().Message, Mobile.Core.Resources.Labels.OK);
			}
		}
	}
}
