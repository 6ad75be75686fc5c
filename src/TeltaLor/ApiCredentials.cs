/*
 * Plain property bags for API logins. ApiCredentials adds Company to a login name and password,
 * while PaymentApiCredentials carries only those two.
 */
using System.Xml.Serialization;

namespace TeltaLor
{
    public class ApiCredentials : ICompanyApiCredentials, IApiCredentials
    {
        public string LoginName { get; set; }
        public string Password { get; set; }
        public string Company { get; set; }
    }

    public class PaymentApiCredentials : IApiCredentials
    {
        public string LoginName { get; set; }
        public string Password { get; set; }
    }
}
