/*
 * Fetches one company news item for the signed-in member by NewsItemID and holds it for the page.
 * NewsItemID has to be set before GetNewsItemAsync is called. The body is turned into plain text
 * before NewsItem is set.
 */
using System.Threading.Tasks;
using Mobile.Core.Models;

namespace Mobile.Core.ViewModels
{
    /// <summary>
    /// One company news item, read in full.
    /// </summary>
    public class NewsDetailViewModel : ViewModel
    {
        private int _newsItemID;
        private CompanyNewsItem _newsItem;

        public int NewsItemID
        {
            get { return _newsItemID; }
            set
            {
                if (_newsItemID == value) return;
                _newsItemID = value;
                OnPropertyChanged();
            }
        }

        public CompanyNewsItem NewsItem
        {
            get { return _newsItem; }
            set
            {
                if (_newsItem == value) return;
                _newsItem = value;
                OnPropertyChanged();
            }
        }

        public async Task GetNewsItemAsync()
        {
            IsBusy = true;
            try
            {
                var newsItem = await App.DataService.GetCompanyNewsItemAsync(App.Identity.CustomerID, NewsItemID);
                // The back office sends the body as HTML; the page shows it as plain text.
                if (newsItem != null)
                    newsItem.Body = newsItem.Body.StripHtmlTags();
                // Set once, after the body is stripped, so bindings never see the HTML body. A
                // null result is stored as it is.
                NewsItem = newsItem;
            }
            finally
            {
                // Cleared in the finally block, so a failed fetch does not leave the page busy.
                IsBusy = false;
            }
        }
    }
}
