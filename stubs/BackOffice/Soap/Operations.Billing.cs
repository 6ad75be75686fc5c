// Back-office stand-in: payment methods on file and direct deposit (the seed's Billing and
// DirectDeposits sections, by customer ID).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using TeltaLor.WebService;

namespace BackOffice.Soap
{
    public sealed partial class Operations
    {
        JObject BillingOf(int customerID, bool create = false)
        {
            var billing = Section("Billing");
            var key = customerID.ToString();
            var entry = billing[key] as JObject;
            if (entry == null && create) billing[key] = entry = new JObject();
            return entry;
        }

        JObject OnFile(int customerID, string slot)
        {
            return BillingOf(customerID)?[slot] as JObject;
        }

        string CardTypeDescription(int type)
        {
            var t = (_store.Extras["CreditCardTypes"] as JArray)?.OfType<JObject>().FirstOrDefault(c => Int(c["CreditCardType"]) == type);
            return t == null ? null : Str(t["Description"]);
        }

        string WalletTypeDescription(int type)
        {
            var t = (_store.Extras["WalletTypes"] as JArray)?.OfType<JObject>().FirstOrDefault(c => Int(c["WalletType"]) == type);
            return t == null ? null : Str(t["Description"]);
        }

        GetCustomerBillingResponse GetCustomerBilling(GetCustomerBillingRequest r)
        {
            RequireCustomer(r.CustomerID);
            var response = new GetCustomerBillingResponse();
            CreditCardAccountResponse Card(JObject c) => c == null ? new CreditCardAccountResponse() : new CreditCardAccountResponse
            {
                CreditCardNumberDisplay = Str(c["CreditCardNumberDisplay"]),
                ExpirationMonth = Int(c["ExpirationMonth"]),
                ExpirationYear = Int(c["ExpirationYear"]),
                CreditCardType = Int(c["CreditCardType"]),
                CreditCardTypeDescription = CardTypeDescription(Int(c["CreditCardType"])),
                BillingName = Str(c["BillingName"]),
                BillingAddress = Str(c["BillingAddress"]),
                BillingAddress2 = Str(c["BillingAddress2"]),
                BillingCity = Str(c["BillingCity"]),
                BillingState = Str(c["BillingState"]),
                BillingZip = Str(c["BillingZip"]),
                BillingCountry = Str(c["BillingCountry"])
            };
            WalletAccountResponse Wallet(JObject w) => w == null ? new WalletAccountResponse() : new WalletAccountResponse
            {
                WalletType = Int(w["WalletType"]),
                WalletTypeDescription = WalletTypeDescription(Int(w["WalletType"])),
                WalletAccountDisplay = Str(w["WalletAccount"])
            };
            response.PrimaryCreditCard = Card(OnFile(r.CustomerID, "PrimaryCreditCard"));
            response.SecondaryCreditCard = Card(OnFile(r.CustomerID, "SecondaryCreditCard"));
            var bank = OnFile(r.CustomerID, "BankAccount");
            if (bank != null)
            {
                response.BankAccount = new BankAccountResponse
                {
                    BankAccountNumberDisplay = PaymentRules.Mask(Str(bank["BankAccountNumber"])),
                    BankRoutingNumber = Str(bank["BankRoutingNumber"]),
                    BankName = Str(bank["BankName"]),
                    BankAccountType = (BankAccountType)Int(bank["BankAccountType"]),
                    NameOnAccount = Str(bank["NameOnAccount"]),
                    BillingAddress = Str(bank["BillingAddress"]),
                    BillingAddress2 = Str(bank["BillingAddress2"]),
                    BillingCity = Str(bank["BillingCity"]),
                    BillingState = Str(bank["BillingState"]),
                    BillingZip = Str(bank["BillingZip"]),
                    BillingCountry = Str(bank["BillingCountry"])
                };
            }
            response.PrimaryWalletAccount = Wallet(OnFile(r.CustomerID, "PrimaryWalletAccount"));
            response.SecondaryWalletAccount = Wallet(OnFile(r.CustomerID, "SecondaryWalletAccount"));
            return response;
        }

        SetAccountResponse SetAccountCreditCardToken(SetAccountCreditCardTokenRequest r)
        {
            RequireCustomer(r.CustomerID);
            PaymentRules.CheckToken(r.CreditCardToken);
            PaymentRules.CheckExpiry(r.ExpirationMonth, r.ExpirationYear, DateTime.Now);
            if (r.CreditCardType != 0 && CardTypeDescription(r.CreditCardType) == null)
                throw new ApiFault("Card refused", "CreditCardType " + r.CreditCardType + " is not a card type the back office takes.");
            CheckPlace("Billing address", r.BillingCountry, r.BillingState);
            var slot = r.CreditCardAccountType == AccountCreditCardType.Secondary ? "SecondaryCreditCard" : "PrimaryCreditCard";
            BillingOf(r.CustomerID, create: true)[slot] = new JObject
            {
                ["CreditCardToken"] = r.CreditCardToken,
                ["CreditCardNumberDisplay"] = "************" + PaymentRules.TokenLastFour(r.CreditCardToken),
                ["ExpirationMonth"] = r.ExpirationMonth,
                ["ExpirationYear"] = r.ExpirationYear < 100 ? r.ExpirationYear + 2000 : r.ExpirationYear,
                ["CreditCardType"] = r.CreditCardType,
                ["BillingName"] = r.BillingName,
                ["BillingAddress"] = r.BillingAddress,
                ["BillingAddress2"] = r.BillingAddress2,
                ["BillingCity"] = r.BillingCity,
                ["BillingState"] = r.BillingState,
                ["BillingZip"] = r.BillingZip,
                ["BillingCountry"] = r.BillingCountry
            };
            return new SetAccountResponse();
        }

