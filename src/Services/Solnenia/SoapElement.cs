/*
 * Renders a named value as XML element text. The value may be plain data, another SoapElement or
 * an array of them, so elements nest, and a single ToString call on the outermost element produces
 * the whole fragment. The two static classes hold XNamespace constants for SOAP envelopes and for
 * Atom-format data feeds.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace Mobile.Core.Services.Solnenia
{
    public class SoapElement
    {
        protected string Name;
        protected object Value;
        protected string Namespace;

        public SoapElement(string name, object value)
            : this(name, value, string.Empty)
        { }
        /// <summary>
        /// XNamespace.ToString gives the namespace URI, so this matches passing the URI as a
        /// string.
        /// </summary>
        public SoapElement(string name, object value, XNamespace ns)
            : this(name, value, ns.ToString())
        { }
        public SoapElement(string name, object value, string ns)
        {
            
            this.Name = name;
            this.Value = value;
            this.Namespace = ns;
        }

        public override string ToString()
        {
            // A DateTime value is rewritten in round-trip "O" format; other values, strings
            // included, keep their text. Value itself is overwritten, so later calls see the
            // converted text.
            if (this.Value is DateTime)
            {
                this.Value = ((DateTime)this.Value).ToString("O");
            }

            if (this.Value is Boolean)
            {
                // Boolean.ToString gives "True" or "False"; lowercasing yields the XML Schema
                // forms true and false.
                this.Value = this.Value.ToString().ToLower();
            }

            // An empty namespace adds no xmlns attribute, so the element takes the namespace of
            // whatever encloses it.
            string ns = !string.IsNullOrEmpty(this.Namespace) ? " xmlns=\"" + this.Namespace + "\"" : string.Empty;

            if (this.Value == null)
            {
                // The xsi prefix is not declared here; the enclosing document has to bind it for
                // the output to be namespace-well-formed.
                return string.Format("<{0}{1} xsi:nil=\"true\" />", this.Name, ns);
            }

            if (this.Value is SoapElement)
            {
                var element = (SoapElement)this.Value;
                return string.Format("<{0}{1}>{2}</{0}>", this.Name, ns, element.ToString());
            }

            if (this.Value is SoapElement[])
            {
                var items = (SoapElement[])this.Value;
                // Child elements are joined with no separator, in array order.
                var xml = items.Select(c => c.ToString());

                return string.Format("<{0}{1}>{2}</{0}>", this.Name, ns, string.Concat(xml));
            }

            // The text is escaped, so a value such as "Smith & Sons" stays well-formed XML.
            return string.Format("<{0}{1}>{2}</{0}>", this.Name, ns, new XText(this.Value.ToString()));
        }
    }

    /// <summary>
    /// SOAP 1.1 envelope, XML Schema instance and XML Schema namespaces, plus the service's own API
    /// namespace.
    /// </summary>
    internal static class SoapNamespaces
    {
        public static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        public static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";
        public static readonly XNamespace Xsd = "http://www.w3.org/2001/XMLSchema";
        public static readonly XNamespace Exigo = "http://api.exigo.com/";
    }

    /// <summary>
    /// Namespaces found in Atom-format data feeds, held as XNamespace so element names can be built
    /// as namespace plus local name.
    /// </summary>
    internal static class AtomNamespaces
    {
        public static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
        public static readonly XNamespace D = "http://schemas.microsoft.com/ado/2007/08/dataservices";
        public static readonly XNamespace M = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";
        public static readonly XNamespace Scheme = "http://schemas.microsoft.com/ado/2007/08/dataservices/scheme";
    }
}
