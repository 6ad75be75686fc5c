/*
 * Keeps every loaded lead in a private list and rebuilds the shown collection from it after each
 * load, add, remove, update or filter change. Each rebuild applies the current filter and sorts by
 * name. The filter text is held between rebuilds, so leads added or updated during an active
 * search are shown only if they match it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Mobile.Core.Views;

namespace Mobile.Core.ViewModels
{
    /// <summary>
    /// The member's leads, sorted by name, with a search filter. Leads keeps what is shown; the
    /// full list is kept aside so a search always starts from every lead.
    /// </summary>
    public class LeadListViewModel : ViewModel
    {
        /// <summary>
        /// The complete list. Leads is only ever a filtered, sorted copy of it, so every change
        /// goes here first and then through ShowLeads.
        /// </summary>
        private readonly List<LeadViewModel> _allLeads = new List<LeadViewModel>();
        private ObservableCollection<LeadViewModel> _leads = new ObservableCollection<LeadViewModel>();
        private string _filter;

        public ObservableCollection<LeadViewModel> Leads
        {
            get { return _leads; }
            set
            {
                if (_leads == value) return;
                _leads = value;
                OnPropertyChanged();
            }
        }

        public async Task GetLeads()
        {
            IsBusy = true;
            try
            {
                // A null answer loads no leads, and the previous list is cleared either way.
                var leads = await App.DataService.GetLeadsAsync(App.Identity.CustomerID) ?? new Models.Lead[0];

                _allLeads.Clear();
                _allLeads.AddRange(leads.Select(lead => lead.ToLeadViewModel()));

                ShowLeads();
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void AddLead(LeadViewModel lead)
        {
            if (lead == null) return;

            // Removing any lead with the same LeadID first keeps a lead from appearing twice when
            // it is added again.
            _allLeads.RemoveAll(c => c.LeadID == lead.LeadID);
            _allLeads.Add(lead);
            ShowLeads();
        }

        public void RemoveLead(LeadViewModel lead)
        {
            if (lead == null) return;

            _allLeads.RemoveAll(c => c.LeadID == lead.LeadID);
            ShowLeads();
        }

        public void UpdateLead(LeadViewModel lead)
        {
            if (lead == null) return;

            // A lead not yet in the list is appended, so an update for an unknown LeadID behaves
            // like an add.
            var index = _allLeads.FindIndex(c => c.LeadID == lead.LeadID);
            if (index >= 0)
                _allLeads[index] = lead;
            else
                _allLeads.Add(lead);

            ShowLeads();
        }

        public async Task ViewDetails(LeadViewModel lead)
        {
            await App.Navigation.PushAsync(new LeadDetailView(lead.LeadID));
        }

        /// <summary>
        /// Shows the leads whose name, phone or e-mail contains the text, without regard to case.
        /// </summary>
        public void FilterLeads(string searchText)
        {
            // Blank or whitespace-only text clears the filter. Other text is trimmed, so " ann "
            // searches for "ann".
            _filter = string.IsNullOrWhiteSpace(searchText) ? null : searchText.Trim();
            ShowLeads();
        }

        public void ResetFilter()
        {
            _filter = null;
            ShowLeads();
        }

        private void ShowLeads()
        {
            var leads = _allLeads.AsEnumerable();

            if (_filter != null)
                leads = leads.Where(lead => Matches(lead, _filter));

            // A new collection is assigned on each rebuild, replacing the one the page is bound
            // to. Names are compared by current culture, ignoring case.
            Leads = new ObservableCollection<LeadViewModel>(leads.OrderBy(lead => lead.FullName, StringComparer.CurrentCultureIgnoreCase));
        }

        private static bool Matches(LeadViewModel lead, string text)
        {
            // Null or empty fields never match. The text may appear anywhere in a field, compared
            // ordinally and ignoring case.
            return new[] { lead.FullName, lead.Phone, lead.Phone2, lead.MobilePhone, lead.Email }
                .Any(value => !string.IsNullOrEmpty(value) && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
