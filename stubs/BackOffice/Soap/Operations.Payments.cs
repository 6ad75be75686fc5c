// Back-office stand-in: the payment operations. A charge pays an order (OrderID, or 0 for the order
// created earlier in the same transaction) up to MaxAmount (0: the whole balance), is stored as a
// payment, and marks the order Accepted once it is paid in full. After a CreateAutoOrderRequest in
// the same transaction, an on-file payment request sets how the auto order's runs are paid. Cards
// must carry a token from the payment service and not be expired; bank debits need a valid routing
// number.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using TeltaLor.WebService;

namespace BackOffice.Soap
{
    public sealed partial class Operations
    {
        const int PaymentTypeCard = 2, PaymentTypeCheck = 3, PaymentTypeWallet = 5;

        /// <summary>True when this payment request belongs to the auto order just created in the transaction.</summary>
        bool ForNewAutoOrder(int orderID)
        {
            return orderID == 0 && _transaction != null && _transaction.LastCreated == "autoorder";
        }

        JObject TargetOrder(int orderID)
        {
            if (orderID == 0)
            {
                if (_transaction == null || _transaction.LastOrderID == 0)
                    throw new ApiFault("Invalid request", "OrderID is required (0 names the order created earlier in the same transaction).");
                orderID = _transaction.LastOrderID;
            }
            return RequireOrder(orderID);
        }

        /// <summary>Stores a payment against an order and returns the payment row.</summary>
        JObject Pay(JObject order, decimal maxAmount, int paymentTypeID, string display, string authorization)
        {
            var status = (OrderStatusType)Int(order["OrderStatusID"]);
            if (status == OrderStatusType.Canceled) throw new ApiFault("Order " + order["OrderID"] + " is canceled and can't be paid.");
            var orderID = (int)order["OrderID"];
            var paid = _store.Rows("Payments").Where(p => Int(p["OrderID"]) == orderID).Sum(p => Dec(p["Amount"]));
            var balance = Dec(order["Total"]) - paid;
            if (balance <= 0) throw new ApiFault("Order " + orderID + " is already paid in full.");
            if (maxAmount < 0) throw new ApiFault("MaxAmount can't be negative.");
            var amount = maxAmount > 0 ? Math.Min(maxAmount, balance) : balance;
            var payment = new JObject
            {
                ["PaymentID"] = null,
                ["OrderID"] = orderID,
                ["CustomerID"] = order["CustomerID"],
                ["PaymentTypeID"] = paymentTypeID,
                ["PaymentDate"] = DateTime.Now,
                ["Amount"] = Money(amount),
                ["CreditCardNumber"] = paymentTypeID == PaymentTypeCard ? display : null,
                ["AuthorizationCode"] = authorization
            };
            _store.Insert("Payments", payment);
            if (paid + amount >= Dec(order["Total"]) && status != OrderStatusType.Accepted && status != OrderStatusType.Printed && status != OrderStatusType.Shipped)
            {
                order["OrderStatusID"] = (int)OrderStatusType.Accepted;
                SyncVolumes(order);
            }
            return payment;
        }

        static string AuthorizationCode(string seed)
        {
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(seed + "|" + DateTime.UtcNow.Ticks));
            return (BitConverter.ToUInt32(hash, 0) % 1000000).ToString("000000");
        }

        ChargeCreditCardResponse ChargeCreditCardToken(ChargeCreditCardTokenRequest r)
        {
            if (ForNewAutoOrder(r.OrderID))
                throw new ApiFault("An auto order is paid with a payment method on file: save the card first (SetAccountCreditCardToken), then use ChargeCreditCardTokenOnFile.");
            var order = TargetOrder(r.OrderID);
            PaymentRules.CheckToken(r.CreditCardToken);
            PaymentRules.CheckExpiry(r.ExpirationMonth, r.ExpirationYear, DateTime.Now);
            CheckPlace("Billing address", r.BillingCountry, r.BillingState);
            var display = "************" + PaymentRules.TokenLastFour(r.CreditCardToken);
            var payment = Pay(order, r.MaxAmount, PaymentTypeCard, display, AuthorizationCode(r.CreditCardToken));
            return new ChargeCreditCardResponse { PaymentID = (int)payment["PaymentID"], Amount = (decimal)payment["Amount"], AuthorizationCode = (string)payment["AuthorizationCode"], DisplayNumber = display };
        }

        ChargeCreditCardResponse ChargeCreditCardTokenOnFile(ChargeCreditCardTokenOnFileRequest r)
        {
            var slot = r.CreditCardAccountType == AccountCreditCardType.Secondary ? "SecondaryCreditCard" : "PrimaryCreditCard";
            if (ForNewAutoOrder(r.OrderID))
            {
                var autoOrder = _store.Find("AutoOrders", _transaction.LastAutoOrderID);
                var onFile = OnFile(Int(autoOrder["CustomerID"]), slot) ?? throw new ApiFault("Card declined", "Customer " + autoOrder["CustomerID"] + " has no " + Split(slot) + " on file.");
                PaymentRules.CheckToken(Str(onFile["CreditCardToken"]));
                PaymentRules.CheckExpiry(Int(onFile["ExpirationMonth"]), Int(onFile["ExpirationYear"]), DateTime.Now);
                autoOrder["AutoOrderPaymentTypeID"] = slot == "SecondaryCreditCard" ? 2 : 1;
                return new ChargeCreditCardResponse { DisplayNumber = Str(onFile["CreditCardNumberDisplay"]) };
            }
            var order = TargetOrder(r.OrderID);
            var card = OnFile(Int(order["CustomerID"]), slot) ?? throw new ApiFault("Card declined", "Customer " + order["CustomerID"] + " has no " + Split(slot) + " on file.");
            PaymentRules.CheckToken(Str(card["CreditCardToken"]));
            PaymentRules.CheckExpiry(Int(card["ExpirationMonth"]), Int(card["ExpirationYear"]), DateTime.Now);
            var display = Str(card["CreditCardNumberDisplay"]);
            var payment = Pay(order, r.MaxAmount, PaymentTypeCard, display, AuthorizationCode(Str(card["CreditCardToken"])));
            return new ChargeCreditCardResponse { PaymentID = (int)payment["PaymentID"], Amount = (decimal)payment["Amount"], AuthorizationCode = (string)payment["AuthorizationCode"], DisplayNumber = display };
        }

