/*
 * Data shapes for the order screens: a back-office-priced cart with the ship methods it may use,
 * list and full views of an order with its lines and payments, and the back-office payment type
 * IDs. CalculatedOrder and Order start their arrays empty rather than null. Payment.PaymentTypeID
 * can be checked against the PaymentTypes constants.
 */
using System;

namespace Mobile.Core.Models
{
    /// <summary>
    /// A cart priced by the back office, with the ship methods the address allows.
    /// </summary>
    public class CalculatedOrder
    {
        public CalculatedOrder()
        {
            // Starting with an empty array means a freshly built CalculatedOrder can be enumerated
            // without a null check. Anything that later sets ShipMethods may still store null.
            ShipMethods = new ShipMethod[0];
        }

        /// <summary>
        /// The selected method's ID. It is a separate value from the ShipMethods list, and nothing
        /// here ties the two together.
        /// </summary>
        public int ShipMethodID { get; set; }
        public ShipMethod[] ShipMethods { get; set; }
        public decimal SubTotal { get; set; }
        public decimal ShippingTotal { get; set; }
        public decimal TaxTotal { get; set; }
        public decimal Total { get; set; }
        public decimal BusinessVolumeTotal { get; set; }
        public decimal CommissionableVolumeTotal { get; set; }
    }

    public class ShipMethod
    {
        public int ShipMethodID { get; set; }
        public string ShipMethodDescription { get; set; }
        /// <summary>
        /// The shipping price for this one method, so the options can be shown side by side before
        /// one is chosen.
        /// </summary>
        public decimal ShippingTotal { get; set; }
    }

    /// <summary>
    /// An order as the order list shows it.
    /// </summary>
    public class OrderSummary
    {
        public int OrderID { get; set; }
        public DateTime OrderDate { get; set; }
        public int OrderStatusID { get; set; }
        /// <summary>
        /// The status is held both as a plain ID and as an object. The object is never filled in
        /// here, so it stays null unless something sets it.
        /// </summary>
        public OrderStatus OrderStatus { get; set; }
        public decimal Total { get; set; }
        public int DetailCount { get; set; }
    }

    public class OrderStatus
    {
        public int OrderStatusID { get; set; }
        public string OrderStatusDescription { get; set; }
    }

    public class Order
    {
        public Order()
        {
            // Details and Payments start empty, so a new Order can be looped over safely. Both can
            // still be replaced, including with null.
            Details = new OrderDetail[0];
            Payments = new Payment[0];
        }

        public int OrderID { get; set; }
        public int CustomerID { get; set; }
        public DateTime OrderDate { get; set; }
        public int OrderStatusID { get; set; }
        public OrderStatus OrderStatus { get; set; }
        public string CurrencyCode { get; set; }
        public int ShipMethodID { get; set; }
        public decimal SubTotal { get; set; }
        public decimal ShippingTotal { get; set; }
        public decimal TaxTotal { get; set; }
        public decimal Total { get; set; }
        public decimal BusinessVolumeTotal { get; set; }
        public decimal CommissionableVolumeTotal { get; set; }
        public OrderDetail[] Details { get; set; }
        public Payment[] Payments { get; set; }
        public Consumer Recipient { get; set; }
    }

    public class OrderDetail
    {
        public int ItemID { get; set; }
        public string ItemCode { get; set; }
        public string ItemDescription { get; set; }
        public string ImageUrl { get; set; }
        /// <summary>
        /// Quantity is a decimal, not an int, so partial quantities can be stored.
        /// </summary>
        public decimal Quantity { get; set; }
        public decimal PriceEach { get; set; }
        public decimal PriceTotal { get; set; }
        public decimal BusinessVolumeTotal { get; set; }
        public decimal CommissionableVolumeTotal { get; set; }
    }

    /// <summary>
    /// A payment on an order. CreditCardNumber is the masked number (last digits) for card
    /// payments.
    /// </summary>
    public class Payment
    {
        public int PaymentID { get; set; }
        public int PaymentTypeID { get; set; }
        public OrderPaymentType PaymentType { get; set; }
        public DateTime PaymentDate { get; set; }
        public decimal Amount { get; set; }
        public string CreditCardNumber { get; set; }
    }

    public class OrderPaymentType
    {
        public int PaymentTypeID { get; set; }
        public string PaymentTypeDescription { get; set; }
    }

    /// <summary>
    /// Payment type IDs as the back office numbers them.
    /// </summary>
    public static class PaymentTypes
    {
        /// <summary>
        /// These are the values to compare with Payment.PaymentTypeID or
        /// OrderPaymentType.PaymentTypeID.
        /// </summary>
        public const int Cash = 1;
        public const int Card = 2;
        public const int Check = 3;
        public const int Credit = 4;
    }
}
