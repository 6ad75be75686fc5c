using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Mobile.Core.Models;
using Mobile.Core.Repositories;
using Mobile.Core.Resources;
using Mobile.Core.Views;
using Xamarin.Forms;

namespace Mobile.Core.ViewModels
{
    /// <summary>
    /// One lead, for the list row, the detail page and the edit page. A lead with an empty LeadID
    /// has not been saved yet: Done inserts it, otherwise Done updates it. Saves and deletes are
    /// announced with "LeadAdded", "LeadUpdated" and "LeadDeleted", sent by this view model.
    /// </summary>
    public class LeadViewModel : ViewModel
    {
        /// <summary>
        /// The member's replicated site; {0} is the member's web alias.
        /// </summary>
        private const string ReplicatedSiteUrlFormat = "https://shop.example/{0}";

        private Guid _leadID;
        private int _customerID;
        private string _firstName;
        private string _lastName;
        private string _phone;
        private string _phone2;
        private string _mobilePhone;
        private string _email;
        private string _company;
        private string _notes;
        private string _source;
        private DateTime _createdDate;
        private Address _address = new Address();
        private AddressViewModel _mainAddress;
        private List<LeadMessagingAction> _messagingActions;
        private ICommand _sendLinkCommand;
        private ICommand _editCommand;
        private ICommand _deleteCommand;
        private ICommand _doneCommand;

        public LeadViewModel()
        {
            MessagingActions = CreateMessagingActions();
        }

        #region Properties

