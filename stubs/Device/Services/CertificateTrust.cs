// Stands in for the phone's trust store: besides the usual trusted roots, it trusts the back
// office's self-signed certificate, and no other. The certificate is the file (or SHA-1 thumbprint)
// named by SOLNENIA_API_CERT; without it, only a self-signed certificate for the loopback host
// that the request went to is accepted.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace Mobile.Stubs.Phone
{
    public static class CertificateTrust
    {
        static string _thumbprint;
        static string _file;

        /// <summary>Installs the check for HttpWebRequest (ServicePointManager) and the platform's own HttpClient.</summary>
        public static void Install(string certificateSetting)
        {
            _thumbprint = null;
            _file = null;
            if (!string.IsNullOrEmpty(certificateSetting))
            {
                if (File.Exists(certificateSetting))
                {
                    _file = certificateSetting;
                    _thumbprint = Load(certificateSetting).Thumbprint;
                }
                else if (Regex.IsMatch(certificateSetting.Replace(":", "").Replace(" ", ""), "^[0-9A-Fa-f]{40}$"))
                    _thumbprint = certificateSetting.Replace(":", "").Replace(" ", "").ToUpperInvariant();
                else
                    throw new FileNotFoundException("SOLNENIA_API_CERT names no certificate file and is no SHA-1 thumbprint.", certificateSetting);
            }
            ServicePointManager.ServerCertificateValidationCallback = Validate;
            Platform.ServerCertificateValidation = Validate;
        }

        static X509Certificate2 Load(string path)
        {
            var text = File.ReadAllText(path);
            if (text.Contains("-----BEGIN CERTIFICATE-----"))
                return X509Certificate2.CreateFromPem(text);
            return X509CertificateLoader.LoadCertificateFromFile(path);
        }

        public static bool Validate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            if (errors == SslPolicyErrors.None)
                return true;
            if (certificate == null || errors != SslPolicyErrors.RemoteCertificateChainErrors)
                return false;
            // Only an unknown issuer may be overlooked: an expired or revoked certificate may not.
            if (chain != null && chain.ChainStatus.Any(s => s.Status != X509ChainStatusFlags.UntrustedRoot && s.Status != X509ChainStatusFlags.PartialChain && s.Status != X509ChainStatusFlags.NoError))
                return false;

            var presented = certificate as X509Certificate2 ?? new X509Certificate2(certificate);
            if (_thumbprint != null)
            {
                if (string.Equals(presented.Thumbprint, _thumbprint, StringComparison.OrdinalIgnoreCase))
                    return true;
                // A back office started again writes a new certificate to the same file.
                if (_file == null || !File.Exists(_file))
                    return false;
                _thumbprint = Load(_file).Thumbprint;
                return string.Equals(presented.Thumbprint, _thumbprint, StringComparison.OrdinalIgnoreCase);
            }

            var host = RequestHost(sender);
            return host != null && IsLoopback(host);
        }

        static string RequestHost(object sender)
        {
            switch (sender)
            {
                case HttpWebRequest request: return request.RequestUri.Host;
                case HttpRequestMessage message: return message.RequestUri?.Host;
                case Uri uri: return uri.Host;
                default: return null;
            }
        }

        static bool IsLoopback(string host)
        {
            host = host.Trim('[', ']');
            if (string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase))
                return true;
            IPAddress address;
            return IPAddress.TryParse(host, out address) && IPAddress.IsLoopback(address);
        }
    }
}
