using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TeltaLor;
using TeltaLor.WebService;

namespace Mobile.Core.Services.Solnenia
{
    /// <summary>
    /// Reads one OData context of the back office (e.g. "/odata2") with HTTP GET:
    ///   {BaseUrl}{ContextPath}/{Entity}?$filter=..&amp;$expand=..&amp;$select=..&amp;$orderby=..&amp;$top={RowCount}&amp;$skip={(Page-1)*RowCount}&amp;$format=json
    /// Options that are not set are left out, each value is URL-encoded, and '.' paths in $expand,
    /// $select and $orderby are written with '/'. The API credentials go as HTTP Basic
    /// authentication, user "LoginName@Company", password Password. The answer is read as OData
    /// JSON: verbose v2 {"d":{"results":[...]}} (also {"d":[...]}) or v4 {"value":[...]}.
    /// Like the SOAP client, an http: base address is upgraded to https:.
    /// </summary>
    public class SolneniaODataClient
    {
        public SolneniaODataClient(string contextPath)
            : this(contextPath, App.SolneniaApiConfiguration.ApiCredentials)
        {
        }

        public SolneniaODataClient(string contextPath, ICompanyApiCredentials apiCredentials)
        {
            ContextPath = contextPath;
            ApiCredentials = apiCredentials;
            BaseUrl = SolneniaApi.BaseUrl;
        }

        public string ContextPath { get; private set; }
        public ICompanyApiCredentials ApiCredentials { get; set; }

        /// <summary>
        /// The back office's base address, taken from SolneniaApi.BaseUrl when the client is
        /// created.
        /// </summary>
        public string BaseUrl { get; set; }

        /// <summary>
        /// The address a request is sent to.
        /// </summary>
        public string BuildUrl(ODataRequest request)
        {
            var baseUrl = HttpsBaseUrl(BaseUrl);

            var options = new List<string>();
            if (!string.IsNullOrWhiteSpace(request.Where))
                options.Add("$filter=" + Uri.EscapeDataString(request.Where));
            if (!string.IsNullOrWhiteSpace(request.Expand))
                options.Add("$expand=" + Uri.EscapeDataString(ToPathList(request.Expand)));
            if (!string.IsNullOrWhiteSpace(request.Select))
                options.Add("$select=" + Uri.EscapeDataString(ToPathList(request.Select)));
            if (!string.IsNullOrWhiteSpace(request.OrderBy))
                options.Add("$orderby=" + Uri.EscapeDataString(ToPathList(request.OrderBy)));
            if (request.RowCount > 0)
            {
                var page = Math.Max(request.Page, 1);
                options.Add("$top=" + request.RowCount);
                options.Add("$skip=" + ((page - 1) * request.RowCount));
            }
            options.Add("$format=json");

            return baseUrl + "/" + (ContextPath ?? string.Empty).Trim('/') + "/" + request.Entity + "?" + string.Join("&", options);
        }

        /// <summary>
        /// "CustomerID, PaidRank.RankDescription" becomes "CustomerID,PaidRank/RankDescription".
        /// </summary>
        private static string ToPathList(string value)
        {
            return string.Join(",", value.Split(',')
                                          .Select(c => c.Trim().Replace('.', '/'))
                                          .Where(c => c.Length > 0));
        }

        /// <summary>
        /// Sends the query and answers its rows in Json. Any failure (network, HTTP error, an
        /// answer that is not OData JSON) answers Status Failure with the reason in Errors and an
        /// empty Json, rather than throwing.
        /// </summary>
        public async Task<ODataResponse> GetAsync(ODataRequest request)
        {
            var response = new ODataResponse
            {
                Status = ResultStatus.Failure,
                Errors = new string[0],
                Json = new JArray(),
                RequestUrl = BuildUrl(request)
            };

            try
            {
                var answer = await SendAsync("GET", response.RequestUrl, null);
                response.RawJson = answer.Body;
                if (answer.Error != null)
                {
                    response.Errors = new[] { answer.Error };
                    return response;
                }

                response.Json = ReadRows(response.RawJson);
                response.RecordCount = response.Json.Count;
                response.Status = ResultStatus.Success;
            }
            catch (Exception ex)
            {
                response.Json = new JArray();
                response.RecordCount = 0;
                response.Errors = new[] { ex.Message };
            }

            return response;
        }

