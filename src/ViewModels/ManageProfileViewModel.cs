/*
 * Loads the member's profile fields from the customer record, lets the page edit them through
 * change-notifying properties, and on Done sends them to the back office and copies them into the
 * kept identity. GetProfile fills the fields. DoneCommand runs SaveAsync, then pops the page
 * without animation, logs and sends "IdentityUpdated". Loads and saves both set IsBusy, so a Done
 * tap while either runs does nothing. If saving fails, the pop and the message are skipped and the
 * error is shown on the page.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Mobile.Core.Resources;
using TeltaLor.WebService;
using Xamarin.Forms;

namespace Mobile.Core.ViewModels
{
    /// <summary>
    /// The member's own name, company, e-mail and phone. Done saves them to the back office,
    /// updates the kept identity and sends "IdentityUpdated" so the menu shows the new name.
    /// </summary>
    public class ManageProfileViewModel : ViewModel
    {
        /// <summary>
        /// The edited values live here until SaveAsync copies them into the request and into the
        /// identity.
        /// </summary>
        private string _firstName;
        private string _lastName;
        private string _company;
        private string _email;
        private string _phone;
        /// <summary>
        /// Built on the first read of DoneCommand and then reused, so the page always binds the
        /// same command.
        /// </summary>
        private ICommand _doneCommand;

        public string FirstName
        {
            get { return _firstName; }
            set
            {
                // Setting the same text again raises no PropertyChanged.
                if (_firstName == value) return;
                _firstName = value;
                OnPropertyChanged();
            }
        }

        public string LastName
        {
            get { return _lastName; }
            set
            {
                if (_lastName == value) return;
                _lastName = value;
                OnPropertyChanged();
            }
        }

        public string Company
        {
            get { return _company; }
            set
            {
                if (_company == value) return;
                _company = value;
                OnPropertyChanged();
            }
        }

        public string Email
        {
            get { return _email; }
            set
            {
                if (_email == value) return;
                _email = value;
                OnPropertyChanged();
            }
        }

        public string Phone
        {
            get { return _phone; }
            set
            {
                if (_phone == value) return;
                _phone = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The parameter is the profile page, which shows any error.
        /// </summary>
        public ICommand DoneCommand => _doneCommand ?? (_doneCommand =
            new Command<Page>(async page =>
            {
                // IsBusy is set by GetProfile and SaveAsync, so a second tap during either is
                // ignored and no second update is sent.
                if (IsBusy)
                    return;

                try
                {
                    // The save finishes before the page is popped, so a failure leaves the member
                    // on the page with the edits still in place.
                    await SaveAsync();
                    await App.Navigation.PopAsync(false);

                    App.Logger.Log("Customer profile updated");
                    // Sent only after the identity was saved locally, so anyone reading
                    // App.Identity on this message sees the new values.
                    MessagingCenter.Send(this, "IdentityUpdated");
                }
                catch (Exception ex)
                {
                    (page ?? Page).LogWithAlert(ex, string.Format(Labels.Alert_GenericErrorBodyWithExceptionFormat, ex.Message));
                }
            }));

        /// <summary>
        /// Loads the profile fields from the member's customer record.
        /// </summary>
        public async Task GetProfile()
        {
            // The finally block clears IsBusy even when the fetch throws, so the page does not
            // stay busy.
            IsBusy = true;
            try
            {
                var customer = await App.DataService.GetCustomerAsync(App.Identity.CustomerID);

                // The loaded values go through the setters, so each bound field raises a change
                // only when it differs.
                FirstName = customer.FirstName;
                LastName = customer.LastName;
                Company = customer.Company;
                Email = customer.Email;
                Phone = customer.Phone;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Sends the update, drops the cached customer, then changes and stores the identity. An
        /// exception from the update skips the rest, so the local identity changes only after the
        /// back office accepted the request.
        /// </summary>
        public async Task SaveAsync()
        {
            IsBusy = true;
            try
            {
                var identity = App.Identity;

                // Null fields go out as empty strings, so the request never carries null for them.
                await App.DataService.UpdateCustomerAsync(new UpdateCustomerRequest
                {
                    CustomerID = identity.CustomerID,
                    FirstName = FirstName ?? "",
                    LastName = LastName ?? "",
                    Company = Company ?? "",
                    Email = Email ?? "",
                    Phone = Phone ?? ""
                });

                // The next read of the customer fetches the saved record.
                await App.Cache.InvalidateAsync("Customer_{0}", identity.CustomerID);

                // The identity takes the fields as edited, nulls included, unlike the request.
                identity.FirstName = FirstName;
                identity.LastName = LastName;
                identity.Company = Company;
                identity.Email = Email;
                identity.Phone = Phone;
                // Writing the identity back keeps the new values on this device.
                App.Sqlite.SaveIdentity(identity);
            }
            finally
            {
                // Cleared whether or not the save succeeded, so Done works again after an error.
                IsBusy = false;
            }
        }
    }
}
