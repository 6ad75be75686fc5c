/*
 * Holds the bank account that commission deposits go to. It has fields for domestic routing
 * (routing number, bank address) and for international transfers (IBAN, SWIFT). DepositAccountType
 * is an enum from the TeltaLor.WebService namespace imported here.
 */
using TeltaLor.WebService;

namespace Mobile.Core.Models.PaymentMethods
{
    /// <summary>
    /// The bank account commissions are deposited to. BankAccountNumberDisplay is masked.
    /// </summary>
    public class DirectDeposit
    {
        public string NameOnAccount { get; set; }
        public string BankAccountNumberDisplay { get; set; }
        public string BankRoutingNumber { get; set; }
        public DepositAccountType DepositAccountType { get; set; }
        public string BankName { get; set; }
        public string BankAddress { get; set; }
        public string BankCity { get; set; }
        public string BankState { get; set; }
        public string BankZip { get; set; }
        public string BankCountry { get; set; }
        public string Iban { get; set; }
        public string SwiftCode { get; set; }
    }
}
