/*
 * Defines the XML-serialized messages for pricing orders, placing one-time and recurring orders,
 * and changing an order's status, each request paired with its response type. The parameterless
 * constructors set every array to empty and fill default status and date values. The constructors
 * in ModelConstructors call them with this() before copying in config, cart and address data, so
 * those defaults hold unless a caller sets the fields afterwards. The create and status requests
 * can also ride inside a TransactionalRequest.
 */
using System;
using System.Xml.Serialization;

namespace TeltaLor.WebService
{
    /// <summary>
    /// One order line: an item and how many of it.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class OrderDetailRequest
    {
        public string ItemCode { get; set; }
        /// <summary>
        /// Decimal. Requests built from a cart only carry positive values, because
        /// OrderDetails.From copies just the lines whose quantity is above zero.
        /// </summary>
        public decimal Quantity { get; set; }
    }

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class OrderDetailResponse
    {
        public string ItemCode { get; set; }
        public string Description { get; set; }
        public decimal Quantity { get; set; }
        public decimal PriceEach { get; set; }
        public decimal PriceTotal { get; set; }
        public decimal BusinessVolumeEach { get; set; }
        public decimal BusinessVolume { get; set; }
        public decimal CommissionableVolumeEach { get; set; }
        public decimal CommissionableVolume { get; set; }
    }

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class ShipMethodResponse
    {
        /// <summary>
        /// The value a caller can send back as ShipMethodID in a calculate or create request, to
        /// price or place the order with this method.
        /// </summary>
        public int ShipMethodID { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The price quoted for shipping with this method, listed beside its ID so the user can
        /// pick one.
        /// </summary>
        public decimal ShippingAmount { get; set; }
    }

    #region Calculate

    /// <summary>
    /// Prices a cart without placing it. With ReturnShipMethods set, the answer lists every ship
    /// method that serves the address, with its price.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class CalculateOrderRequest : ApiRequest
    {
        /// <summary>
        /// No constructor sets this, so it stays 0 unless the caller assigns it.
        /// </summary>
        public int CustomerID { get; set; }
        public int WarehouseID { get; set; }
        public int ShipMethodID { get; set; }
        public int PriceType { get; set; }
        public string CurrencyCode { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
        /// <summary>
        /// Lines are sent as ItemCode and Quantity only; prices come back in the response's
        /// Details.
        /// </summary>
        public OrderDetailRequest[] Details { get; set; }
        /// <summary>
        /// False unless set. The response's ShipMethods array starts empty, so it stays empty when
        /// the answer carries no methods.
        /// </summary>
        public bool ReturnShipMethods { get; set; }

        public CalculateOrderRequest()
        {
            // Starting empty rather than null means a request that is never given lines still has
            // a usable Details array.
            Details = new OrderDetailRequest[0];
        }
    }

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class CalculateOrderResponse : ApiResponse
    {
        public int ShipMethodID { get; set; }
        public decimal SubTotal { get; set; }
        public decimal ShippingTotal { get; set; }
        public decimal TaxTotal { get; set; }
        public decimal Total { get; set; }
        public decimal BusinessVolumeTotal { get; set; }
        public decimal CommissionableVolumeTotal { get; set; }
        public OrderDetailResponse[] Details { get; set; }
        public ShipMethodResponse[] ShipMethods { get; set; }

        public CalculateOrderResponse()
        {
            // Both arrays start empty, so callers can loop over them without a null check when the
            // answer leaves them out.
            Details = new OrderDetailResponse[0];
            ShipMethods = new ShipMethodResponse[0];
        }
    }

    #endregion

    #region Create

    /// <summary>
    /// Places an order shipped to the given recipient. In a TransactionalRequest a payment request
    /// that follows it (with OrderID 0) pays this order.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public partial class CreateOrderRequest : ApiRequest
    {
        /// <summary>
        /// Neither constructor fills this; the caller must set it after building the request from
        /// the cart.
        /// </summary>
        public int CustomerID { get; set; }
        public OrderStatusType OrderStatus { get; set; }
        /// <summary>
        /// Set from the local clock in the parameterless constructor, which the cart constructor
        /// runs first, so it is the time the request object was built.
        /// </summary>
        public DateTime OrderDate { get; set; }
        public string CurrencyCode { get; set; }
        public int WarehouseID { get; set; }
        public int ShipMethodID { get; set; }
        public int PriceType { get; set; }
        /// <summary>
        /// Copied from config.LanguageID. CreateAutoOrderRequest has no such field.
        /// </summary>
        public int LanguageID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Company { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        /// <summary>
        /// Not filled by either constructor, so it stays null unless set.
        /// </summary>
        public string Notes { get; set; }
        public OrderDetailRequest[] Details { get; set; }

        public CreateOrderRequest()
        {
            // Incomplete is 0, the first OrderStatusType value. It is the status the order gets
            // unless the caller picks another.
            OrderStatus = OrderStatusType.Incomplete;
            OrderDate = DateTime.Now;
            Details = new OrderDetailRequest[0];
        }
    }

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class CreateOrderResponse : ApiResponse
    {
        /// <summary>
        /// The new order's ID, which a later ChangeOrderStatusRequest needs in its OrderID.
        /// </summary>
        public int OrderID { get; set; }
        public decimal SubTotal { get; set; }
        public decimal ShippingTotal { get; set; }
        public decimal TaxTotal { get; set; }
        public decimal Total { get; set; }
        public decimal BusinessVolumeTotal { get; set; }
        public decimal CommissionableVolumeTotal { get; set; }
    }

    /// <summary>
    /// Sets up a recurring order that first runs on StartDate and then every Frequency. In a
    /// TransactionalRequest a payment request that follows it pays its runs.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public partial class CreateAutoOrderRequest : ApiRequest
    {
        public int CustomerID { get; set; }
        /// <summary>
        /// Defaults to Monthly (3) in the constructor; the cart constructor leaves it unchanged.
        /// </summary>
        public FrequencyTypes Frequency { get; set; }
        /// <summary>
        /// DateTime.Today, the local date at midnight, so by default the first run falls on the day
        /// the request was built.
        /// </summary>
        public DateTime StartDate { get; set; }
        public string CurrencyCode { get; set; }
        public int WarehouseID { get; set; }
        public int ShipMethodID { get; set; }
        public int PriceType { get; set; }
        /// <summary>
        /// Not set by either constructor.
        /// </summary>
        public string Description { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Company { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public OrderDetailRequest[] Details { get; set; }

        public CreateAutoOrderRequest()
        {
            Frequency = FrequencyTypes.Monthly;
            StartDate = DateTime.Today;
            Details = new OrderDetailRequest[0];
        }
    }

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class CreateAutoOrderResponse : ApiResponse
    {
        /// <summary>
        /// The ID of the new recurring order, as opposed to the OrderID of a one-time order.
        /// </summary>
        public int AutoOrderID { get; set; }
        public decimal SubTotal { get; set; }
        public decimal ShippingTotal { get; set; }
        public decimal TaxTotal { get; set; }
        public decimal Total { get; set; }
        public decimal BusinessVolumeTotal { get; set; }
        public decimal CommissionableVolumeTotal { get; set; }
    }

    #endregion

    #region Status

    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class ChangeOrderStatusRequest : ApiRequest
    {
        /// <summary>
        /// The order whose status changes, for example the OrderID from an earlier
        /// CreateOrderResponse.
        /// </summary>
        public int OrderID { get; set; }
        public OrderStatusType OrderStatus { get; set; }
    }

    /// <summary>
    /// Carries no fields beyond those inherited from ApiResponse.
    /// </summary>
    [XmlType(Namespace = XmlNamespaces.SolneniaApi)]
    public class ChangeOrderStatusResponse : ApiResponse
    {
    }

    #endregion
}
