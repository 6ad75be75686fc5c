using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mobile.Core.Services.Contacts
{
    /// <summary>
    /// The phone's address book. RequestPermission asks the user once and answers whether the
    /// app may read contacts; GetContacts reads them all.
    /// </summary>
    public interface IContactService
    {
        Task<bool> RequestPermission();
        IEnumerable<Contact> GetContacts();
    }
}
