// Back-office stand-in: its HTTPS certificate. Self-signed, made at start for CN=localhost with the
// names localhost and 127.0.0.1 (and ::1); the public part is written to a file so the phone
// stand-in can trust exactly this certificate. One certificate serves every server started in the
// same process.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace BackOffice
{
    public static class Certificates
    {
        static readonly object Gate = new object();
        static X509Certificate2 _current;

        public static X509Certificate2 Current
        {
            get
            {
                lock (Gate)
                {
                    return _current ?? (_current = Create());
                }
            }
        }

        static X509Certificate2 Create()
        {
            using (var key = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var names = new SubjectAlternativeNameBuilder();
                names.AddDnsName("localhost");
                names.AddIpAddress(IPAddress.Loopback);
                names.AddIpAddress(IPAddress.IPv6Loopback);
                request.CertificateExtensions.Add(names.Build());
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));

                var now = DateTimeOffset.UtcNow;
                using (var cert = request.CreateSelfSigned(now.AddDays(-1), now.AddYears(1)))
                {
                    // Round-trip through PKCS#12 so the private key is usable by the TLS stack on every platform.
                    return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pkcs12), null);
                }
            }
        }

        /// <summary>Writes the public certificate (PEM) to path and returns the full path.</summary>
        public static string WritePublic(X509Certificate2 certificate, string path)
        {
            var full = Path.GetFullPath(path);
            var dir = Path.GetDirectoryName(full);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            var temp = full + "." + Guid.NewGuid().ToString("N") + ".tmp";
            File.WriteAllText(temp, certificate.ExportCertificatePem() + "\n");
            File.Move(temp, full, overwrite: true);
            return full;
        }
    }
}
