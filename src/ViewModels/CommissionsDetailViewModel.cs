using System;
using System.Threading.Tasks;
using Mobile.Core.Models;

namespace Mobile.Core.ViewModels
{
    /// <summary>
    /// VIewModel 
    /// </summary>
    public class CommissionsDetailViewModel : ViewModel
    {
        ICommission _commission;
        Rank _paidRank;
        bool _isPaidRankBusy;
        CommissionBonus[] _bonuses;
        bool _isHistoricalCommissionBonusesBusy;

        /// <summary>
        /// Initializes a new instance of the <see cref="Mobile.Core.ViewModels.CommissionsDetailViewModel"/> class.
        /// </summary>
        public CommissionsDetailViewModel()
        {
            // Defaults keep bindings non-null before loading: a placeholder rank and an empty
            // bonus array until the service calls replace them.
            PaidRank = Rank.Default;
            Bonuses = new CommissionBonus[0];
        }

        /// <summary>
        /// Gets or sets the commission.
        /// </summary>
        /// <value>The commission.</value>
        public ICommission Commission {
            get { return _commission; }
            set {
                // Reference equality, so assigning the same instance raises no notifications.
                if (_commission == value)
                    return;
                    
                _commission = value;

                // lets update all the relative properties now
                OnPropertyChanged(nameof(HistoricalCommission));
                // The Historical and RealTime properties have no backing fields and are derived
                // from Commission, so each must be notified here or bound views keep stale values.
                OnPropertyChanged(nameof(IsHistoricalCommission));
                OnPropertyChanged(nameof(RealTimeCommission));
                OnPropertyChanged(nameof(IsRealTimeCommission));
                OnPropertyChanged(nameof(Commission));
            }
        }

        /// <summary>
        /// Gets or sets the paid rank.
        /// </summary>
        /// <value>The paid rank.</value>
        public Rank PaidRank
        {
            get
            {
                return _paidRank;
            }
            set
            {
                if (_paidRank == value)
                    return;

                _paidRank = value;
                OnPropertyChanged();
            }
        }

        public CommissionBonus[] Bonuses
        {
            get
            {
                return _bonuses;
            }
            set
            {
                // No equality check, so every assignment notifies, even the same array.
                _bonuses = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Historical Commission if Commission is instanceof HistoricalCommission, otherwise null
        /// </summary>
        /// <value>The historical commission.</value>
        public HistoricalCommission HistoricalCommission
        {
            // The "as" cast gives null for any other type, so at most one of HistoricalCommission
            // and RealTimeCommission is non-null.
            get { return Commission as HistoricalCommission; }
        }

        /// <summary>
        /// Gets a value indicating whether the commission is instance of HistoricalCommission 
        /// </summary>
        /// <value><c>true</c> if this instance is historical commission; otherwise, <c>false</c>.</value>
        public bool IsHistoricalCommission
        {
            get { return HistoricalCommission != null;  }
        }

        public RealTimeCommission RealTimeCommission
        {
            get { return Commission as RealTimeCommission; }
        }

        public  bool IsRealTimeCommission
        {
            get { return RealTimeCommission != null; }
        }


        /// <summary>
        /// Gets or sets a value indicating whether this instance is paid rank busy.
        /// </summary>
        /// <value><c>true</c> if this instance is paid rank busy; otherwise, <c>false</c>.</value>
        public bool IsPaidRankBusy
        {
            get
            {
                return _isPaidRankBusy;
            }
            set
            {
                if (_isPaidRankBusy == value)
                    return;

                _isPaidRankBusy = value;
                OnIsPaidRankBusyChanged();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Occurs when is paid rank busy changed.
        /// </summary>
        public event EventHandler IsPaidRankBusyChanged;

        /// <summary>
        /// Raises the paid rank busy changed event.
        /// </summary>
        protected virtual void OnIsPaidRankBusyChanged()
        {
            IsPaidRankBusyChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool IsHistoricalCommissionBonusesBusy
        {
            get
            {
                return _isHistoricalCommissionBonusesBusy;
            }
            set
            {
                if (_isHistoricalCommissionBonusesBusy == value)
                    return;

                _isHistoricalCommissionBonusesBusy = value;
                OnIsHistoricalCommissionBonusesBusyChanged();
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Occurs when is historical commission bonuses busy changed.
        /// </summary>
        public event EventHandler IsHistoricalCommissionBonusesBusyChanged;

        /// <summary>
        /// Raises the historical commission bonuses busy changed event.
        /// </summary>
        protected virtual void OnIsHistoricalCommissionBonusesBusyChanged()
        {
            IsHistoricalCommissionBonusesBusyChanged?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Gets the commissions asynchronous.
        /// </summary>
        /// <returns>The commissions asynchronous.</returns>
        public async Task GetCommissionsDetailsAsync()
        {
            // Loads paid rank first, then bonuses. Each busy flag is cleared in a finally, so an
            // exception from either call still leaves them false.
            IsBusy = true;

            try
            {
                // here we get some specific stuff
                await GetPaidRank(App.Identity);
                // Precondition: Commission must be set before this runs, because both helpers read it.
                await GetHistoricalCommissionBonuses(App.Identity);
            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task GetHistoricalCommissionBonuses(Identity identity)
        {
            IsHistoricalCommissionBonusesBusy = true;

            try
            {
                // Real-time commissions already carry their bonuses, so no service call is made. Any
                // other commission is read as historical, so Commission must be one of the two types
                // or HistoricalCommission is null here.
                if (IsRealTimeCommission)
                {
                    Bonuses = RealTimeCommission.Bonuses;
                }
                else
                    Bonuses = await App.DataService.GetCustomerHistoricalCommissionBonusesAsync(identity.CustomerID, HistoricalCommission.CommissionRunID);
            }
            finally
            {
                IsHistoricalCommissionBonusesBusy = false;
            }
        }

        async Task GetPaidRank(Identity identity)
        {
            IsPaidRankBusy = true;
            try
            {
                // The paid rank is looked up for the commission's own period type and period, not the
                // current one.
                PaidRank = await App.DataService.GetCustomerPaidRankAsync(identity.CustomerID, Commission.Period.PeriodTypeID, Commission.Period.PeriodID);
            }
            finally
            {
                IsPaidRankBusy = false;
            }
        }
    }
}
