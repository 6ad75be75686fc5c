/*
 * Drives the dashboard screen: GetDashboardDataAsync starts six section loaders at once and waits
 * for all of them, and RefreshData first drops the customer's cached entries so those loaders
 * fetch fresh data. Each loader checks the cancellation source before starting, raises its own
 * busy flag around its service call, and writes results into bindable properties, into the fixed
 * Volumes and CompanyNewsItems slots, or out through the RenderUpcomingPromotions event. Slots are
 * created once and updated in place, so views bound to them follow property-change notifications
 * rather than list replacement. Each busy setter fires its specific event before the general
 * property notification.
 */
using Mobile.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mobile.Core.ViewModels
{
    public class DashboardViewModel : ViewModel
    {
        #region Private Variables
        private string _messageOfTheDay;
        private decimal _currentEarnings;
        private int _nextRankID;
        private string _nextRankDescription;
        private double _nextRankCompletion;
        private string _customerFirstName;
        private List<DashboardCompanyNewsItemViewModel> _companyNewsItems;
        private bool _isMessageOfTheDayBusy;
        private bool _isNextRankBusy;
        private bool _isCommissionsBusy;
        private bool _isVolumesBusy;
        private bool _isCompanyNewsBusy;
        private bool _isUpcomingPromotionsBusy;
        #endregion
        #region Public Variables 
        /// <summary>
        /// Four volume tiles in a fixed order that GetVolumesDataAsync writes by index: index 0
        /// receives Volume8, 1 Volume5, 2 Volume7 and 3 Volume1. Reordering or inserting entries
        /// here must be matched there, or a tile shows another figure under its label. Each Value
        /// stays 0 until the first load.
        /// </summary>
        public List<DashboardVolumesViewModel> Volumes = new List<DashboardVolumesViewModel>
        {
            new DashboardVolumesViewModel(Resources.Volumes.Volume_008_Short),//1
            new DashboardVolumesViewModel(Resources.Volumes.Volume_005_Short),//2
            new DashboardVolumesViewModel(Resources.Volumes.Volume_007_Short),//3
            new DashboardVolumesViewModel(Resources.Volumes.Volume_001_Short)//4
        };
        #endregion
        #region Constructor
        public DashboardViewModel()
        {
            // Five empty slots, each with ID 0 until filled; this count also caps how many
            // summaries GetCompanyNewsDataAsync takes, so if eight summaries come back only the
            // first five are shown.
            CompanyNewsItems = new List<DashboardCompanyNewsItemViewModel>
            {
                new DashboardCompanyNewsItemViewModel(),
                new DashboardCompanyNewsItemViewModel(),
                new DashboardCompanyNewsItemViewModel(),
                new DashboardCompanyNewsItemViewModel(),
                new DashboardCompanyNewsItemViewModel()
            };
        }
        #endregion
        #region Properties
        /// <summary>
        /// Message of the Day
        /// </summary>
        public string MessageOfTheDay
        {
            get { return _messageOfTheDay; }
            set
            {
                if (string.Equals(_messageOfTheDay, value))
                    return;

                _messageOfTheDay = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Current Earnings to Date
        /// </summary>
        public decimal CurrentEarnings
        {
            get { return _currentEarnings; }
            set
            {
                // decimal equality ignores scale, so changing 1.0m to 1.00m counts as no change
                // and raises no notification.
                if (decimal.Equals(_currentEarnings, value))
                    return;

                _currentEarnings = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Customer Rank ID
        /// </summary>
        public int NextRankID
        {
            get { return _nextRankID; }
            set
            {
                if (_nextRankID == value)
                    return;

                _nextRankID = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Customer Rank Description
        /// </summary>
        public string NextRankDescription
        {
            get { return _nextRankDescription; }
            set
            {
                if (string.Equals(_nextRankDescription, value))
                    return;

                _nextRankDescription = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Customer Next Rank Completion
        /// </summary>
        public double NextRankCompletion
        {
            get { return _nextRankCompletion; }
            set
            {
                // Exact double comparison; any difference, however small, raises a notification.
                if (_nextRankCompletion == value)
                    return;

                _nextRankCompletion = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Customer's First Name
        /// </summary>
        public string CustomerFirstName
        {
            get { return _customerFirstName; }
            set
            {
                // The incoming name is compared with the stored value, but what is stored and
                // returned is the welcome text built from the resource format, not the bare name;
                // so reading CustomerFirstName gives the formatted message, and assigning the same
                // name again formats and notifies again unless the formatted text equals the name.
                if (_customerFirstName != value)
                {
                    _customerFirstName = string.Format(Resources.Labels.WelcomeBackMessageFormat, value);
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Collection of DashboardCompanyNewsItemViewModel instances
        /// </summary>
        public List<DashboardCompanyNewsItemViewModel> CompanyNewsItems
        {
            get { return _companyNewsItems; }
            set
            {
                // Reference comparison: assigning the same list instance raises nothing, and
                // changes to a slot's contents notify through the slot itself, not through this
                // property.
                if (ReferenceEquals(_companyNewsItems, value))
                    return;

                _companyNewsItems = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Message of the Day is Busy Flag
        /// </summary>
        public bool IsMessageOfTheDayBusy
        {
            get { return _isMessageOfTheDayBusy; }
            set
            {
                if (_isMessageOfTheDayBusy == value)
                    return;

                _isMessageOfTheDayBusy = value;
                // The specific event fires before PropertyChanged; both see the new value because
                // the field is assigned first. Neither fires when the flag is set to its current
                // value, so a subscriber only hears real transitions.
                OnIsMessageOfTheDayBusyChanged();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Carries no data; subscribers read IsMessageOfTheDayBusy for the new state.
        /// </summary>
        public event EventHandler IsMessageOfTheDayBusyChanged;

        protected virtual void OnIsMessageOfTheDayBusyChanged()
        {
            // The handler is copied to a local before the null check so an unsubscribe between the
            // check and the call cannot leave a null delegate to invoke.
            var handler = IsMessageOfTheDayBusyChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Next Rank Is Busy Flag
        /// </summary>
        public bool IsNextRankBusy
        {
            get { return _isNextRankBusy; }
            set
            {
                if (_isNextRankBusy == value)
                    return;

                _isNextRankBusy = value;
                OnIsNextRankBusyChanged();
                OnPropertyChanged();
            }
        }

        public event EventHandler IsNextRankBusyChanged;

        protected virtual void OnIsNextRankBusyChanged()
        {
            var handler = IsNextRankBusyChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Commissions Is Busy Flag
        /// </summary>
        public bool IsCommissionsBusy
        {
            get { return _isCommissionsBusy; }
            set
            {
                if (_isCommissionsBusy == value)
                    return;

                _isCommissionsBusy = value;
                OnIsCommissionsBusyChanged();
                OnPropertyChanged();
            }
        }

        public event EventHandler IsCommissionsBusyChanged;

        protected virtual void OnIsCommissionsBusyChanged()
        {
            var handler = IsCommissionsBusyChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Volumes Is Busy Flag
        /// </summary>
        public bool IsVolumesBusy
        {
            get { return _isVolumesBusy; }
            set
            {
                if (_isVolumesBusy == value)
                    return;

                _isVolumesBusy = value;
                OnIsVolumesBusyChanged();
                OnPropertyChanged();
            }
        }

        public event EventHandler IsVolumesBusyChanged;

        protected virtual void OnIsVolumesBusyChanged()
        {
            var handler = IsVolumesBusyChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// CompanyNews Is Busy Flag
        /// </summary>
        public bool IsCompanyNewsBusy
        {
            get { return _isCompanyNewsBusy; }
            set
            {
                if (_isCompanyNewsBusy == value)
                    return;

                _isCompanyNewsBusy = value;
                OnIsCompanyNewsBusyChanged();
                OnPropertyChanged();
            }
        }

        public event EventHandler IsCompanyNewsBusyChanged;

        protected virtual void OnIsCompanyNewsBusyChanged()
        {
            var handler = IsCompanyNewsBusyChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Dashboard Upcoming Promotions Is Busy Flag
        /// </summary>
        public bool IsUpcomingPromotionsBusy
        {
            get { return _isUpcomingPromotionsBusy; }
            set
            {
                if (_isUpcomingPromotionsBusy == value)
                    return;

                _isUpcomingPromotionsBusy = value;
                OnIsUpcomingPromotionsBusyChanged();
                OnPropertyChanged();
            }
        }

        public event EventHandler IsUpcomingPromotionsBusyChanged;

        protected virtual void OnIsUpcomingPromotionsBusyChanged()
        {
            var handler = IsUpcomingPromotionsBusyChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised by GetUpcomingPromotionsAsync once per completed fetch, with the scores as a new
        /// list; when nothing is subscribed the fetched scores are dropped.
        /// </summary>
        public event EventHandler<List<CustomerRankScore>> RenderUpcomingPromotions;
        #endregion
        #region Public Methods
        /// <summary>
        /// Refresh the Dashboard Data
        /// </summary>
        /// <returns></returns>
        public async Task RefreshData(CancellationTokenSource token)
        {
            // Cancellation is checked only here, before any invalidation; the source is not handed
            // to the cache calls, so once past this point every entry below is cleared even if
            // cancellation is requested meanwhile.
            if (token.IsCancellationRequested)
                return;

            // IsBusy is cleared in finally, so it is reset even when the refresh is cancelled
            // during the invalidations and GetDashboardDataAsync returns before its own finally.
            IsBusy = true;

            try
            {
                var identity = App.Identity;
                // Each invalidation is awaited in turn and all finish before the reload starts, so
                // no loader can read an entry that is cleared afterwards. The message of the day
                // has no invalidation here.
                await App.Cache.InvalidateAsync("Customer_{0}", identity.CustomerID);
                await App.Cache.InvalidateAsync("HistoricalCommissions_{0}", identity.CustomerID);
                await App.Cache.InvalidateAsync("RealTimeCommissions_{0}", identity.CustomerID);
                await App.Cache.InvalidateMatchingAsync("Volumes_{0}", identity.CustomerID);
                await App.Cache.InvalidateMatchingAsync("DownlineRankScores_{0}_", identity.CustomerID);
                await App.Cache.InvalidateAsync("CompanyNewsSummaries_{0}", identity.CustomerID);

                await GetDashboardDataAsync(token);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Main Dashboard Data Execution Method - proxy/gateway to individual fields for different parts of the dashboard
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public async Task GetDashboardDataAsync(CancellationTokenSource token)
        {
            if (token.IsCancellationRequested)
                return;

            // When called from RefreshData, IsBusy is already true; this finally clears it as soon
            // as loading ends, before RefreshData's own finally runs.
            IsBusy = true;

            try
            {
                // Read once and shared by five loaders; the message of the day call takes no
                // customer ID.
                var customerID = App.Identity.CustomerID;

                // Calling each method starts it, so all six loaders run concurrently up to their
                // first await and each raises its own busy flag straight away.
                var tasks = new List<Task>
                {
                    GetMessageOfTheDayAsync(token), //Message of the Day
                    GetUpcomingPromotionsAsync(customerID, token), //Upcoming Promotions
                    GetNextRankDataAsync(customerID, token), //Next Rank
                    GetCommissionsDataAsync(customerID, token), //Commissions
                    GetVolumesDataAsync(customerID, token), //Volumes
                    GetCompanyNewsDataAsync(customerID, token) //Company News
                };

                // WhenAll waits for every loader even if one fails, then rethrows the first
                // failure to the caller; sections that succeeded keep the values they wrote.
                await Task.WhenAll(tasks);
                tasks.Clear();
            }
            finally
            {
                // IsBusy is cleared in finally, so it is reset even when a section throws.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Method to handle message of the day
        /// </summary>
        /// <returns></returns>
        protected async Task GetMessageOfTheDayAsync(CancellationTokenSource token)
        {
            if (token.IsCancellationRequested)
                return;

            // Each section reports its busy state separately from IsBusy, so one slow section does
            // not hold the others' indicators.
            IsMessageOfTheDayBusy = true;

            try
            {
                // The token is not checked after the call, so the message is assigned whatever the
                // cancellation state is by then.
                MessageOfTheDay = await App.DataService.GetMessageOfTheDayAsync();
            }
            finally
            {
                IsMessageOfTheDayBusy = false;
            }
        }

        /// <summary>
        /// Method to handle next rank data
        /// </summary>
        /// <param name="customerID"></param>
        /// <returns></returns>
        protected async Task GetNextRankDataAsync(int customerID, CancellationTokenSource token)
        {
            if (token.IsCancellationRequested)
                return;

            IsNextRankBusy = true;

            try
            {
                //get customer
                var customer = await App.DataService.GetCustomerAsync(customerID, false, false);
                // The setter turns this name into the welcome text, not the raw first name.
                CustomerFirstName = customer.FirstName;

                //grab next rank
                var ranks = await App.DataService.GetRanksAsync();

                //default to cached data if we get a null rank
                var nextRank = ranks.FirstOrDefault(c => c.RankID > customer.Rank.RankID) ?? customer.Rank;
                // The next rank is the first rank, in the order GetRanksAsync returns them, whose
                // ID is above the customer's; with ranks returned as 1, 2, 3 and the customer at 2
                // that is 3, while at 3 none qualifies and the customer's own rank 3 is shown.
                NextRankID = nextRank.RankID;
                NextRankDescription = nextRank.RankDescription;

                if (token.IsCancellationRequested)
                    return; //process was cancelled, so return
            }
            finally
            {
                // Runs on every exit, including when a service call throws; the exception still
                // propagates to Task.WhenAll in GetDashboardDataAsync.
                IsNextRankBusy = false;
            }
        }

        /// <summary>
        /// Method to handle commission data
        /// </summary>
        /// <param name="customerID"></param>
        /// <returns></returns>
        protected async Task GetCommissionsDataAsync(int customerID, CancellationTokenSource token)
        {
            if (token.IsCancellationRequested)
                return;

            IsCommissionsBusy = true;

            try
            {
                var commissions = await App.DataService.GetCustomerRealTimeCommissionsAsync(customerID);
                // Adds the Total of every real-time entry; entries of 10.50 and 4.25 give 14.75,
                // and an empty collection gives 0.
                CurrentEarnings = commissions.Sum(i => i.Total);
            }
            finally
            {
                IsCommissionsBusy = false;
            }
        }

        /// <summary>
        /// Method to handle volume data
        /// </summary>
        /// <param name="customerID"></param>
        /// <returns></returns>
        protected async Task GetVolumesDataAsync(int customerID, CancellationTokenSource token)
        {
            if (token.IsCancellationRequested)
                return;

            IsVolumesBusy = true;

            try
            {
                //volumes
                var volumes = await App.DataService.GetCustomerVolumesAsync(customerID, PeriodType.QualificationPeriod, null);

                //update the volumes
                Volumes[0].Value = Convert.ToDouble(volumes.Volume8);
                // The Value setter only notifies when the converted figure differs from the tile's
                // current one, so volumes unchanged by a refresh raise nothing.
                Volumes[1].Value = Convert.ToDouble(volumes.Volume5);
                Volumes[2].Value = Convert.ToDouble(volumes.Volume7);
                Volumes[3].Value = Convert.ToDouble(volumes.Volume1);
            }
            finally
            {
                IsVolumesBusy = false;
            }
        }

        /// <summary>
        /// Method to handle upcoming promotions for the customer's network
        /// </summary>
        /// <param name="customerID"></param>
        /// <returns></returns>
        protected async Task GetUpcomingPromotionsAsync(int customerID, CancellationTokenSource token)
        {
            if (token.IsCancellationRequested)
                return;

            IsUpcomingPromotionsBusy = true;

            try
            {
                // The event is raised synchronously inside this try, so IsUpcomingPromotionsBusy
                // is still true while subscribers render, and an exception thrown by a subscriber
                // propagates like a service failure.
                var upcomingPromotions = await App.DataService.GetDownlineRankScores(customerID, 1, 10);
                var handler = RenderUpcomingPromotions;
                if (handler != null)
                    handler(this, upcomingPromotions.ToList());
            }
            finally
            {
                IsUpcomingPromotionsBusy = false;
            }
        }

        /// <summary>
        /// Method to handle company news and announcements for the customer
        /// </summary>
        /// <param name="customerID"></param>
        /// <returns></returns>
        protected async Task GetCompanyNewsDataAsync(int customerID, CancellationTokenSource token)
        {
            if (token.IsCancellationRequested)
                return;

            IsCompanyNewsBusy = true;

            try
            {
                //get latest 
                var latestNews = (await App.DataService.GetCompanyNewsSummariesAsync(customerID)).Take(CompanyNewsItems.Count).ToList();

                //loop through and map object values manually
                for (var i = 0; i < latestNews.Count; i++)
                {
                    // Only as many slots as items returned are filled. With three items, slots 3
                    // and 4 are emptied below.
                    var item = latestNews[i];
                    // Fields are copied into the existing slot objects rather than replacing them,
                    // so each bound cell receives per-property notifications and the list
                    // reference never changes.
                    CompanyNewsItems[i].CompanyNewsItemID = item.CompanyNewsItemID;
                    CompanyNewsItems[i].Title = item.Title;
                    CompanyNewsItems[i].CreatedDate = item.CreatedDate;
                    CompanyNewsItems[i].IsRead = item.IsRead;
                }
                // A slot without a news item ID is hidden, so an earlier load's news leaves the
                // screen.
                for (var i = latestNews.Count; i < CompanyNewsItems.Count; i++)
                    CompanyNewsItems[i].CompanyNewsItemID = 0;
            }
            finally
            {
                // If the summaries call throws, the slots keep the values from the previous load
                // and only the busy flag is cleared.
                IsCompanyNewsBusy = false;
            }
        }
        #endregion
    }
}
