// Back-office stand-in: the SOAP endpoint, POST /3.0/SolneniaApi.asmx. The operation comes from the
// SOAPAction header ("<base>/<Operation>": the part after the last '/'); the envelope is read and the
// answer written with the app's own TeltaLor.WebService types through XmlSerializer. Bad API
// credentials, a request that can't be read and any refused operation are answered as a SOAP 1.1
// fault (HTTP 500, soap:Client) whose faultstring holds one line per error.
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using BackOffice.Data;
using Microsoft.AspNetCore.Http;
using TeltaLor.WebService;

namespace BackOffice.Soap
{
    /// <summary>A refused request: answered as a soap:Client fault, one line per message.</summary>
    public sealed class ApiFault : Exception
    {
        public string[] Lines { get; }
        public ApiFault(params string[] lines) : base(string.Join("\n", lines)) { Lines = lines; }
    }

    public sealed class SoapEndpoint
    {
        const int MaxRequestChars = 4 * 1024 * 1024;
        static readonly XmlSerializer RequestSerializer = new XmlSerializer(typeof(SoapRequest));
        static readonly XmlSerializer ResponseSerializer = new XmlSerializer(typeof(SoapResponse));

        readonly DataStore _store;
        readonly BackOfficeSettings _settings;
        readonly Operations _operations;

        public SoapEndpoint(DataStore store, BackOfficeSettings settings)
        {
            _store = store;
            _settings = settings;
            _operations = new Operations(store);
        }

        public async Task HandleAsync(HttpContext http)
        {
            string body;
            using (var reader = new StreamReader(http.Request.Body, Encoding.UTF8))
                body = await reader.ReadToEndAsync();
            if (body.Length > MaxRequestChars)
            {
                await Fault(http, "soap:Client", "The request is too large.");
                return;
            }

            var action = http.Request.Headers["SOAPAction"].ToString().Trim().Trim('"');
            var operation = action.Substring(action.LastIndexOf('/') + 1);
            if (string.IsNullOrEmpty(operation))
            {
                await Fault(http, "soap:Client", "Invalid request", "The SOAPAction header names no operation.");
                return;
            }

            SoapRequest envelope;
            try
            {
                using (var xml = XmlReader.Create(new StringReader(body), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                    envelope = (SoapRequest)RequestSerializer.Deserialize(xml);
            }
            catch (InvalidOperationException ex)
            {
                await Fault(http, "soap:Client", "Invalid request", "The SOAP envelope could not be read: " + (ex.InnerException?.Message ?? ex.Message));
                return;
            }

            var auth = envelope?.Header?.ApiAuthentication;
            if (auth == null || !_settings.CredentialsMatch(auth.LoginName, auth.Password, auth.Company))
            {
                await Fault(http, "soap:Client", "Invalid API credentials", "The ApiAuthentication header's LoginName, Password or Company is not accepted.");
                return;
            }

            var request = envelope.Body?.Request;
            if (request == null)
            {
                await Fault(http, "soap:Client", "Invalid request", "The SOAP body holds no request this API knows.");
                return;
            }
            var expected = operation == "ProcessTransaction" ? typeof(TransactionalRequest).Name : operation + "Request";
            if (request.GetType().Name != expected)
            {
                await Fault(http, "soap:Client", "Invalid request", "The SOAPAction names " + operation + " but the body holds a " + request.GetType().Name + ".");
                return;
            }

            ApiResponse response;
            try
            {
                lock (_store.Sync)
                {
                    response = _operations.Run(request);
                }
            }
            catch (ApiFault fault)
            {
                await Fault(http, "soap:Client", fault.Lines);
                return;
            }
            catch (Exception ex)
            {
                await Fault(http, "soap:Server", "The back office failed to run " + operation + ".", ex.Message);
                return;
            }

            var answer = new SoapResponse();
            answer.Body.Response = response;
            var ns = new XmlSerializerNamespaces();
            ns.Add("soap", XmlNamespaces.Soap);
            ns.Add("xsi", XmlNamespaces.Xsi);
            ns.Add("xsd", XmlNamespaces.Xsd);
            var text = new StringWriter();
            using (var xml = XmlWriter.Create(text, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                ResponseSerializer.Serialize(xml, answer, ns);
            http.Response.StatusCode = 200;
            http.Response.ContentType = "text/xml; charset=utf-8";
            await http.Response.WriteAsync(text.ToString().Replace("encoding=\"utf-16\"", "encoding=\"utf-8\""));
        }

        static async Task Fault(HttpContext http, string code, params string[] lines)
        {
            var message = string.Join("\n", lines.Where(l => !string.IsNullOrEmpty(l)).Select(l => l.Replace("\r", " ").Replace("\n", " ")));
            var xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                + "<soap:Envelope xmlns:soap=\"" + XmlNamespaces.Soap + "\" xmlns:xsi=\"" + XmlNamespaces.Xsi + "\" xmlns:xsd=\"" + XmlNamespaces.Xsd + "\">"
                + "<soap:Body><soap:Fault><faultcode>" + code + "</faultcode><faultstring>" + SecurityElement.Escape(message) + "</faultstring>"
                + "<detail /></soap:Fault></soap:Body></soap:Envelope>";
            http.Response.StatusCode = 500;
            http.Response.ContentType = "text/xml; charset=utf-8";
            await http.Response.WriteAsync(xml);
        }
    }
}
