/*
 * Defines ReportDefinition, which describes one report entry, and two view models that fill a
 * bindable ReportsList with such entries. DemoReportListViewModel builds three fixed web-view
 * entries in memory. ReportListViewModel asks App.DataService for the web-view reports. Both set
 * IsBusy around the load so a page can show progress, and both replace ReportsList with a
 * different list, so its setter raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mobile.Core.ViewModels.Reports
{
    /// <summary>
    /// Plain data holder. ReportTypeId and ReportStatusId store enum values cast to int, as the
    /// view models below assign them.
    /// </summary>
    public class ReportDefinition
    {
        public Guid ReportId { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// The entries built in this file hold a {0} format placeholder that nothing here fills in.
        /// </summary>
        public string Url { get; set; }

        public int ReportTypeId { get; set; }

        public int ReportStatusId { get; set; }

        public DateTime CreatedDate { get; set; }

        public ReportDefinition()
        { 

        }
    }

    public class DemoReportListViewModel : ViewModel
    {
        List<ReportDefinition> _reportsList;
        /// <summary>
        /// Reference-equality guard: only assigning a different list object raises PropertyChanged.
        /// </summary>
        public List<ReportDefinition> ReportsList
        {
            get
            {
                return _reportsList;
            }
            set
            {
                if (_reportsList == value) return;
                _reportsList = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Declared async but contains no await, so it runs synchronously and returns an already
        /// completed task with the list filled.
        /// </summary>
        public async Task GetReports()
        {
            IsBusy = true;
            
            // The new list is assigned, raising PropertyChanged, before any item is added. The Add
            // calls that follow raise no notification of their own.
            ReportsList = new List<ReportDefinition>();

            // Each entry gets a new Guid and the current UTC time, so ids and dates differ on
            // every call.
            ReportsList.Add(new ReportDefinition
            {
                Title = Resources.Reports.PersonallyEnrolledTree_Label,
                Description = Resources.Reports.PersonallyEnrolledTree_Description,
                CreatedDate = DateTime.UtcNow,
                ReportId = Guid.NewGuid(),
                ReportStatusId = (int)ReportStatus.Active,
                ReportTypeId = (int)ReportType.WebView,
                Url = "https://portal.example/authentication/MobileSilentLogin/?id={0}&report=PersonallyEnrolledList&cntrlr=organization"
            });

            ReportsList.Add(new ReportDefinition
            {
                Title = Resources.Reports.DownlineRanks_Label,
                Description = Resources.Reports.DownlineRanks_Description,
                CreatedDate = DateTime.UtcNow,
                ReportId = Guid.NewGuid(),
                ReportStatusId = (int)ReportStatus.Active,
                ReportTypeId = (int)ReportType.WebView,
                Url = "https://portal.example/authentication/MobileSilentLogin/?id={0}&report=DownlineRanksList&cntrlr=organization"
            });

            ReportsList.Add(new ReportDefinition
            {
                Title = Resources.Reports.DownlineSmartships_Label,
                Description = Resources.Reports.DownlineSmartships_Description,
                CreatedDate = DateTime.UtcNow,
                ReportId = Guid.NewGuid(),
                ReportStatusId = (int)ReportStatus.Active,
                ReportTypeId = (int)ReportType.WebView,
                Url = "https://portal.example/authentication/MobileSilentLogin/?id={0}&report=DownlineAutoOrdersList&cntrlr=organization"
            });
            

            // Reached only if nothing above throws, because this method has no finally.
            IsBusy = false;
        }
    }

    public class ReportListViewModel : ViewModel
    {
        List<ReportDefinition> _reportsList;
        public List<ReportDefinition> ReportsList
        {
            get
            {
                return _reportsList;
            }
            set
            {
                if (_reportsList == value) return;
                _reportsList = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The finally resets IsBusy even when GetReportsAsync throws. The exception still
        /// propagates to the awaiting caller, and ReportsList then keeps its previous value.
        /// </summary>
        public async Task GetReports()
        {
            IsBusy = true;
            try
            {
                ReportsList = await App.DataService.GetReportsAsync((int)ReportType.WebView);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
