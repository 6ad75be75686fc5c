/*
 * Plain data for one address-book entry: a Contact holds name fields and five lists of phones,
 * addresses, organizations, emails and notes, each started empty when the object is created. The
 * entry types only hold strings, apart from ContactPhone's type.
 */
using System.Collections.Generic;

namespace Mobile.Core.Services.Contacts
{
    /// <summary>
    /// One address-book entry. The lists are never null.
    /// </summary>
    public class Contact
    {
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// The lists start empty, so code can add to or loop over them at once without a null
        /// check.
        /// </summary>
        public List<ContactPhone> Phones { get; set; } = new List<ContactPhone>();
        public List<ContactAddress> Addresses { get; set; } = new List<ContactAddress>();
        public List<ContactOrganization> Organizations { get; set; } = new List<ContactOrganization>();
        public List<ContactEmail> Emails { get; set; } = new List<ContactEmail>();
        public List<ContactNote> Notes { get; set; } = new List<ContactNote>();
    }

    public enum PhoneType
    {
        Home,
        Work,
        Mobile,
        Other
    }

    public class ContactPhone
    {
        /// <summary>
        /// When not set, Type is Home, the enum's first member.
        /// </summary>
        public PhoneType Type { get; set; }
        public string Number { get; set; }
    }

    public class ContactAddress
    {
        public string StreetAddress { get; set; }
        public string City { get; set; }
        public string Region { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
    }

    public class ContactOrganization
    {
        public string Name { get; set; }
    }

    public class ContactEmail
    {
        public string Address { get; set; }
    }

    public class ContactNote
    {
        public string Contents { get; set; }
    }
}
