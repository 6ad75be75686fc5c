/*
 * Declares a result parsed from XML through ParseXml, exposing status, error strings, a
 * transaction key and the XElement; ResultStatus has Success and Failure.
 */
using System.Xml.Linq;

namespace Mobile.Core.Services.Solnenia
{
    public interface IXmlResponse
    {
        ResultStatus Status { get; set; }
        string[] Errors { get; set; }
        string TransactionKey { get; set; }
        XElement XmlResult { get; set; }

        void ParseXml(XElement xml);
    }

    public enum ResultStatus
    {
        Success = 0,
        Failure = 1
    }
}
