namespace Mobile.Core.Models
{
    /// <summary>
    /// Primary and Secondary are the wallet accounts on file; New is one entered for this order.
    /// </summary>
    public enum WalletType
    {
        Primary = 0,
        Secondary = 1,
        New = 2
    }

    public interface IWallet : IPaymentMethod
    {
        WalletType Type { get; }
        int WalletTypeID { get; }

        /// <summary>
        /// The wallet account (masked for an account on file).
        /// </summary>
        string WalletAccount { get; }
        string WalletDescription { get; }
    }

    public class Wallet : IWallet, IAutoOrderPaymentMethod
    {
        public Wallet()
        {
        }

        public Wallet(WalletType type)
        {
            Type = type;
        }

        public WalletType Type { get; set; }

        /// <summary>
        /// The wallet provider, as the back office numbers it.
        /// </summary>
        public int WalletTypeID { get; set; }
        public string WalletAccount { get; set; }
        public string WalletDescription { get; set; }
        public int[] AutoOrderIDs { get; set; }

        public PaymentMethodType PaymentMethodType
        {
            get
            {
                switch (Type)
                {
                    case WalletType.Secondary: return PaymentMethodType.SecondaryWallet;
                    case WalletType.New: return PaymentMethodType.NewWallet;
                    default: return PaymentMethodType.PrimaryWallet;
                }
            }
        }

        public AutoOrderPaymentType AutoOrderPaymentType
        {
            get { return Type == WalletType.Secondary ? AutoOrderPaymentType.SecondaryWalletAccount : AutoOrderPaymentType.PrimaryWalletAccount; }
        }

        public bool IsComplete
        {
            get { return !string.IsNullOrWhiteSpace(WalletAccount); }
        }

        public bool IsValid
        {
            get { return IsComplete; }
        }

        public override string ToString()
        {
            return string.IsNullOrWhiteSpace(WalletDescription) ? WalletAccount : WalletDescription;
        }

        /// <summary>
        /// A wallet slot from GetCustomerBilling. The caller sets Type. A missing slot gives an
        /// empty, incomplete wallet.
        /// </summary>
        public static explicit operator Wallet(TeltaLor.WebService.WalletAccountResponse response)
        {
            if (response == null)
                return new Wallet();

            return new Wallet
            {
                WalletTypeID = response.WalletType,
                WalletAccount = response.WalletAccountDisplay,
                WalletDescription = response.WalletTypeDescription
            };
        }
    }
}
