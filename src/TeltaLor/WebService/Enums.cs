namespace TeltaLor.WebService
{
    /// <summary>
    /// Which card slot on file a card is saved to. The values match the app's PaymentMethodType
    /// for the primary and secondary cards, which ManagePaymentMethodViewModel casts straight to
    /// this type.
    /// </summary>
    public enum AccountCreditCardType
    {
        Primary = 0,
        Secondary = 1
    }

    public enum BankAccountType
    {
        CheckingPersonal = 0,
        CheckingBusiness = 1,
        SavingsPersonal = 2,
        SavingsBusiness = 3
    }

    public enum DepositAccountType
    {
        Checking = 0,
        Saving = 1
    }

    public enum AccountWalletType
    {
        Primary = 0,
        Secondary = 1
    }

    /// <summary>
    /// How often an auto order runs. The numbers are the back office's frequency type IDs, the
    /// ones AutoOrderDetailView maps to labels.
    /// </summary>
    public enum FrequencyTypes
    {
        Weekly = 1,
        BiWeekly = 2,
        Monthly = 3,
        Quarterly = 4,
        SemiYearly = 5,
        Yearly = 6,
        BiMonthly = 7,
        EveryFourWeeks = 8,
        EverySixWeeks = 9,
        EveryEightWeeks = 10,
        EveryTwelveWeeks = 11
    }

    /// <summary>
    /// Order status IDs as the back office numbers them.
    /// </summary>
    public enum OrderStatusType
    {
        Incomplete = 0,
        Pending = 1,
        CCDeclined = 2,
        ACHDeclined = 3,
        Canceled = 4,
        CCPending = 5,
        ACHPending = 6,
        Accepted = 7,
        Printed = 8,
        Shipped = 9,
        PendingInventory = 10
    }

    /// <summary>
    /// None (the default) means the customer never had the subscription.
    /// </summary>
    public enum SubscriptionStatusType
    {
        None = 0,
        Active = 1,
        Expired = 2,
        Canceled = 3
    }
}
