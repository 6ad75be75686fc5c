using System.Linq;

namespace Mobile.Core.Models
{
    public enum AddressType
    {
        New = 0,
        Main = 1,
        Mail = 2,
        Other = 3
    }

    /// <summary>
    /// A postal address. AddressDisplay and CityStateZip are the two display lines; both are empty
    /// when their parts are.
    /// </summary>
    public class Address
    {
        public AddressType Type { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }

        /// <summary>
        /// Street lines joined with a space, e.g. "12 Main St Apt 4".
        /// </summary>
        public string AddressDisplay
        {
            get { return Join(" ", Address1, Address2); }
        }

        /// <summary>
        /// "City, State Zip", leaving out the missing parts, e.g. "Dallas, TX 75201".
        /// </summary>
        public string CityStateZip
        {
            get { return Join(", ", City, Join(" ", State, Zip)); }
        }

        /// <summary>
        /// Street, city, postal code and country are given.
        /// </summary>
        public virtual bool IsComplete
        {
            get
            {
                return !string.IsNullOrWhiteSpace(Address1)
                    && !string.IsNullOrWhiteSpace(City)
                    && !string.IsNullOrWhiteSpace(Zip)
                    && !string.IsNullOrWhiteSpace(Country);
            }
        }

        static string Join(string separator, params string[] parts)
        {
            return string.Join(separator, parts.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Trim()));
        }

        public override string ToString()
        {
            return Join(", ", AddressDisplay, CityStateZip, Country);
        }

        /// <summary>
        /// Copies the address lines and type of address; the recipient is kept.
        /// </summary>
        public void SetAddress(Address address)
        {
            if (address == null)
                return;

            Type = address.Type;
            Address1 = address.Address1;
            Address2 = address.Address2;
            City = address.City;
            State = address.State;
            Zip = address.Zip;
            Country = address.Country;
        }
    }

    /// <summary>
    /// An address with the person at it.
    /// </summary>
    public class Consumer : Address
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Company { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }

        public string FullName
        {
            get { return string.Join(" ", new[] { FirstName, LastName }.Where(p => !string.IsNullOrWhiteSpace(p))); }
        }
    }

    /// <summary>
    /// Where an order goes: a recipient and address. Complete when the address is and the
    /// recipient has a first and last name.
    /// </summary>
    public class ShippingAddress : Consumer
    {
        public ShippingAddress()
        {
        }

        public ShippingAddress(Address address)
        {
            SetAddress(address);
        }

        public override bool IsComplete
        {
            get
            {
                return base.IsComplete
                    && !string.IsNullOrWhiteSpace(FirstName)
                    && !string.IsNullOrWhiteSpace(LastName);
            }
        }
    }
}
