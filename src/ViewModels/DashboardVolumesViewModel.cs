/*
 * Holds one labelled figure for a dashboard volume tile: the label is set once in the constructor
 * and the number is written later by the dashboard loader. Both setters raise a property-change
 * notification only when the stored value actually differs.
 */
namespace Mobile.Core.ViewModels
{
    public class DashboardVolumesViewModel : ViewModel
    {
        #region Private Variables
        private string _description;
        private double _value;
        #endregion
        #region Constructor
        public DashboardVolumesViewModel(string description)
        {
            Description = description;
        }
        #endregion
        #region Properties
        /// <summary>
        /// Description for the Volume
        /// </summary>
        public string Description
        {
            get { return _description; }
            set
            {
                if (string.Equals(_description, value))
                    return;

                _description = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Value for the Volume
        /// </summary>
        public double Value
        {
            get { return _value; }
            set
            {
                // Exact double comparison: reloading the same figure, for example 250.0 again,
                // raises no notification.
                if (_value == value)
                    return;

                _value = value;
                OnPropertyChanged();
            }
        }
        #endregion
    }
}
