/*
 * Holds a back-office customer record: its type, status, rank, enroller and sponsor as IDs with
 * optional linked objects, and three address slots. Addresses and CompleteAddresses build a new
 * list from those slots on each read, so adding to or removing from a returned list leaves the
 * customer unchanged, while editing an Address in it edits the slot itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mobile.Core.Models
{
    /// <summary>
    /// A customer record from the back office. Enroller and Sponsor are filled only when asked
    /// for (GetCustomerAsync includeEnroller/includeSponsor).
    /// </summary>
    public class Customer
    {
        public Customer()
        {
            // Each slot starts as an empty Address tagged with its type, so a new customer has
            // three Addresses and no CompleteAddresses until fields are filled.
            MainAddress = new Address { Type = AddressType.Main };
            MailingAddress = new Address { Type = AddressType.Mail };
            OtherAddress = new Address { Type = AddressType.Other };
        }

        public int CustomerID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Company { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Phone2 { get; set; }
        public string MobilePhone { get; set; }
        public string LoginName { get; set; }
        public string WebAlias { get; set; }
        public int LanguageID { get; set; }
        public string CurrencyCode { get; set; }
        public DateTime CreatedDate { get; set; }

        public int CustomerTypeID { get; set; }
        public CustomerType CustomerType { get; set; }
        public int CustomerStatusID { get; set; }
        public CustomerStatus CustomerStatus { get; set; }

        public int? EnrollerID { get; set; }
        public Customer Enroller { get; set; }
        public int? SponsorID { get; set; }
        public Customer Sponsor { get; set; }

        public int RankID { get; set; }
        public Rank Rank { get; set; }

        /// <summary>
        /// Who commission checks are made out to.
        /// </summary>
        public string PayableToName { get; set; }
        public int PayableTypeID { get; set; }

        public Address MainAddress { get; set; }
        public Address MailingAddress { get; set; }
        public Address OtherAddress { get; set; }

        public string FullName
        {
            // Joins only the non-blank name parts, e.g. FirstName "Jo" with a blank LastName gives
            // "Jo" with no trailing space.
            get { return string.Join(" ", new[] { FirstName, LastName }.Where(p => !string.IsNullOrWhiteSpace(p))); }
        }

        /// <summary>
        /// The three address slots (main, mailing, other), including empty ones.
        /// </summary>
        public List<Address> Addresses
        {
            // Slots set to null are dropped, so the list can be shorter than three.
            get { return new[] { MainAddress, MailingAddress, OtherAddress }.Where(a => a != null).ToList(); }
        }

        /// <summary>
        /// The address slots that hold a complete address.
        /// </summary>
        public List<Address> CompleteAddresses
        {
            // Relies on Address.IsComplete, so a slot counts once street, city, postal code and
            // country are non-blank; State and Address2 are not required.
            get { return Addresses.Where(a => a.IsComplete).ToList(); }
        }
    }

    public class CustomerType
    {
        public int CustomerTypeID { get; set; }
        public string CustomerTypeDescription { get; set; }
    }

    public class CustomerStatus
    {
        public int CustomerStatusID { get; set; }
        public string CustomerStatusDescription { get; set; }
    }
}
