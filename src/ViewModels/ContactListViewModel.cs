/*
 * Drives a screen for picking device contacts and saving them as leads. GetContactsAsync loads
 * phone contacts into Contacts, and FilterContacts and ResetFilter swap that bound collection
 * against a snapshot of the full list. TapCommand toggles a row's selection, first checking the
 * name against the existing-lead names. DoneCommand confirms, saves every selected contact through
 * AddToLeads, and leaves the page. The ContactExtensions methods map platform contacts to
 * ContactViewModel rows, and rows or contacts to Lead records, turning missing values into empty
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Threading.Tasks;
using Mobile.Core.Models;
using Mobile.Core.Resources;
using Xamarin.Forms;
using Mobile.Core.Services.Contacts;

namespace Mobile.Core.ViewModels
{
    public class ContactListViewModel : ViewModel
    {
        /// <summary>
        /// Names of leads that already exist, which PossibleMatch compares against FullName; the
        /// set's own comparer decides whether case matters.
        /// </summary>
        readonly HashSet<string> _existingLeads;
        ContactViewModel _selectedContact;
        ObservableCollection<ContactViewModel> _contacts = new ObservableCollection<ContactViewModel>();
        /// <summary>
        /// Snapshot of the full list, taken on the first FilterContacts call and kept afterwards;
        /// while it is null, Contacts itself is the full list, which is why DoneCommand and
        /// SaveAsync fall back to Contacts.
        /// </summary>
        ObservableCollection<ContactViewModel> _unFilteredContacts;
        readonly ICommand _tapCommand;
        ICommand _doneCommand;

        public ContactListViewModel(HashSet<string> existingLeads)
        {
            _existingLeads = existingLeads;
            // The row bound to the tapped item arrives as the command parameter and is handed to
            // ToggleSelectionAsync.
            _tapCommand = new Command<ContactViewModel>(async contact => await ToggleSelectionAsync(contact));
        }

        /// <summary>
        /// This set is private to the instance and no code here adds names to it, so with this
        /// constructor PossibleMatch is false for every contact; OrdinalIgnoreCase would make "ann
        /// lee" match "Ann Lee".
        /// </summary>
        public ContactListViewModel() : this(new HashSet<string>(StringComparer.OrdinalIgnoreCase))
        {
        }

        public ObservableCollection<ContactViewModel> Contacts {
            get {
                return _contacts;
            }
            set
            {
                // Replacing the collection raises a change so bound lists rebind; filtering works
                // by swapping in whole new collections rather than editing this one.
                if (_contacts == value) return;
                _contacts = value;
                OnPropertyChanged();
            }
        }

        public ICommand TapCommand
        {
            get { return _tapCommand; }
        }

        public ICommand DoneCommand {
            get {
                // Created on first read and reused. With at least one selected contact, the user
                // is asked to confirm the count; Yes saves and pops the page, and No keeps the
                // page open with the selection intact. With none selected, it pops straight away.
                return _doneCommand ?? (_doneCommand = new Command(
                    async (data) => {
                        // Counts from every contact, so selected contacts hidden by an active
                        // filter are counted and saved too.
                        var selectedCount = (_unFilteredContacts ?? Contacts).Count(x => x.IsSelected);
                        if (selectedCount > 0)
                        {
                            var displayAlert = await Page.DisplayAlert(Labels.Confirmation, 
                                string.Format(Labels.Save_NewLeads, selectedCount), 
                                Labels.Yes,
                                Labels.No);
                            if (displayAlert)
                            {
                                try
                                {
                                    // The pop only runs after every lead is saved; if a save
                                    // throws, the page stays open with an alert, and leads
                                    // inserted before the failure stay inserted.
                                    await SaveAsync();
                                    await App.Navigation.PopAsync();
                                }
                                catch (Exception ex)
                                {
                                    Page.LogWithAlert(ex, Labels.Error_SaveContactsFailed);
                                }
                            }
                        }
                        else
                        {
                            await App.Navigation.PopAsync();
                        }

                    }));
            }
        }

        /// <summary>
        /// Unselects a selected contact; selects any other, asking first when it may already be a
        /// lead.
        /// </summary>
        async Task ToggleSelectionAsync(ContactViewModel contact)
        {
            if (contact == null)
                return;

            // A tap on a selected row only clears the selection and its check image; no duplicate
            // prompt is shown when unselecting.
            if (contact.IsSelected)
            {
                contact.IsSelected = false;
                contact.ImageName = string.Empty;
                return;
            }

            // The alert is shown only for a possible duplicate, and answering No leaves the row
            // unselected.
            if (PossibleMatch(contact) && !await Page.DisplayAlert(Labels.Alert_DuplicateLeadFoundTitle, Labels.Alert_DuplicateLeadFoundBody, Labels.Yes, Labels.No))
                return;

            contact.IsSelected = true;
            // The image name is set together with IsSelected, matching the unselect branch above
            // so the check mark follows the selection.
            contact.ImageName = "button_check.png";
        }

        public bool PossibleMatch(ContactViewModel contact)
        {
            // Compares the row's FullName, which is first and last name joined by one space: "Ann"
            // and "Lee" give "Ann Lee", while a row with no last name gives "Ann " with a trailing
            // space.
            return _existingLeads.Contains(contact.FullName);
        }

        public async Task AddToLeads(Lead lead)
        {
            // The message below is built from the lead the data service returns, not from the one
            // passed in.
            lead = await App.DataService.InsertLeadAsync(lead);
            // Subscribers to "LeadAdded" receive one LeadViewModel per inserted lead.
            MessagingCenter.Send(lead.ToLeadViewModel(), "LeadAdded");
        }

        public void FilterContacts(string searchString)
        {
            // Taken only on the first call; later calls search this same snapshot even if Contacts
            // has been replaced in the meantime.
            if (_unFilteredContacts == null)
            {
                _unFilteredContacts = new ObservableCollection<ContactViewModel>(Contacts);
            }

            // Searches the full snapshot, so each search starts again from every contact. Names are
            // lower-cased but searchString is not, so the caller must pass it in lower case.
            var filteredResults = _unFilteredContacts.Where(i => i.FirstName.ToLower().Contains(searchString) ||
                                i.LastName.ToLower().Contains(searchString)).ToList();

            // When nothing matches, the previous list stays on screen; for example, searching "zz"
            // after "an" keeps the "an" results.
            if (filteredResults.Any())
            {
                Contacts = new ObservableCollection<ContactViewModel>(filteredResults);
            }
        }

        public void ResetFilter()
        {
            // Nothing to do before any filter has run, or when the shown list already has as many
            // rows as the snapshot; otherwise, a fresh collection of every contact is shown.
            if (_unFilteredContacts == null || Contacts.Count == _unFilteredContacts.Count) return;
            Contacts = new ObservableCollection<ContactViewModel>(_unFilteredContacts);
        }

        public async Task GetContactsAsync()
        {
            IsBusy = true;
            try
            {
                var contactService = DependencyService.Get<IContactService>();
                // If permission is refused, Contacts keeps whatever it held before and no error is
                // raised.
                var hasPermission = await contactService.RequestPermission();

                if (hasPermission)
                {
                    // Keeps only contacts that have at least one phone and no number containing
                    // '#'; a contact with the number "123#4" is dropped, as is one with no phones.
                    var contacts = contactService.GetContacts()
                        .Where(i => i.Phones.Count > 0 && !i.Phones.Any(p => p.Number.Contains("#")));

                    Contacts = new ObservableCollection<ContactViewModel>(contacts.ToContactViewModels());

                    // Numbers rows 0 to Count-1 in load order; filtering copies rows without
                    // renumbering them, so each row keeps its original position.
                    for (int i = 0; i < Contacts.Count; i++)
                    {
                        Contacts[i].Index = i;
                    }
                }
            }
            catch (Exception ex) 
            {
                // On failure, the list is emptied and the error is logged before being rethrown to
                // the caller; IsBusy is still cleared by the finally block.
                Contacts = new ObservableCollection<ContactViewModel>();
                App.Logger.Error(ex);
                throw ex;
            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task SaveAsync()
        {
            // Selected contacts are saved whether or not the current filter shows them.
            var selectedContacts = (_unFilteredContacts ?? Contacts).Where(x => x.IsSelected);
            // Leads are inserted one at a time in list order, and each insert is awaited before
            // the next begins.
            foreach(var lead in selectedContacts.Select(contact => contact.ToLead())) {
                await AddToLeads(lead);
            }
        }
    }

    public static class ContactExtensions {
        /// <summary>
        /// Takes the first work, home and mobile numbers separately, so a contact with two mobile
        /// numbers contributes only the first. A missing kind becomes an empty string, as do the
        /// first address, organization, email and note when absent.
        /// </summary>
        public static Lead ToLead(this Contact contact)
        {
            var contactWorkPhone = contact.Phones.FirstOrDefault(i => i.Type == PhoneType.Work);
            var contactHomePhone = contact.Phones.FirstOrDefault(i => i.Type == PhoneType.Home);
            var contactMobilePhone = contact.Phones.FirstOrDefault(i => i.Type == PhoneType.Mobile);
            var contactAddress = contact.Addresses.FirstOrDefault();
            var contactOrg = contact.Organizations.FirstOrDefault();
            var contactEmail = contact.Emails.FirstOrDefault();
            var contactNote = contact.Notes.FirstOrDefault();  

            // Each lead gets a new LeadID created here, the signed-in customer's ID, the device OS
            // name as Source, and local time for both dates; Address2 is always empty.
            return new Lead()
            {
                CustomerID = App.Identity.CustomerID,
                FirstName = contact.FirstName ?? "",
                LastName = contact.LastName ?? "",
                Phone = contactWorkPhone != null ? contactWorkPhone.Number : "",
                MobilePhone = contactMobilePhone != null ? contactMobilePhone.Number : "",
                Phone2 = contactHomePhone != null ? contactHomePhone.Number : "",
                Address1 = contactAddress != null ? contactAddress.StreetAddress : "",
                Address2 = "",
                City = contactAddress != null ? contactAddress.City : "",
                State = contactAddress != null ? contactAddress.Region : "",
                Zip = contactAddress != null ? contactAddress.PostalCode : "",
                Country = contactAddress != null ? contactAddress.Country : "",
                Source = Device.OS.ToString(),
                Company = contactOrg != null ? contactOrg.Name : "",
                CreatedDate = DateTime.Now,
                LastModifiedDate = DateTime.Now,
                Email = contactEmail != null ? contactEmail.Address : "",
                LeadID = Guid.NewGuid(),
                Notes = contactNote != null ? contactNote.Contents : ""
            };
        }

        public static Lead ToLead(this ContactViewModel contactViewModel)
        {
            // ContactViewModel starts with an empty AddressViewModel, so this is null only if null
            // was assigned; in that case each address field falls back to an empty string.
            var address = contactViewModel.MainAddress;

            return new Lead()
            {
                CustomerID = App.Identity.CustomerID,
                FirstName = contactViewModel.FirstName ?? "",
                LastName = contactViewModel.LastName ?? "",
                Phone = contactViewModel.Phone ?? "",
                MobilePhone = contactViewModel.MobilePhone ?? "",
                Phone2 = contactViewModel.Phone2 ?? "",
                Address1 = address != null ? address.Address1 : "",
                Address2 = "",
                City = address != null ? address.City : "",
                State = address != null ? address.State : "",
                Zip = address != null ? address.Zip : "",
                Country = address != null ? address.Country : "",
                Source = Device.OS.ToString(),
                Company = contactViewModel.Company ?? "",
                CreatedDate = DateTime.Now,
                LastModifiedDate = DateTime.Now,
                Email = contactViewModel.Email ?? "",
                LeadID = Guid.NewGuid(),
                Notes = contactViewModel.Note ?? ""
            };
        }

        public static ContactViewModel ToContactViewModel(this Contact contact)
        {
            var contactWorkPhone = contact.Phones.FirstOrDefault(i => i.Type == PhoneType.Work);
            var contactHomePhone = contact.Phones.FirstOrDefault(i => i.Type == PhoneType.Home);
            var contactMobilePhone = contact.Phones.FirstOrDefault(i => i.Type == PhoneType.Mobile);
            // Falls back to an empty address so that MainAddress is always filled; with no
            // address, every field becomes an empty string rather than null.
            var contactAddress = contact.Addresses.FirstOrDefault() ?? new ContactAddress();
            var contactOrg = contact.Organizations.FirstOrDefault();
            var contactEmail = contact.Emails.FirstOrDefault();
            var contactNote = contact.Notes.FirstOrDefault();
            string displayName = contact.DisplayName ?? "";

            var contactVM = new ContactViewModel()
            {
                FirstName = contact.FirstName ?? "",
                LastName = contact.LastName ?? "",
                Phone = contactWorkPhone != null ? contactWorkPhone.Number : "",
                MobilePhone = contactMobilePhone != null ? contactMobilePhone.Number : "",
                Phone2 = contactHomePhone != null ? contactHomePhone.Number : "",
                MainAddress = new AddressViewModel
                {
                    Address1 = contactAddress.StreetAddress ?? "",
                    City = contactAddress.City ?? "",
                    Zip = contactAddress.PostalCode ?? "",
                    State = contactAddress.Region ?? "",
                    Country = contactAddress.Country ?? ""
                },
                Company = contactOrg != null ? contactOrg.Name : "",
                Email = contactEmail != null ? contactEmail.Address : "",
                Note = contactNote != null ? contactNote.Contents : "",
            };

            // A contact with neither a first nor a last name shows its display name as the first
            // name: null, null and "Bob" give FirstName "Bob", LastName "" and FullName "Bob ". A
            // null DisplayName leaves FirstName as "".
            if (string.IsNullOrEmpty(contactVM.FirstName) && string.IsNullOrEmpty(contactVM.LastName))
            {
                contactVM.FirstName = displayName;
            }

            return contactVM;
        }

        public static List<ContactViewModel> ToContactViewModels(this IEnumerable<Contact> contacts)
        {
            // A null sequence yields an empty list; otherwise every contact is converted at once,
            // in order.
            return contacts == null ? new List<ContactViewModel>() : contacts.Select(contact => contact.ToContactViewModel()).ToList();
        }
    }
}
