using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using TeltaLor;

namespace Mobile.Core.Services.Solnenia
{
    /// <summary>
    /// The back office's customer images, under {BaseUrl}/customerimages/{customerID}/avatar:
    ///   GET    ?type={type}  the avatar picture (no authentication, so an image view can load it);
    ///                        a customer without a picture of their own gets the default picture
    ///   PUT    body = the image bytes (Content-Type application/octet-stream): sets the picture
    ///   DELETE               removes the customer's picture, so the default one shows again
    /// PUT and DELETE carry the API credentials as HTTP Basic authentication, user
    /// "LoginName@Company", password Password. An http: base address is upgraded to https:.
    /// </summary>
    public class SolneniaImageService
    {
        public SolneniaImageService()
            : this(App.SolneniaApiConfiguration.ApiCredentials)
        {
        }

        public SolneniaImageService(ICompanyApiCredentials apiCredentials)
        {
            ApiCredentials = apiCredentials;
            BaseUrl = SolneniaApi.BaseUrl;
        }

        public ICompanyApiCredentials ApiCredentials { get; set; }

        /// <summary>
        /// Taken from SolneniaApi.BaseUrl when the service is created.
        /// </summary>
        public string BaseUrl { get; set; }

        private string AvatarUrl(int customerID)
        {
            return SolneniaODataClient.HttpsBaseUrl(BaseUrl) + "/customerimages/" + customerID + "/avatar";
        }

        /// <summary>
        /// The address of the customer's avatar picture, e.g.
        /// https://api.solnenia.com/customerimages/42/avatar?type=default.
        /// </summary>
        public string GetCustomerAvatarUrl(int customerID, string type = "default")
        {
            return AvatarUrl(customerID) + "?type=" + Uri.EscapeDataString(type ?? "default");
        }

        /// <summary>
        /// Uploads the customer's new picture. True when the back office accepted it.
        /// </summary>
        public async Task<bool> SetCustomerAvatar(int customerID, byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
                throw new ArgumentException("The image has no content.", nameof(bytes));

            return await SendAsync("PUT", customerID, bytes);
        }

        /// <summary>
        /// Removes the customer's picture, so the default picture shows. Throws when the back office
        /// does not accept it.
        /// </summary>
        public async Task SetDefaultCustomerAvatar(int customerID)
        {
            if (!await SendAsync("DELETE", customerID, null))
                throw new InvalidOperationException("The back office did not remove the avatar of customer " + customerID + ".");
        }

        private async Task<bool> SendAsync(string method, int customerID, byte[] body)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(AvatarUrl(customerID));
            webRequest.Method = method;
            webRequest.UseDefaultCredentials = false;
            webRequest.Headers[HttpRequestHeader.Authorization] = SolneniaODataClient.BasicAuthorization(ApiCredentials);

            if (body != null)
            {
                webRequest.ContentType = "application/octet-stream";
                using (var requestStream = await webRequest.GetRequestStreamAsync())
                {
                    await requestStream.WriteAsync(body, 0, body.Length);
                }
            }

            try
            {
                using (var response = (HttpWebResponse)await webRequest.GetResponseAsync())
                {
                    var statusCode = (int)response.StatusCode;
                    return statusCode >= 200 && statusCode <= 299;
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                // An HTTP error status (e.g. 401, 404) is a refusal, not a transport failure.
                ex.Response.Dispose();
                return false;
            }
        }
    }
}
