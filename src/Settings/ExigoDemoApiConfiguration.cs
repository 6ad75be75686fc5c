using TeltaLor;

namespace Mobile.Core.Settings {

    /// <summary>Represents an api configuration for the demonstration environment.</summary>
    public class ExigoDemoApiConfiguration : ISolneniaApiConfiguration {

        /// <summary>Initializes a new instance of the Mobile.Core.Settings.ExigoDemoApiConfiguration class.</summary>
        /// <remarks>Values given correspond to the Exigo demonstration environment.</remarks>
        public ExigoDemoApiConfiguration() {
            // Company is set only on these credentials because this property is typed
            // ICompanyApiCredentials, while PaymentApiCredentials is IApiCredentials. Every
            // property has a public setter, so these values are only defaults that a caller can
            // replace after construction.
            ApiCredentials = new ApiCredentials { LoginName = "MobileAPI", Password = "YOUR_API_PASSWORD", Company = "SampleCompany" };
            PaymentApiCredentials = new PaymentApiCredentials { LoginName = "YOUR_PAYMENT_LOGIN_NAME", Password = "YOUR_PAYMENT_PASSWORD" };
            // Held as a plain int, separate from the company name in ApiCredentials.
            CorporateCustomerId = 5;
            InsightsApiKey = "YOUR_INSIGHTS_API_KEY";
            MobileSilentLoginToken = "YOUR_SILENT_LOGIN_TOKEN";
        }

        /// <summary>A key used to send log and analytical data to our diagnostic service.</summary>
        public string InsightsApiKey { get; set; }

        /// <summary>Customer Id for the corporate account</summary>
        public int CorporateCustomerId { get; set; }

        /// <summary>Gets or sets the default login credentials for the api.</summary>
        public ICompanyApiCredentials ApiCredentials { get; set; }

        /// <summary>Gets or sets the default login credentials used for credit card transactions.</summary>
        public IApiCredentials PaymentApiCredentials { get; set; }

        /// <summary>Token used to mask query params in our login form, for silent login purposes</summary>
        public string MobileSilentLoginToken { get; set; }

    }

}