        /// <summary>
        /// Reads page after page (from request.Page on) with fetchPage until one comes back with
        /// fewer rows than RowCount, and answers the rows of all pages in order. fetchPage turns
        /// one page's answer into models; an empty or failed page ends the read.
        /// </summary>
        public async Task<T[]> SelectAllAsync<T>(ODataRequest request, Func<SolneniaODataClient, ODataRequest, Task<IEnumerable<T>>> fetchPage)
        {
            var results = new List<T>();
            var page = Math.Max(request.Page, 1);
            while (true)
            {
                var rows = (await fetchPage(this, request.ForPage(page)) ?? Enumerable.Empty<T>()).ToList();
                results.AddRange(rows);

                // Without paging the first answer holds every row. A page longer than asked for
                // means the server ignores paging, so asking again would repeat it.
                if (request.RowCount <= 0 || rows.Count != request.RowCount)
                    break;
                page++;
            }
            return results.ToArray();
        }

        /// <summary>
        /// Writes one entry of an entity set the back office lets the app write: POST {Set}
        /// inserts, MERGE {Set}(key) changes the properties sent, DELETE {Set}(key) removes.
        /// Answers the entry the back office sent back (an insert), or null when it sent none; a
        /// refusal throws with the back office's message.
        /// </summary>
        public async Task<JToken> WriteAsync(string method, string resource, object entry)
        {
            // Dates go as written on the device, without a zone, as the back office keeps them.
            var json = entry == null ? null : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(entry, new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Unspecified }));
            var answer = await SendAsync(method, BuildUrl(new ODataRequest(rowcount: 0) { Entity = resource }), json);
            if (answer.Error != null)
                throw new InvalidOperationException(answer.Error);

            if (string.IsNullOrWhiteSpace(answer.Body))
                return null;
            var root = JToken.Parse(answer.Body);
            return root.Type == JTokenType.Object && root["d"] != null ? root["d"] : root;
        }

        /// <summary>
        /// Sends one request (with the JSON body, when there is one) and answers the body, and the
        /// error when the status is not a success: the back office's message, or the status. An
        /// HTTP error status still carries a body, which may explain the error.
        /// </summary>
        private async Task<(string Body, string Error)> SendAsync(string method, string url, byte[] json)
        {
            var webRequest = (HttpWebRequest)WebRequest.Create(url);
            webRequest.Method = method;
            webRequest.Accept = "application/json";
            webRequest.UseDefaultCredentials = false;
            webRequest.Headers[HttpRequestHeader.Authorization] = BasicAuthorization(ApiCredentials);
            if (json != null)
            {
                webRequest.ContentType = "application/json; charset=utf-8";
                using (var requestStream = await webRequest.GetRequestStreamAsync())
                {
                    await requestStream.WriteAsync(json, 0, json.Length);
                }
            }

            HttpWebResponse httpResponse;
            try
            {
                httpResponse = (HttpWebResponse)await webRequest.GetResponseAsync();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                httpResponse = (HttpWebResponse)ex.Response;
            }

            using (httpResponse)
            using (var reader = new StreamReader(httpResponse.GetResponseStream(), Encoding.UTF8))
            {
                var body = await reader.ReadToEndAsync();
                var statusCode = (int)httpResponse.StatusCode;
                if (statusCode < 200 || statusCode > 299)
                    return (body, ReadError(body) ?? string.Format("HTTP {0} {1}", statusCode, httpResponse.StatusDescription));
                return (body, null);
            }
        }

        /// <summary>
        /// The base address without a trailing '/', an http: address upgraded to https:.
        /// </summary>
        internal static string HttpsBaseUrl(string baseUrl)
        {
            baseUrl = (baseUrl ?? string.Empty).TrimEnd('/');
            return baseUrl.Contains("http:") ? baseUrl.Replace("http:", "https:") : baseUrl;
        }

        /// <summary>
        /// "Basic " + base64("LoginName@Company:Password") in UTF-8.
        /// </summary>
        internal static string BasicAuthorization(ICompanyApiCredentials credentials)
        {
            var auth = new ApiAuthentication(credentials);
            var user = auth.LoginName + "@" + auth.Company;
            return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + auth.Password));
        }

        private static JArray ReadRows(string json)
        {
            var root = JToken.Parse(json);
            if (root is JArray rootRows)
                return rootRows;

            var d = root["d"];
            if (d is JArray dRows)
                return dRows;
            if (d is JObject dObject && dObject["results"] is JArray results)
                return results;
            if (root["value"] is JArray value)
                return value;

            throw new JsonException("The answer holds no OData rows (neither d.results nor value).");
        }

        /// <summary>
        /// The message of an OData error body: {"error":{"message":{"value":"..."}}} (v2) or
        /// {"error":{"message":"..."}} (v4). Null when the body is not one.
        /// </summary>
        private static string ReadError(string body)
        {
            try
            {
                var message = JToken.Parse(body)["error"]?["message"];
                if (message == null)
                    return null;
                return message.Type == JTokenType.Object ? (string)message["value"] : (string)message;
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
