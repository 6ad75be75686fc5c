// Back-office stand-in: its settings. Each comes from an environment variable, with a default:
//   SOLNENIA_API_LOGIN / SOLNENIA_API_PASSWORD / SOLNENIA_API_COMPANY: the API credentials every
//     SOAP header and OData request must carry (default MobileAPI / StandInApiPassword / SampleCompany).
//   SOLNENIA_API_CERT: where the public certificate is written (default backoffice-cert.pem beside
//     the seed, or in the temp folder when that is not writable).
//   SOLNENIA_API_URL: the address to listen on when no port is given (loopback only; default
//     https://127.0.0.1:5443).
//   SOLNENIA_BACKOFFICE_SEED: the seed file (default seed.json beside the program).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BackOffice
{
    public sealed class BackOfficeSettings
    {
        public const string DefaultLoginName = "MobileAPI";
        public const string DefaultPassword = "StandInApiPassword";
        public const string DefaultCompany = "SampleCompany";
        public const int DefaultPort = 5443;

        public string ApiLoginName { get; set; }
        public string ApiPassword { get; set; }
        public string ApiCompany { get; set; }
        public string SeedPath { get; set; }
        public string CertificatePath { get; set; }
        /// <summary>Loopback port to listen on; 0 picks a free one.</summary>
        public int Port { get; set; }
        /// <summary>Also listen on ::1 (only with a fixed port).</summary>
        public bool ListenOnLocalhostName { get; set; }

        public static BackOfficeSettings FromEnvironment()
        {
            var s = new BackOfficeSettings
            {
                ApiLoginName = Env("SOLNENIA_API_LOGIN") ?? DefaultLoginName,
                ApiPassword = Env("SOLNENIA_API_PASSWORD") ?? DefaultPassword,
                ApiCompany = Env("SOLNENIA_API_COMPANY") ?? DefaultCompany,
                SeedPath = Env("SOLNENIA_BACKOFFICE_SEED") ?? Path.Combine(AppContext.BaseDirectory, "seed.json"),
                Port = DefaultPort
            };
            // The phone's setting names the back office's address; when it is a loopback address
            // the stand-in listens on its port. Any other address is not the stand-in's to take.
            var url = Env("SOLNENIA_API_URL");
            Uri uri;
            if (url != null && Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.IsLoopback) s.UseUrl(url);
            s.CertificatePath = Env("SOLNENIA_API_CERT");
            return s;
        }

        /// <summary>Takes the port of a loopback address such as https://127.0.0.1:5443 or https://localhost:5443.</summary>
        public void UseUrl(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url.Split(';')[0].Trim(), UriKind.Absolute, out uri))
                throw new ArgumentException("Not an address: " + url);
            if (!uri.IsLoopback)
                throw new ArgumentException("The back-office stand-in listens on loopback only, not on " + uri.Host + ".");
            Port = uri.Port;
            ListenOnLocalhostName = uri.Host == "localhost" && Port != 0;
        }

        /// <summary>The certificate file: the setting, else beside the seed, else in the temp folder.</summary>
        public string ResolveCertificatePath()
        {
            if (!string.IsNullOrEmpty(CertificatePath)) return CertificatePath;
            var dir = Path.GetDirectoryName(Path.GetFullPath(SeedPath));
            if (dir != null && IsWritable(dir)) return Path.Combine(dir, "backoffice-cert.pem");
            return Path.Combine(Path.GetTempPath(), "backoffice-cert.pem");
        }

        static bool IsWritable(string dir)
        {
            try
            {
                var probe = Path.Combine(dir, ".backoffice-write-probe-" + Guid.NewGuid().ToString("N"));
                File.WriteAllText(probe, "");
                File.Delete(probe);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Checks API credentials: names without case, the password exactly and in constant time.</summary>
        public bool CredentialsMatch(string loginName, string password, string company)
        {
            bool nameOk = string.Equals(loginName ?? "", ApiLoginName ?? "", StringComparison.OrdinalIgnoreCase);
            bool companyOk = string.Equals(company ?? "", ApiCompany ?? "", StringComparison.OrdinalIgnoreCase);
            bool passwordOk = CryptographicOperations.FixedTimeEquals(
                SHA256.HashData(Encoding.UTF8.GetBytes(password ?? "")),
                SHA256.HashData(Encoding.UTF8.GetBytes(ApiPassword ?? "")));
            return nameOk && companyOk && passwordOk;
        }

        /// <summary>
        /// An Authorization header of Basic authentication with the API credentials: user "LoginName" or
        /// "LoginName@Company" (also "Company\LoginName"), password the API password. The company, where
        /// given, must match.
        /// </summary>
        public bool BasicAuthorizationMatches(string header)
        {
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return false;
            string decoded;
            try { decoded = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())); }
            catch (FormatException) { return false; }
            var colon = decoded.IndexOf(':');
            if (colon < 0) return false;
            var user = decoded.Substring(0, colon);
            var password = decoded.Substring(colon + 1);
            string company = null;
            var at = user.LastIndexOf('@');
            var slash = user.IndexOf('\\');
            if (at >= 0) { company = user.Substring(at + 1); user = user.Substring(0, at); }
            else if (slash >= 0) { company = user.Substring(0, slash); user = user.Substring(slash + 1); }
            return CredentialsMatch(user, password, company ?? ApiCompany);
        }

        static string Env(string name)
        {
            var v = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(v) ? null : v;
        }
    }
}
