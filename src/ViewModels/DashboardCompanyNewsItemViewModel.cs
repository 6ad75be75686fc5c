using System;

namespace Mobile.Core.ViewModels
{
    /// <summary>
    /// ViewModel Class for renderer DashboardCompanyNewsItemCell - handles the individual company news item on the dashboard.
    /// </summary>
    public class DashboardCompanyNewsItemViewModel : ViewModel
    {
        #region Private Variables
        /// <summary>
        /// Instances act as reusable slots that the dashboard overwrites field by field. Each
        /// setter notifies only on a real change, so a reload with the same item refreshes nothing.
        /// </summary>
        private int _companyNewsItemID;
        private string _title;
        private DateTime _createdDate;
        private bool _isRead;
        #endregion
        #region Properties
        /// <summary>
        /// ID of the Company News Item
        /// </summary>
        public int CompanyNewsItemID
        {
            get { return _companyNewsItemID; }
            set
            {
                if (_companyNewsItemID == value)
                    return;

                _companyNewsItemID = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Title of the Company News Item
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                if (string.Equals(_title, value))
                    return;

                _title = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Created Date of the Company News
        /// </summary>
        public DateTime CreatedDate
        {
            get { return _createdDate; }
            set
            {
                // DateTime.Equals compares ticks only. Two values with the same ticks but
                // different Kind count as equal and raise no notification.
                if (DateTime.Equals(_createdDate, value))
                    return;

                _createdDate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Read Flag for the Company News Item
        /// </summary>
        public bool IsRead
        {
            get { return _isRead; }
            set
            {
                if (_isRead == value)
                    return;

                _isRead = value;
                OnPropertyChanged();
            }
        }
        #endregion
    }
}
