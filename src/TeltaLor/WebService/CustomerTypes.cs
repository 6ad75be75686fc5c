/*
 * Defines the XML request and response shapes for signing in, finding and updating customers,
 * reading and saving a customer's replicated site, paging through a customer's wall and reading
 * one subscription's state. Reads pair a Get request, mostly keyed by CustomerID, with a response;
 * writes send an Update or Set request whose response adds nothing to the base Result, so success
 * is read from Result alone. In both write requests every field except CustomerID is a string,
 * which is what lets each one be left null.
 */
using System;
using System.Xml.Serialization;

namespace TeltaLor.WebService
{
    #region Authentication

    /// <summary>
    /// Checks a customer's login name and password. A wrong pair answers Result.Status Failure.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class AuthenticateCustomerRequest : ApiRequest
    {
        public string LoginName { get; set; }
        public string Password { get; set; }
    }

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class AuthenticateCustomerResponse : ApiResponse
    {
        /// <summary>
        /// In an answer without these elements, such as a Failure, CustomerID stays 0 and both
        /// names stay null.
        /// </summary>
        public int CustomerID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }

    #endregion

    #region Customers

    /// <summary>
    /// Finds customers by ID or by login name (whichever is set; CustomerID 0 means unset).
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class GetCustomersRequest : ApiRequest
    {
        public int CustomerID { get; set; }
        public string LoginName { get; set; }
    }

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class GetCustomersResponse : ApiResponse
    {
        public CustomerResponse[] Customers { get; set; }
        /// <summary>
        /// A separate int sent by the server; this type does not derive it from Customers.Length.
        /// </summary>
        public int RecordCount { get; set; }

        public GetCustomersResponse()
        {
            // Empty when no customer matches and the answer omits the list.
            Customers = new CustomerResponse[0];
        }
    }

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class CustomerResponse
    {
        public int CustomerID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Company { get; set; }
        /// <summary>
        /// CustomerType comes with CustomerTypeDescription as text, but CustomerStatus has no
        /// description field.
        /// </summary>
        public int CustomerType { get; set; }
        public string CustomerTypeDescription { get; set; }
        public int CustomerStatus { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Phone2 { get; set; }
        public string MobilePhone { get; set; }
        /// <summary>
        /// Three address blocks, Main, Mail and Other, each with two lines, city, state, zip and
        /// country; UpdateCustomerRequest uses the same blocks under the same names.
        /// </summary>
        public string MainAddress1 { get; set; }
        public string MainAddress2 { get; set; }
        public string MainCity { get; set; }
        public string MainState { get; set; }
        public string MainZip { get; set; }
        public string MainCountry { get; set; }
        public string MailAddress1 { get; set; }
        public string MailAddress2 { get; set; }
        public string MailCity { get; set; }
        public string MailState { get; set; }
        public string MailZip { get; set; }
        public string MailCountry { get; set; }
        public string OtherAddress1 { get; set; }
        public string OtherAddress2 { get; set; }
        public string OtherCity { get; set; }
        public string OtherState { get; set; }
        public string OtherZip { get; set; }
        public string OtherCountry { get; set; }
        public string LoginName { get; set; }
        /// <summary>
        /// EnrollerID and SponsorID are two separate customer IDs.
        /// </summary>
        public int EnrollerID { get; set; }
        public int SponsorID { get; set; }
        public int RankID { get; set; }
        public string RankDescription { get; set; }
        public int LanguageID { get; set; }
        public string CurrencyCode { get; set; }
        public int DefaultWarehouseID { get; set; }
        public int PriceType { get; set; }
        public string PayableToName { get; set; }
        public int PayableType { get; set; }
        /// <summary>
        /// Plain DateTime values, so a date missing from the XML reads as DateTime.MinValue rather
        /// than null.
        /// </summary>
        public DateTime CreatedDate { get; set; }
        public DateTime BirthDate { get; set; }
    }

    /// <summary>
    /// Changes the customer's fields that are set: a null field is left as it is, an empty string
    /// clears it (that is how an address is removed).
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class UpdateCustomerRequest : ApiRequest
    {
        /// <summary>
        /// The only value-type field, so it is always written and chooses the customer being
        /// changed.
        /// </summary>
        public int CustomerID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Company { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Phone2 { get; set; }
        public string MobilePhone { get; set; }
        public string MainAddress1 { get; set; }
        public string MainAddress2 { get; set; }
        public string MainCity { get; set; }
        public string MainState { get; set; }
        public string MainZip { get; set; }
        public string MainCountry { get; set; }
        public string MailAddress1 { get; set; }
        public string MailAddress2 { get; set; }
        public string MailCity { get; set; }
        public string MailState { get; set; }
        public string MailZip { get; set; }
        public string MailCountry { get; set; }
        public string OtherAddress1 { get; set; }
        public string OtherAddress2 { get; set; }
        public string OtherCity { get; set; }
        public string OtherState { get; set; }
        public string OtherZip { get; set; }
        public string OtherCountry { get; set; }
        public string PayableToName { get; set; }
        /// <summary>
        /// Null keeps the current password; CustomerResponse has no password field, and this
        /// request has no LoginName, so the login name cannot be changed through it.
        /// </summary>
        public string LoginPassword { get; set; }
    }

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class UpdateCustomerResponse : ApiResponse
    {
    }

    #endregion

    #region Customer Site

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class GetCustomerSiteRequest : ApiRequest
    {
        public int CustomerID { get; set; }
    }

    /// <summary>
    /// The customer's replicated web site: its alias and the contact details it shows.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class GetCustomerSiteResponse : ApiResponse
    {
        public int CustomerID { get; set; }
        /// <summary>
        /// WebAlias, Fax and Notes1 appear here but not in CustomerResponse, and the address fields
        /// have no Main, Mail or Other prefix.
        /// </summary>
        public string WebAlias { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Company { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Phone2 { get; set; }
        public string Fax { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
        public string Notes1 { get; set; }
    }

    /// <summary>
    /// Saves the site's fields that are set (null: unchanged).
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class SetCustomerSiteRequest : ApiRequest
    {
        public int CustomerID { get; set; }
        /// <summary>
        /// Fields match GetCustomerSiteResponse one for one, so a site read from there can be
        /// copied across, with the fields that should stay unchanged left null.
        /// </summary>
        public string WebAlias { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Company { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Phone2 { get; set; }
        public string Fax { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
        public string Notes1 { get; set; }
    }

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class SetCustomerSiteResponse : ApiResponse
    {
    }

    #endregion

    #region Customer Wall

    /// <summary>
    /// The newest wall entries of a customer, at most BatchSize of them, and only those before
    /// StartDate when it is set (for paging back).
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class GetCustomerWallRequest : ApiRequest
    {
        public int CustomerID { get; set; }
        /// <summary>
        /// An int with no default set in this type, so leaving it unset sends 0.
        /// </summary>
        public int BatchSize { get; set; }
        /// <summary>
        /// To page back, pass the EntryDate of the oldest entry already shown; the next answer then
        /// starts below it.
        /// </summary>
        public DateTime? StartDate { get; set; }
    }

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class GetCustomerWallResponse : ApiResponse
    {
        public CustomerWallItemResponse[] CustomerWallItems { get; set; }

        public GetCustomerWallResponse()
        {
            // Empty when the wall has no entries, or none older than StartDate.
            CustomerWallItems = new CustomerWallItemResponse[0];
        }
    }

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class CustomerWallItemResponse
    {
        public int CustomerWallItemID { get; set; }
        public int CustomerID { get; set; }
        public DateTime EntryDate { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Field1, Field2 and Field3 are untyped strings that this type does not interpret.
        /// </summary>
        public string Field1 { get; set; }
        public string Field2 { get; set; }
        public string Field3 { get; set; }
    }

    #endregion

    #region Subscriptions

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class GetSubscriptionRequest : ApiRequest
    {
        public int CustomerID { get; set; }
        /// <summary>
        /// Both IDs are ints and are always written, 0 when unset.
        /// </summary>
        public int SubscriptionID { get; set; }
    }

    /// <summary>
    /// The customer's state for one subscription. A customer who never had it answers Status
    /// None with no dates.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class GetSubscriptionResponse : ApiResponse
    {
        public int SubscriptionID { get; set; }
        public SubscriptionStatusType Status { get; set; }
        /// <summary>
        /// Nullable, so a status that comes with no dates reads as null here rather than
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? StartDate { get; set; }
        public DateTime? ExpireDate { get; set; }
    }

    #endregion
}
