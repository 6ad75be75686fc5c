using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mobile.Core.Models;

namespace Mobile.Core.ViewModels
{
    /// <summary>
    /// View model for commissions list binder
    /// </summary>
    public class CommissionsListViewModel : ViewModel
    {
        List<ICommission> _commissions;

        /// <summary>
        /// Initializes a new instance of the <see cref="Mobile.Core.ViewModels.CommissionsListViewModel"/> class.
        /// </summary>
        public CommissionsListViewModel()
        {
            Commissions = new List<ICommission>();
        }

        /// <summary>
        /// Gets or sets the commissions.
        /// </summary>
        /// <value>The commissions.</value>
        public List<ICommission> Commissions
        {
            get
            {
                return _commissions;
            }
            set
            {
                // Reference equality, so a new list always notifies but changes to the existing
                // list do not.
                if (_commissions == value)
                    return;

                _commissions = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Gets the commissions asynchronous.
        /// </summary>
        /// <returns>The commissions asynchronous.</returns>
        public async Task GetCommissionsAsync()
        {
            IsBusy = true;
            try
            {
                // Each load builds a new List, so the setter always notifies. List<T> raises no change
                // events, so later edits to it will not refresh the view. Requires App.Identity to be
                // set.
                Commissions = (await App.DataService.GetCustomerCommissionsAsync(App.Identity.CustomerID)).ToList();
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
