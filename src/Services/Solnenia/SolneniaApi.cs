using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TeltaLor.WebService;

namespace Mobile.Core.Services.Solnenia
{
    /// <summary>
    /// The ways into the back office, all under one base address (BaseUrl):
    ///   SOAP           {BaseUrl}/3.0/SolneniaApi.asmx          WebService()
    ///   OData          {BaseUrl}/odata2                         OData2()
    ///   OData          {BaseUrl}/odata/customreports            ODataCustomReportsContext()
    ///   OData          {BaseUrl}/odata/mobilereporting          ODataMobileReportingContext()
    ///   images         {BaseUrl}/customerimages/...             ImageService()
    /// Each call answers a new client that takes BaseUrl and App.SolneniaApiConfiguration's API
    /// credentials as they are at that moment.
    /// </summary>
    public static class SolneniaApi
    {
        public const string DefaultBaseUrl = "https://api.solnenia.com";

        public const string OData2Path = "/odata2";
        public const string ODataCustomReportsPath = "/odata/customreports";
        public const string ODataMobileReportingPath = "/odata/mobilereporting";

        /// <summary>
        /// The back office's base address. The host sets it (from its SOLNENIA_API_URL setting).
        /// </summary>
        public static string BaseUrl { get; set; } = DefaultBaseUrl;

        public static SolneniaWebService WebService()
        {
            return new SolneniaWebService();
        }

        public static SolneniaODataClient OData2()
        {
            return new SolneniaODataClient(OData2Path);
        }

        public static SolneniaODataClient ODataCustomReportsContext()
        {
            return new SolneniaODataClient(ODataCustomReportsPath);
        }

        public static SolneniaODataClient ODataMobileReportingContext()
        {
            return new SolneniaODataClient(ODataMobileReportingPath);
        }

        public static SolneniaImageService ImageService()
        {
            return new SolneniaImageService();
        }

        /// <summary>
        /// SolneniaODataClient.SelectAllAsync for a callback that answers an array, so the row
        /// type is inferred from the callback.
        /// </summary>
        public static Task<T[]> SelectAllAsync<T>(SolneniaODataClient context, ODataRequest request, Func<SolneniaODataClient, ODataRequest, Task<T[]>> fetchPage)
        {
            return context.SelectAllAsync<T>(request, async (ctx, req) => (IEnumerable<T>)await fetchPage(ctx, req));
        }
    }
}
