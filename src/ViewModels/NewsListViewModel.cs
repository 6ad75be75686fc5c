/*
 * Loads the member's news summaries and holds them as a list sorted by CreatedDate, newest first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mobile.Core.Models;

namespace Mobile.Core.ViewModels
{
    /// <summary>
    /// The company news addressed to the member, newest first.
    /// </summary>
    public class NewsListViewModel : ViewModel
    {
        private List<CompanyNewsItem> _newsItems;

        public List<CompanyNewsItem> NewsItems
        {
            get { return _newsItems; }
            set
            {
                if (_newsItems == value) return;
                _newsItems = value;
                OnPropertyChanged();
            }
        }

        public async Task GetNewsItemsAsync()
        {
            IsBusy = true;
            try
            {
                // A null reply becomes an empty array, so the sort always has input and NewsItems
                // ends up empty rather than null.
                var newsItems = await App.DataService.GetCompanyNewsSummariesAsync(App.Identity.CustomerID) ?? new CompanyNewsItem[0];
                // A new list replaces the old one, so a single PropertyChanged refreshes the page.
                NewsItems = newsItems.OrderByDescending(c => c.CreatedDate).ToList();
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
