// Stands in for the phone's address book (the platform's IContactService): the contacts are read
// from a JSON file, at the SOLNENIA_CONTACTS setting or contacts.json beside the program.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Mobile.Core.Services.Contacts;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Mobile.Stubs.Phone
{
    public sealed class ContactService : IContactService
    {
        bool _asked;

        public ContactService(string path)
        {
            Path = path;
        }

        /// <summary>The JSON file: an array of contacts as Mobile.Core.Services.Contacts.Contact, phone types by name.</summary>
        public string Path { get; }

        /// <summary>The stand-in phone's user grants access; the phone asks once.</summary>
        public Task<bool> RequestPermission()
        {
            if (!_asked)
            {
                _asked = true;
                Platform.Print("[phone] contacts access granted");
            }
            return Task.FromResult(true);
        }

        public IEnumerable<Contact> GetContacts()
        {
            if (!File.Exists(Path))
            {
                Platform.Print("[phone] no address book at " + Path);
                return Enumerable.Empty<Contact>();
            }
            var settings = new JsonSerializerSettings();
            settings.Converters.Add(new StringEnumConverter());
            var contacts = JsonConvert.DeserializeObject<List<Contact>>(File.ReadAllText(Path), settings) ?? new List<Contact>();
            foreach (var contact in contacts)
            {
                // The lists are never null, as the model promises.
                contact.Phones = contact.Phones ?? new List<ContactPhone>();
                contact.Addresses = contact.Addresses ?? new List<ContactAddress>();
                contact.Organizations = contact.Organizations ?? new List<ContactOrganization>();
                contact.Emails = contact.Emails ?? new List<ContactEmail>();
                contact.Notes = contact.Notes ?? new List<ContactNote>();
                if (string.IsNullOrEmpty(contact.DisplayName))
                    contact.DisplayName = string.Join(" ", new[] { contact.FirstName, contact.LastName }.Where(n => !string.IsNullOrWhiteSpace(n)));
            }
            return contacts;
        }
    }
}
