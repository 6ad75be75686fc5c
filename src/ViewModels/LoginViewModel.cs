/*
 * Backs the login screen: it holds the typed credentials, works out CanLogin and its message from
 * them, and sends the login request. Changing Username, Password or ValidationErrors raises
 * CanLogin, so the button and the message are checked again. Each change to AllowActivityLogging
 * passes the new choice to App.Sqlite at once.
 */
using System;
using System.Threading;
using Mobile.Core.Models;
using System.Threading.Tasks;
using Mobile.Core.Helpers;

namespace Mobile.Core.ViewModels
{
	public class LoginViewModel : ViewModel
	{
		private string _username;
		public string Username
		{
			get { return _username; }
			set
			{
				if (String.Equals(_username, value, StringComparison.Ordinal))
					return;

				_username = value;
				// CanLogin is raised before the Username notice; a binding that reads CanLogin
				// then updates ValidationErrors.
				OnPropertyChanged("CanLogin");
				OnPropertyChanged("Username");
			}
		}

		private string _password;
		public string Password
		{
			get { return _password; }
			set
			{
				if (String.Equals(_password, value, StringComparison.Ordinal))
					return;

				_password = value;
				OnPropertyChanged("CanLogin");
				OnPropertyChanged("Password");
			}
		}

		private string _validationErrors;
		public string ValidationErrors
		{
			get { return _validationErrors; }
			set
			{
				if (String.Equals(_validationErrors, value, StringComparison.Ordinal))
					return;

				_validationErrors = value;
				OnPropertyChanged("CanLogin");
				OnPropertyChanged("ValidationErrors");
			}
		}

		private bool _allowActivityLogging;
		public bool AllowActivityLogging
		{
			get { return _allowActivityLogging; }
			set
			{
				if (_allowActivityLogging == value)
					return;

				_allowActivityLogging = value;

				// This runs on every actual change, so the stored setting follows the toggle at
				// once rather than waiting for login.
				App.Sqlite.ToggleActivityLogging(_allowActivityLogging);

				OnPropertyChanged("AllowActivityLogging");
			}
		}
		
		#region Commands

		/// <summary>
		/// Reading this sets ValidationErrors once, to the first missing field's message or to
		/// empty. That setter raises CanLogin, and its equality check keeps a second read with the
		/// same credentials from raising it again, so a binding does not loop.
		/// </summary>
		public bool CanLogin
		{
			get
			{
				if (string.IsNullOrEmpty(Username))
				{
					ValidationErrors = "Please enter a username";
					return false;
				}

				if (string.IsNullOrEmpty(Password))
				{
					ValidationErrors = "Please enter a password";
					return false;
				}

				// Reset
				ValidationErrors = string.Empty;

				return true;
			}
		}

		/// <summary>
		/// The request is bounded by TimeoutAfter(20000). Any exception, whether a timeout, a
		/// cancellation through cancellationToken or another failure of the request, becomes a
		/// LoginResponse whose status is RequestTimeout, so callers receive a result instead of an
		/// exception.
		/// </summary>
		public async Task<LoginResponse> LoginAsync(CancellationToken cancellationToken)
		{
			IsBusy = true;
            try
            {
                return await App.DataService.LoginAsync(Username, Password, cancellationToken).TimeoutAfter(20000);
            }
            catch (Exception)
            {
                return new LoginResponse
                {
                    Result = new LoginResult
                    {
                        Status = AuthenticationStatus.RequestTimeout
                    }
                };
            }
            finally
            {
                IsBusy = false;
            }
        }
		#endregion
	}
}
