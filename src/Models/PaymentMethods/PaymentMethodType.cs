namespace Mobile.Core.Models
{
    /// <summary>
    /// The payment slots a customer can pay with. PrimaryCreditCard and SecondaryCreditCard have
    /// the values of TeltaLor.WebService.AccountCreditCardType, which callers cast to.
    /// </summary>
    public enum PaymentMethodType
    {
        PrimaryCreditCard = 0,
        SecondaryCreditCard = 1,
        NewCreditCard = 2,
        PrimaryBankAccount = 3,
        NewBankAccount = 4,
        PrimaryWallet = 5,
        SecondaryWallet = 6,
        NewWallet = 7
    }

    /// <summary>
    /// The payment an auto order is charged to, by its back-office ID (AutoOrderPaymentTypeID).
    /// </summary>
    public enum AutoOrderPaymentType
    {
        PrimaryCreditCard = 1,
        SecondaryCreditCard = 2,
        CheckingAccount = 3,
        PrimaryWalletAccount = 4,
        SecondaryWalletAccount = 5
    }

    /// <summary>
    /// A payment method on file that auto orders can be charged to. AutoOrderIDs are the active
    /// auto orders charged to it.
    /// </summary>
    public interface IAutoOrderPaymentMethod : IPaymentMethod
    {
        AutoOrderPaymentType AutoOrderPaymentType { get; }
        int[] AutoOrderIDs { get; set; }
    }
}
