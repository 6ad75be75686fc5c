namespace Mobile.Core.ViewModels
{
    /// <summary>
    /// The member's choice about the app improvement program (activity logging), kept on this
    /// device with the signed-in identity.
    /// </summary>
    public class ManagePrivacyViewModel : ViewModel
    {
        public bool AllowActivityLogging
        {
            get
            {
                return App.Identity != null
                    ? App.Identity.Configuration.AllowActivityLogging
                    : App.Sqlite.AllowActivityLogging;
            }
            set
            {
                if (AllowActivityLogging == value)
                    return;

                App.Sqlite.ToggleActivityLogging(value);
                App.Logger.Log(value ? "Activity logging allowed" : "Activity logging declined");

                OnPropertyChanged();
            }
        }
    }
}