        DebitBankAccountResponse DebitBankAccount(DebitBankAccountRequest r)
        {
            if (ForNewAutoOrder(r.OrderID))
                throw new ApiFault("An auto order is paid with a payment method on file: save the account first (SetAccountChecking), then use DebitBankAccountOnFile.");
            var order = TargetOrder(r.OrderID);
            PaymentRules.CheckBankAccount(r.BankRoutingNumber, r.BankAccountNumber, r.NameOnAccount);
            var display = PaymentRules.Mask(r.BankAccountNumber);
            var payment = Pay(order, r.MaxAmount, PaymentTypeCheck, display, null);
            return new DebitBankAccountResponse { PaymentID = (int)payment["PaymentID"], Amount = (decimal)payment["Amount"], DisplayNumber = display };
        }

        DebitBankAccountResponse DebitBankAccountOnFile(DebitBankAccountOnFileRequest r)
        {
            if (ForNewAutoOrder(r.OrderID))
            {
                var autoOrder = _store.Find("AutoOrders", _transaction.LastAutoOrderID);
                var onFile = OnFile(Int(autoOrder["CustomerID"]), "BankAccount") ?? throw new ApiFault("Bank account refused", "Customer " + autoOrder["CustomerID"] + " has no bank account on file.");
                autoOrder["AutoOrderPaymentTypeID"] = 3;
                return new DebitBankAccountResponse { DisplayNumber = PaymentRules.Mask(Str(onFile["BankAccountNumber"])) };
            }
            var order = TargetOrder(r.OrderID);
            var bank = OnFile(Int(order["CustomerID"]), "BankAccount") ?? throw new ApiFault("Bank account refused", "Customer " + order["CustomerID"] + " has no bank account on file.");
            PaymentRules.CheckBankAccount(Str(bank["BankRoutingNumber"]), Str(bank["BankAccountNumber"]), Str(bank["NameOnAccount"]));
            var display = PaymentRules.Mask(Str(bank["BankAccountNumber"]));
            var payment = Pay(order, r.MaxAmount, PaymentTypeCheck, display, null);
            return new DebitBankAccountResponse { PaymentID = (int)payment["PaymentID"], Amount = (decimal)payment["Amount"], DisplayNumber = display };
        }

        ChargeWalletAccountResponse ChargeWalletAccount(ChargeWalletAccountRequest r)
        {
            if (ForNewAutoOrder(r.OrderID))
                throw new ApiFault("An auto order is paid with a payment method on file: save the wallet first (SetAccountWallet), then use ChargeWalletAccountOnFile.");
            var order = TargetOrder(r.OrderID);
            if (Blank(r.WalletAccount)) throw new ApiFault("Wallet refused", "WalletAccount is required.");
            if (WalletTypeDescription(r.WalletType) == null) throw new ApiFault("Wallet refused", "WalletType " + r.WalletType + " is not a wallet the back office takes.");
            var payment = Pay(order, r.MaxAmount, PaymentTypeWallet, null, null);
            return new ChargeWalletAccountResponse { PaymentID = (int)payment["PaymentID"], Amount = (decimal)payment["Amount"], DisplayNumber = r.WalletAccount.Trim() };
        }

        ChargeWalletAccountResponse ChargeWalletAccountOnFile(ChargeWalletAccountOnFileRequest r)
        {
            var slot = r.WalletAccountType == AccountWalletType.Secondary ? "SecondaryWalletAccount" : "PrimaryWalletAccount";
            if (ForNewAutoOrder(r.OrderID))
            {
                var autoOrder = _store.Find("AutoOrders", _transaction.LastAutoOrderID);
                var onFile = OnFile(Int(autoOrder["CustomerID"]), slot) ?? throw new ApiFault("Wallet refused", "Customer " + autoOrder["CustomerID"] + " has no " + Split(slot) + " on file.");
                autoOrder["AutoOrderPaymentTypeID"] = slot == "SecondaryWalletAccount" ? 5 : 4;
                return new ChargeWalletAccountResponse { DisplayNumber = Str(onFile["WalletAccount"]) };
            }
            var order = TargetOrder(r.OrderID);
            var wallet = OnFile(Int(order["CustomerID"]), slot) ?? throw new ApiFault("Wallet refused", "Customer " + order["CustomerID"] + " has no " + Split(slot) + " on file.");
            var payment = Pay(order, r.MaxAmount, PaymentTypeWallet, null, null);
            return new ChargeWalletAccountResponse { PaymentID = (int)payment["PaymentID"], Amount = (decimal)payment["Amount"], DisplayNumber = Str(wallet["WalletAccount"]) };
        }

        /// <summary>"PrimaryCreditCard" as "primary credit card".</summary>
        static string Split(string slot)
        {
            var sb = new StringBuilder();
            foreach (var ch in slot)
            {
                if (char.IsUpper(ch) && sb.Length > 0) sb.Append(' ');
                sb.Append(char.ToLowerInvariant(ch));
            }
            return sb.ToString();
        }
    }
}
