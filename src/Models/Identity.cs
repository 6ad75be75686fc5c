using Mobile.Core.Markets;
using Newtonsoft.Json;

namespace Mobile.Core.Models
{
    /// <summary>
    /// The signed-in customer as the app keeps it between runs (stored as JSON). Market is
    /// derived from Country, so it is not stored.
    /// </summary>
    public class Identity
    {
        IMarket _market;
        string _country;

        public Identity()
        {
            Configuration = new IdentityConfiguration();
        }

        public int CustomerID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Company { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string LoginName { get; set; }
        public string WebAlias { get; set; }
        public int LanguageID { get; set; }
        public string CurrencyCode { get; set; }
        public string AvatarUrl { get; set; }
        public int CustomerTypeID { get; set; }
        public int CustomerStatusID { get; set; }
        public int RankID { get; set; }

        /// <summary>
        /// The subscription level found at sign-in (see Constants.SubscriptionType).
        /// </summary>
        public int SubscriptionID { get; set; }

        public string Country
        {
            get { return _country; }
            set
            {
                if (_country == value) return;
                _country = value;
                _market = null;
            }
        }

        public IdentityConfiguration Configuration { get; set; }

        /// <summary>
        /// The customer's name, or the company when there is no name.
        /// </summary>
        [JsonIgnore]
        public string DisplayName
        {
            get
            {
                var name = string.Join(" ", FirstName, LastName).Trim();
                return string.IsNullOrEmpty(name) ? Company : name;
            }
        }

        [JsonIgnore]
        public IMarket Market
        {
            get { return _market ?? (_market = MarketManager.GetMarket(Country)); }
        }
    }

    /// <summary>
    /// Per-identity settings the user chooses on the device. Activity logging is off until the
    /// user accepts it at the first sign-in.
    /// </summary>
    public class IdentityConfiguration
    {
        public IdentityConfiguration()
        {
            IsFirstLaunch = true;
            AllowActivityLogging = false;
        }

        public bool IsFirstLaunch { get; set; }
        public bool AllowActivityLogging { get; set; }
    }

    public class LoginResponse
    {
        public LoginResponse()
        {
            Result = new LoginResult();
        }

        public LoginResult Result { get; set; }

        /// <summary>
        /// The signed-in identity when Result.Status is Authorized, otherwise null.
        /// </summary>
        public Identity Identity { get; set; }
    }

    public class LoginResult
    {
        public AuthenticationStatus Status { get; set; }
        public string Error { get; set; }
    }
}