        public Guid LeadID
        {
            get { return _leadID; }
            set
            {
                if (_leadID == value) return;
                _leadID = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Always "First Last" with one space, as ContactViewModel.FullName, so imported contacts
        /// can be matched against existing leads.
        /// </summary>
        public string FullName
        {
            get { return _firstName + " " + _lastName; }
        }

        public string FirstName
        {
            get { return _firstName; }
            set
            {
                if (_firstName == value) return;
                _firstName = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(FullName));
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
                OnPropertyChanged(nameof(FullName));
            }
        }

        /// <summary>
        /// The primary (home) phone.
        /// </summary>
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
        /// The work phone.
        /// </summary>
        public string Phone2
        {
            get { return _phone2; }
            set
            {
                if (_phone2 == value) return;
                _phone2 = value;
                OnPropertyChanged();
            }
        }

        public string MobilePhone
        {
            get { return _mobilePhone; }
            set
            {
                if (_mobilePhone == value) return;
                _mobilePhone = value;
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

        /// <summary>
        /// Made on first use from the lead's address, so a list of leads does not load country
        /// regions for every row.
        /// </summary>
        public AddressViewModel MainAddress
        {
            get { return _mainAddress ?? (_mainAddress = _address.ToViewModel()); }
            set
            {
                if (_mainAddress == value) return;
                _mainAddress = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The links the member can text to this lead. Empty when the member has no web alias.
        /// </summary>
        public List<LeadMessagingAction> MessagingActions
        {
            get { return _messagingActions; }
            set
            {
                if (_messagingActions == value) return;
                _messagingActions = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Texts the action's address to the lead's mobile phone, marks it sent and records the
        /// sending as a lead activity on this device. Runs synchronously, so the caller sees a
        /// failure of the phone service.
        /// </summary>
        public ICommand SendLinkCommand => _sendLinkCommand ?? (_sendLinkCommand =
            new Command<LeadMessagingAction>(action =>
            {
                if (action == null || string.IsNullOrEmpty(MobilePhone) || App.Device?.PhoneService == null)
                    return;

                App.Device.PhoneService.SendSMS(MobilePhone, action.Address);
                action.Sent = true;

                try
                {
                    using (var repository = new LeadActivityRepository())
                    {
                        repository.Put(LeadID, new LeadActivity { ID = Guid.NewGuid(), LeadID = LeadID, Description = action.Address });
                    }
                }
                catch (Exception ex)
                {
                    // The text has gone; only the record of it is lost.
                    App.Logger.Error(ex);
                }
            }));

        public ICommand EditCommand => _editCommand ?? (_editCommand =
            new Command(async () =>
            {
                await App.Navigation.PushAsync(new LeadEditView(this));
            }));

        /// <summary>
        /// Asks first, deletes, tells the list, then closes this lead's edit and detail pages.
        /// </summary>
        public ICommand DeleteCommand => _deleteCommand ?? (_deleteCommand =
            new Command(async () =>
            {
                var name = string.IsNullOrWhiteSpace(FullName) ? Labels.UnnamedLead : FullName.Trim();
                if (!await Page.DisplayAlert(Labels.DeleteLead, name, Labels.Delete, Labels.Cancel))
                    return;

                try
                {
                    IsBusy = true;
                    await App.DataService.DeleteLeadAsync(ToLead());
                    App.Logger.Log("Lead deleted");

                    MessagingCenter.Send(this, "LeadDeleted");

                    while (App.Navigation.NavigationStack.LastOrDefault() is LeadEditView || App.Navigation.NavigationStack.LastOrDefault() is LeadDetailView)
                        await App.Navigation.PopAsync(false);
                }
                catch (Exception ex)
                {
                    Page.LogWithAlert(ex, string.Format(Labels.Alert_GenericErrorBodyWithExceptionFormat, ex.Message));
                }
                finally
                {
                    IsBusy = false;
                }
            }));

        /// <summary>
        /// Saves the lead (insert when new, update otherwise), announces it and closes the edit
        /// page.
        /// </summary>
        public ICommand DoneCommand => _doneCommand ?? (_doneCommand =
            new Command(async () =>
            {
                if (IsBusy)
                    return;

                try
                {
                    IsBusy = true;
                    var isNew = LeadID == Guid.Empty;

                    await SaveAsync();
                    await App.Navigation.PopAsync(false);

                    App.Logger.Log(isNew ? "Lead added" : "Lead updated");
                    MessagingCenter.Send(this, isNew ? "LeadAdded" : "LeadUpdated");
                }
                catch (Exception ex)
                {
                    Page.LogWithAlert(ex, string.Format(Labels.Alert_GenericErrorBodyWithExceptionFormat, ex.Message));
                }
                finally
                {
                    IsBusy = false;
                }
            }));

        #endregion

        #region Methods

        /// <summary>
        /// Loads the lead from the service. An empty ID (a page opened without a lead) loads
        /// nothing.
        /// </summary>
        public async Task GetLead(Guid leadID)
        {
            IsBusy = true;
            try
            {
                if (leadID == Guid.Empty)
                    return;

                var lead = await App.DataService.GetLeadAsync(leadID);
                if (lead != null)
                {
                    Populate(lead);
                    await MarkSentLinksAsync();
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Inserts a new lead under the signed-in member, or updates an existing one, and takes
        /// back what the service saved.
        /// </summary>
        public async Task SaveAsync()
        {
            var lead = ToLead();
            Lead saved;

            if (lead.LeadID == Guid.Empty)
            {
                lead.LeadID = Guid.NewGuid();
                lead.CustomerID = App.Identity.CustomerID;
                lead.Source = Device.OS.ToString();
                lead.CreatedDate = DateTime.Now;
                lead.LastModifiedDate = lead.CreatedDate;
                saved = await App.DataService.InsertLeadAsync(lead);
            }
            else
            {
                lead.LastModifiedDate = DateTime.Now;
                saved = await App.DataService.UpdateLeadAsync(lead);
            }

            Populate(saved ?? lead);
        }

        public void Populate(Lead lead)
        {
            LeadID = lead.LeadID;
            _customerID = lead.CustomerID;
            FirstName = lead.FirstName;
            LastName = lead.LastName;
            Phone = lead.Phone;
            Phone2 = lead.Phone2;
            MobilePhone = lead.MobilePhone;
            Email = lead.Email;
            _company = lead.Company;
            _notes = lead.Notes;
            _source = lead.Source;
            _createdDate = lead.CreatedDate;

            _address = new Address
            {
                Type = AddressType.Main,
                Address1 = lead.Address1,
                Address2 = lead.Address2,
                City = lead.City,
                State = lead.State,
                Zip = lead.Zip,
                Country = lead.Country
            };

            // An address view model already shown keeps its instance and takes the new values.
            if (_mainAddress != null)
                _mainAddress.Populate(_address);
        }

        public Lead ToLead()
        {
            // The address comes from the edited view model when one was made.
            var address = _mainAddress != null ? _mainAddress.ToModel() : _address;

            return new Lead
            {
                LeadID = LeadID,
                CustomerID = _customerID,
                FirstName = FirstName ?? "",
                LastName = LastName ?? "",
                Phone = Phone ?? "",
                Phone2 = Phone2 ?? "",
                MobilePhone = MobilePhone ?? "",
                Email = Email ?? "",
                Company = _company ?? "",
                Notes = _notes ?? "",
                Source = _source,
                CreatedDate = _createdDate,
                LastModifiedDate = DateTime.Now,
                Address1 = address.Address1 ?? "",
                Address2 = address.Address2 ?? "",
                City = address.City ?? "",
                State = address.State ?? "",
                Zip = address.Zip ?? "",
                Country = address.Country ?? ""
            };
        }

        /// <summary>
        /// Marks the links already texted to this lead, from the activities recorded on this
        /// device.
        /// </summary>
        private async Task MarkSentLinksAsync()
        {
            if (MessagingActions.Count == 0)
                return;

            try
            {
                using (var repository = new LeadActivityRepository())
                {
                    var activities = await repository.GetAsync<List<LeadActivity>>(LeadID) ?? new List<LeadActivity>();
                    foreach (var action in MessagingActions)
                        action.Sent = activities.Any(c => c.Description == action.Address);
                }
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex);
            }
        }

        private static List<LeadMessagingAction> CreateMessagingActions()
        {
            var actions = new List<LeadMessagingAction>();
            var webAlias = App.Identity != null ? App.Identity.WebAlias : null;
            if (string.IsNullOrEmpty(webAlias))
                return actions;

            var siteUrl = string.Format(ReplicatedSiteUrlFormat, Uri.EscapeDataString(webAlias));
            actions.Add(new LeadMessagingAction(Labels.Shop, siteUrl));
            actions.Add(new LeadMessagingAction(Labels.Enroll, siteUrl + "/enroll"));
            return actions;
        }

        #endregion
    }

    public static class LeadViewModelExtensions
    {
        public static LeadViewModel ToLeadViewModel(this Lead lead)
        {
            var viewModel = new LeadViewModel();
            viewModel.Populate(lead);
            return viewModel;
        }

        /// <summary>
        /// The leads' full names, matched without regard to case, for spotting contacts that are
        /// already leads.
        /// </summary>
        public static HashSet<string> ToHashSet(this IEnumerable<LeadViewModel> leads)
        {
            return new HashSet<string>(leads.Select(lead => lead.FullName), StringComparer.OrdinalIgnoreCase);
        }
    }
}
