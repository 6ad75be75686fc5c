using System;

namespace Mobile.Core.Models
{
    /// <summary>
    /// An auto order as the auto-order list shows it.
    /// </summary>
    public class AutoOrderSummary
    {
        public int AutoOrderID { get; set; }
        public string AutoOrderDescription { get; set; }
        public int FrequencyTypeID { get; set; }
        public AutoOrderFrequencyType FrequencyType { get; set; }
        public DateTime? NextRunDate { get; set; }
        public decimal Total { get; set; }
        public int DetailCount { get; set; }
    }

    public class AutoOrderFrequencyType
    {
        public int AutoOrderFrequencyTypeID { get; set; }
        public string AutoOrderFrequencyTypeDescription { get; set; }
    }

    /// <summary>
    /// A recurring order. FrequencyTypeID uses the back office's frequency type IDs
    /// (TeltaLor.WebService.FrequencyTypes).
    /// </summary>
    public class AutoOrder
    {
        public AutoOrder()
        {
            Details = new AutoOrderDetail[0];
        }

        public int AutoOrderID { get; set; }
        public int CustomerID { get; set; }
        public string AutoOrderDescription { get; set; }
        public int AutoOrderStatusID { get; set; }

        /// <summary>
        /// Which payment method on file it is charged to (AutoOrderPaymentType).
        /// </summary>
        public int AutoOrderPaymentTypeID { get; set; }
        public int FrequencyTypeID { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? LastRunDate { get; set; }
        public DateTime? NextRunDate { get; set; }
        public string CurrencyCode { get; set; }
        public int ShipMethodID { get; set; }
        public decimal SubTotal { get; set; }
        public decimal ShippingTotal { get; set; }
        public decimal TaxTotal { get; set; }
        public decimal Total { get; set; }
        public decimal BusinessVolumeTotal { get; set; }
        public decimal CommissionableVolumeTotal { get; set; }
        public AutoOrderDetail[] Details { get; set; }

        /// <summary>
        /// The payment method on file the auto order is charged to, or null.
        /// </summary>
        public IAutoOrderPaymentMethod PaymentMethod { get; set; }
        public Consumer Recipient { get; set; }
    }

    public class AutoOrderDetail
    {
        public int ItemID { get; set; }
        public string ItemCode { get; set; }
        public string ItemDescription { get; set; }
        public string ImageUrl { get; set; }
        public decimal Quantity { get; set; }
        public decimal PriceEach { get; set; }
        public decimal PriceTotal { get; set; }
        public decimal BusinessVolumeTotal { get; set; }
        public decimal CommissionableVolumeTotal { get; set; }
    }
}