        SetAccountResponse SetAccountChecking(SetAccountCheckingRequest r)
        {
            RequireCustomer(r.CustomerID);
            PaymentRules.CheckBankAccount(r.BankRoutingNumber, r.BankAccountNumber, r.NameOnAccount);
            CheckPlace("Billing address", r.BillingCountry, r.BillingState);
            BillingOf(r.CustomerID, create: true)["BankAccount"] = new JObject
            {
                ["BankAccountNumber"] = r.BankAccountNumber.Trim(),
                ["BankRoutingNumber"] = r.BankRoutingNumber.Trim(),
                ["BankName"] = r.BankName,
                ["BankAccountType"] = (int)r.BankAccountType,
                ["NameOnAccount"] = r.NameOnAccount,
                ["BillingAddress"] = r.BillingAddress,
                ["BillingAddress2"] = r.BillingAddress2,
                ["BillingCity"] = r.BillingCity,
                ["BillingState"] = r.BillingState,
                ["BillingZip"] = r.BillingZip,
                ["BillingCountry"] = r.BillingCountry
            };
            return new SetAccountResponse();
        }

        SetAccountResponse SetAccountWallet(SetAccountWalletRequest r)
        {
            RequireCustomer(r.CustomerID);
            if (Blank(r.WalletAccount)) throw new ApiFault("Wallet refused", "WalletAccount is required.");
            if (WalletTypeDescription(r.WalletType) == null) throw new ApiFault("Wallet refused", "WalletType " + r.WalletType + " is not a wallet the back office takes.");
            var slot = r.WalletAccountType == AccountWalletType.Secondary ? "SecondaryWalletAccount" : "PrimaryWalletAccount";
            BillingOf(r.CustomerID, create: true)[slot] = new JObject { ["WalletType"] = r.WalletType, ["WalletAccount"] = r.WalletAccount.Trim() };
            return new SetAccountResponse();
        }

        SetAccountResponse SetAccountDirectDeposit(SetAccountDirectDepositRequest r)
        {
            RequireCustomer(r.CustomerID);
            bool us = Blank(r.BankCountry) || string.Equals(r.BankCountry.Trim(), "US", StringComparison.OrdinalIgnoreCase);
            if (!us && !Blank(r.Iban))
            {
                if (Blank(r.NameOnAccount)) throw new ApiFault("Direct deposit refused", "NameOnAccount is required.");
                if (!PaymentRules.IsIban(r.Iban)) throw new ApiFault("Direct deposit refused", "'" + r.Iban + "' is not a valid IBAN.");
            }
            else
            {
                PaymentRules.CheckBankAccount(r.BankRoutingNumber, r.BankAccountNumber, r.NameOnAccount, usBank: us);
            }
            CheckPlace("Bank address", r.BankCountry, r.BankState);
            Section("DirectDeposits")[r.CustomerID.ToString()] = new JObject
            {
                ["NameOnAccount"] = r.NameOnAccount,
                ["BankAccountNumber"] = r.BankAccountNumber?.Trim(),
                ["BankRoutingNumber"] = r.BankRoutingNumber?.Trim(),
                ["DepositAccountType"] = (int)r.DepositAccountType,
                ["BankName"] = r.BankName,
                ["BankAddress"] = r.BankAddress,
                ["BankCity"] = r.BankCity,
                ["BankState"] = r.BankState,
                ["BankZip"] = r.BankZip,
                ["BankCountry"] = r.BankCountry,
                ["Iban"] = r.Iban,
                ["SwiftCode"] = r.SwiftCode
            };
            return new SetAccountResponse();
        }

        GetAccountDirectDepositResponse GetAccountDirectDeposit(GetAccountDirectDepositRequest r)
        {
            RequireCustomer(r.CustomerID);
            var d = Section("DirectDeposits")[r.CustomerID.ToString()] as JObject;
            if (d == null) return new GetAccountDirectDepositResponse();
            return new GetAccountDirectDepositResponse
            {
                NameOnAccount = Str(d["NameOnAccount"]),
                BankAccountNumberDisplay = PaymentRules.Mask(Str(d["BankAccountNumber"])),
                BankRoutingNumber = Str(d["BankRoutingNumber"]),
                DepositAccountType = (DepositAccountType)Int(d["DepositAccountType"]),
                BankName = Str(d["BankName"]),
                BankAddress = Str(d["BankAddress"]),
                BankCity = Str(d["BankCity"]),
                BankState = Str(d["BankState"]),
                BankZip = Str(d["BankZip"]),
                BankCountry = Str(d["BankCountry"]),
                Iban = Str(d["Iban"]),
                SwiftCode = Str(d["SwiftCode"])
            };
        }
    }
}
