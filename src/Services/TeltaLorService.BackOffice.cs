using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TeltaLor.WebService;
using Mobile.Core.Services.Solnenia;

namespace Mobile.Core.Services
{
    /// <summary>
    /// What every back-office call here shares: reading a failed answer as an exception, reading
    /// OData rows and expanded collections.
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
    }
}
