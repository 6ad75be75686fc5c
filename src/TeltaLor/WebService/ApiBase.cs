using System.Xml.Serialization;
using Mobile.Core.Services.Solnenia;

namespace TeltaLor.WebService
{
    /// <summary>
    /// Base of every request that goes into a SOAP body.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public abstract class ApiRequest
    {
    }

    /// <summary>
    /// Base of every answer. Result always exists: InvokeAsync writes failures into it.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public abstract class ApiResponse
    {
        public ApiResult Result { get; set; }

        protected ApiResponse()
        {
            Result = new ApiResult();
        }
    }

    /// <summary>
    /// The outcome of one call: Success unless the server or the client reported errors.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class ApiResult
    {
        public ResultStatus Status { get; set; }

        [XmlArrayItem("string")]
        public string[] Errors { get; set; }

        public ApiResult()
        {
            Status = ResultStatus.Success;
            Errors = new string[0];
        }
    }
}
