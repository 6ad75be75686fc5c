using System;
using System.Threading.Tasks;
using Mobile.Core.Models;

namespace Mobile.Core.ViewModels
{
    /// <summary>
    /// The menu header: the signed-in member's name, ID and rank.
    /// </summary>
    public class MainNavigationViewModel : ViewModel
    {
        private string _rankDescription;

        public Identity Identity
        {
            get { return App.Identity; }
        }

        public bool IsAuthenticated
        {
            get { return App.Identity != null; }
        }

        public string RankDescription
        {
            get { return _rankDescription; }
            set
            {
                if (_rankDescription == value) return;
                _rankDescription = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Loads the member's current rank. The menu starts this without waiting for it, so a
        /// failure is logged here and the rank stays empty.
        /// </summary>
        public async Task GetRankAsync()
        {
            if (App.Identity == null)
                return;

            try
            {
                var customer = await App.DataService.GetCustomerAsync(App.Identity.CustomerID);
                RankDescription = customer != null && customer.Rank != null ? customer.Rank.RankDescription : null;
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Tells the header that App.Identity has changed, e.g. after the profile was saved.
        /// </summary>
        public void RefreshIdentity()
        {
            OnPropertyChanged(nameof(Identity));
            OnPropertyChanged(nameof(IsAuthenticated));
        }
    }
}
