/*
 * XML namespace URIs for building SOAP messages: the standard schema-instance, schema and SOAP 1.1
 * envelope namespaces, plus the API's own namespace.
 */
namespace TeltaLor.WebService
{
    public static class XmlNamespaces
    {
        public const string Xsi = "http://www.w3.org/2001/XMLSchema-instance";
        public const string Xsd = "http://www.w3.org/2001/XMLSchema";
        public const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        public const string SolneniaApi = "http://api.solnenia.com/";
    }
}
