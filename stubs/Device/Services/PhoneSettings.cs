// Stands in for the phone's build configuration: the settings the host reads from the environment
// (back office address and certificate, the demo configuration's keys, where the phone keeps its
// database, contacts and photo).
using System;
using System.IO;

namespace Mobile.Stubs.Phone
{
    public sealed class PhoneSettings
    {
        /// <summary>SOLNENIA_API_URL: the back office's base address (default: the app's own).</summary>
        public string ApiUrl { get; set; }

        /// <summary>SOLNENIA_API_CERT: the back office's certificate (.cer/.pem file) or its SHA-1 thumbprint.</summary>
        public string ApiCertificate { get; set; }

        /// <summary>SOLNENIA_SILENT_LOGIN_KEY: the silent-login key, 16 characters.</summary>
        public string SilentLoginKey { get; set; }

        /// <summary>SOLNENIA_API_LOGIN, SOLNENIA_API_PASSWORD, SOLNENIA_API_COMPANY: the API credentials.</summary>
        public string ApiLogin { get; set; }
        public string ApiPassword { get; set; }
        public string ApiCompany { get; set; }

        /// <summary>SOLNENIA_DATA: the phone's app-data folder (default: Solnenia under the user's local app data).</summary>
        public string DataFolder { get; set; }

        /// <summary>SOLNENIA_DB: the SQLite file (default: solnenia.db3 in the data folder).</summary>
        public string DatabasePath { get; set; }

        /// <summary>SOLNENIA_CONTACTS: the address book, a JSON file (default: contacts.json beside the program).</summary>
        public string ContactsPath { get; set; }

        /// <summary>SOLNENIA_PHOTO: the image the camera and photo library answer (default: a generated picture).</summary>
        public string PhotoPath { get; set; }

        public static PhoneSettings FromEnvironment()
        {
            return new PhoneSettings
            {
                ApiUrl = Read("SOLNENIA_API_URL"),
                ApiCertificate = Read("SOLNENIA_API_CERT"),
                SilentLoginKey = Read("SOLNENIA_SILENT_LOGIN_KEY"),
                ApiLogin = Read("SOLNENIA_API_LOGIN"),
                ApiPassword = Read("SOLNENIA_API_PASSWORD"),
                ApiCompany = Read("SOLNENIA_API_COMPANY"),
                DataFolder = Read("SOLNENIA_DATA"),
                DatabasePath = Read("SOLNENIA_DB"),
                ContactsPath = Read("SOLNENIA_CONTACTS"),
                PhotoPath = Read("SOLNENIA_PHOTO"),
            };
        }

        static string Read(string name)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }

        internal string ResolvedDataFolder
        {
            get { return DataFolder ?? Platform.AppDataFolder; }
        }

        internal string ResolvedDatabasePath
        {
            get { return DatabasePath ?? Path.Combine(ResolvedDataFolder, "solnenia.db3"); }
        }

        internal string ResolvedContactsPath
        {
            get { return ContactsPath ?? Path.Combine(AppContext.BaseDirectory, "contacts.json"); }
        }
    }
}
