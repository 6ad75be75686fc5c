using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TeltaLor.WebService;
using Mobile.Core.Services.Solnenia;

namespace Mobile.Core.Services
{
    /// <summary>
    /// What every back-office call here shares: reading a failed answer as an exception, reading
    /// OData rows and expanded collections, and writing the OData entity sets the back office lets
    /// the app write (leads, calendar items).
    /// </summary>
    public partial class TeltaLorService : IDataService
    {
        /// <summary>
        /// Hands back the SOAP answer, or throws when the back office refused the call or could not
        /// be read, with the back office's errors as the message. Callers catch and show it.
        /// </summary>
        private static T EnsureSuccess<T>(T response) where T : ApiResponse
        {
            if (response.Result.Status == ResultStatus.Failure)
                throw new InvalidOperationException(ErrorText(response.Result.Errors));
            return response;
        }

        /// <summary>
        /// The rows of an OData answer, or an exception with the errors when the query failed, so a
        /// failure is never cached as an empty result.
        /// </summary>
        private static JArray EnsureSuccess(ODataResponse response)
        {
            if (response.Status == ResultStatus.Failure)
                throw new InvalidOperationException(ErrorText(response.Errors));
            return response.Json;
        }

        private static string ErrorText(string[] errors)
        {
            var lines = (errors ?? new string[0]).Where(c => !string.IsNullOrWhiteSpace(c)).ToArray();
            return lines.Length > 0 ? string.Join(Environment.NewLine, lines) : "The back office did not answer.";
        }

        /// <summary>
        /// The rows of an expanded collection: {"results":[...]} (OData v2) or a plain array. A
        /// missing or null navigation gives no rows.
        /// </summary>
        private static IEnumerable<JToken> Many(JToken token)
        {
            if (token == null || token.Type == JTokenType.Null)
                return Enumerable.Empty<JToken>();
            var rows = token.Type == JTokenType.Object ? token["results"] : token;
            return rows as JArray ?? Enumerable.Empty<JToken>();
        }

        /// <summary>
        /// An expanded single navigation as a model; null when the row has none.
        /// </summary>
        private static T As<T>(JToken token) where T : class
        {
            return token == null || token.Type == JTokenType.Null ? null : token.ToObject<T>();
        }

        /// <summary>
        /// Writes one entry of an OData entity set: POST {Set} inserts, MERGE {Set}(key) changes the
        /// properties sent, DELETE {Set}(key) removes. The API credentials go as HTTP Basic
        /// authentication, as for reads. Answers the entry the back office sent back (an insert),
        /// or null when it sent none; a refusal throws with the back office's message.
        /// </summary>
        private static async Task<JToken> WriteODataAsync(SolneniaODataClient context, string method, string resource, object entry)
        {
            var baseUrl = (context.BaseUrl ?? string.Empty).TrimEnd('/');
            if (baseUrl.Contains("http:"))
            {
                baseUrl = baseUrl.Replace("http:", "https:");
            }

            var webRequest = (HttpWebRequest)WebRequest.Create(baseUrl + "/" + (context.ContextPath ?? string.Empty).Trim('/') + "/" + resource + "?$format=json");
            webRequest.Method = method;
            webRequest.Accept = "application/json";
            webRequest.UseDefaultCredentials = false;
            var auth = new ApiAuthentication(context.ApiCredentials);
            webRequest.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(auth.LoginName + "@" + auth.Company + ":" + auth.Password));

            if (entry != null)
            {
                // Dates go as written on the device, without a zone, as the back office keeps them.
                var json = JsonConvert.SerializeObject(entry, new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Unspecified });
                var bytes = Encoding.UTF8.GetBytes(json);
                webRequest.ContentType = "application/json; charset=utf-8";
                using (var requestStream = await webRequest.GetRequestStreamAsync())
                {
                    await requestStream.WriteAsync(bytes, 0, bytes.Length);
                }
            }

            HttpWebResponse httpResponse;
            try
            {
                httpResponse = (HttpWebResponse)await webRequest.GetResponseAsync();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                // An HTTP error status still carries the back office's reason in its body.
                httpResponse = (HttpWebResponse)ex.Response;
            }

            int statusCode;
            string body;
            using (httpResponse)
            using (var reader = new StreamReader(httpResponse.GetResponseStream(), Encoding.UTF8))
            {
                statusCode = (int)httpResponse.StatusCode;
                body = await reader.ReadToEndAsync();
                if (statusCode < 200 || statusCode > 299)
                {
                    throw new InvalidOperationException(ODataErrorText(body) ?? string.Format("HTTP {0} {1}", statusCode, httpResponse.StatusDescription));
                }
            }

            if (string.IsNullOrWhiteSpace(body))
                return null;
            var root = JToken.Parse(body);
            return root.Type == JTokenType.Object && root["d"] != null ? root["d"] : root;
        }

        /// <summary>
        /// The message of an OData error body ({"error":{"message":{"value":"..."}}} or
        /// {"error":{"message":"..."}}); null when the body is not one.
        /// </summary>
        private static string ODataErrorText(string body)
        {
            try
            {
                var message = JToken.Parse(body)["error"]?["message"];
                if (message == null)
                    return null;
                return message.Type == JTokenType.Object ? (string)message["value"] : (string)message;
            }
            catch (Exception)
            {
                // Not JSON, or JSON of another shape.
                return null;
            }
        }
    }
}
