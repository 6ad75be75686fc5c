/*
 * Declares API settings: credential objects for the main and payment APIs, a corporate customer
 * ID, an insights key and a silent login token.
 */
using TeltaLor;
using HtmlAgilityPack;

namespace Mobile.Core.Settings
{
    public interface ISolneniaApiConfiguration
    {
        ICompanyApiCredentials ApiCredentials { get; set; }
        IApiCredentials PaymentApiCredentials { get; set; }
        int CorporateCustomerId { get; set; }
        string InsightsApiKey { get; set; }
        string MobileSilentLoginToken { get; set; }
    }
}
