// Back-office stand-in: the SOAP operations, one method per operation of the app's
// SolneniaWebService, doing the work on the store. Every method runs under the store's lock. A
// refused request throws ApiFault. ProcessTransaction runs its requests in order and undoes them
// all when one fails.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BackOffice.Data;
using Newtonsoft.Json.Linq;
using TeltaLor.WebService;

namespace BackOffice.Soap
{
    public sealed partial class Operations
    {
        readonly DataStore _store;
        readonly Random _random = new Random();

        /// <summary>What the requests before this one in a ProcessTransaction created.</summary>
        sealed class TransactionContext
        {
            public int LastOrderID;
            public int LastAutoOrderID;
            /// <summary>"order" or "autoorder": which of the two came last.</summary>
            public string LastCreated;
        }

        TransactionContext _transaction;

        public Operations(DataStore store)
        {
            _store = store;
        }

        public ApiResponse Run(ApiRequest request)
        {
            switch (request)
            {
                case AuthenticateCustomerRequest r: return AuthenticateCustomer(r);
                case GetCustomersRequest r: return GetCustomers(r);
                case UpdateCustomerRequest r: return UpdateCustomer(r);
                case GetCustomerSiteRequest r: return GetCustomerSite(r);
                case SetCustomerSiteRequest r: return SetCustomerSite(r);
                case GetCustomerBillingRequest r: return GetCustomerBilling(r);
                case SetAccountCreditCardTokenRequest r: return SetAccountCreditCardToken(r);
                case SetAccountCheckingRequest r: return SetAccountChecking(r);
                case SetAccountDirectDepositRequest r: return SetAccountDirectDeposit(r);
                case GetAccountDirectDepositRequest r: return GetAccountDirectDeposit(r);
                case SetAccountWalletRequest r: return SetAccountWallet(r);
                case GetCustomerWallRequest r: return GetCustomerWall(r);
                case GetSubscriptionRequest r: return GetSubscription(r);
                case CalculateOrderRequest r: return CalculateOrder(r);
                case CreateOrderRequest r: return CreateOrder(r);
                case CreateAutoOrderRequest r: return CreateAutoOrder(r);
                case ChangeOrderStatusRequest r: return ChangeOrderStatus(r);
                case ChargeCreditCardTokenRequest r: return ChargeCreditCardToken(r);
                case ChargeCreditCardTokenOnFileRequest r: return ChargeCreditCardTokenOnFile(r);
                case DebitBankAccountRequest r: return DebitBankAccount(r);
                case DebitBankAccountOnFileRequest r: return DebitBankAccountOnFile(r);
                case ChargeWalletAccountRequest r: return ChargeWalletAccount(r);
                case ChargeWalletAccountOnFileRequest r: return ChargeWalletAccountOnFile(r);
                case TransactionalRequest r: return ProcessTransaction(r);
                case GetCompanyNewsRequest r: return GetCompanyNews(r);
                case GetCompanyNewsItemRequest r: return GetCompanyNewsItem(r);
                case GetVolumesRequest r: return GetVolumes(r);
                case GetRankQualificationsRequest r: return GetRankQualifications(r);
                case GetRealTimeCommissionsRequest r: return GetRealTimeCommissions(r);
                case GetRealTimeCommissionDetailRequest r: return GetRealTimeCommissionDetail(r);
                case GetRandomMessageRequest r: return GetRandomMessage(r);
            }
            throw new ApiFault("Invalid request", "The operation for " + request.GetType().Name + " is not offered.");
        }

        ProcessTransactionResponse ProcessTransaction(TransactionalRequest request)
        {
            if (_transaction != null) throw new ApiFault("Invalid request", "A transaction can't hold another transaction.");
            var requests = request.TransactionRequests ?? new List<ApiRequest>();
            if (requests.Count == 0 || requests.Any(r => r == null)) throw new ApiFault("Invalid request", "The transaction holds no requests.");

            var snapshot = _store.Snapshot();
            _transaction = new TransactionContext();
            var responses = new List<ApiResponse>();
            try
            {
                for (int i = 0; i < requests.Count; i++)
                {
                    try
                    {
                        responses.Add(Run(requests[i]));
                    }
                    catch (ApiFault fault)
                    {
                        var lines = new List<string> { "Transaction failed: request " + (i + 1) + " of " + requests.Count + " (" + requests[i].GetType().Name + ") was refused; nothing was saved." };
                        lines.AddRange(fault.Lines);
                        throw new ApiFault(lines.ToArray());
                    }
                }
            }
            catch (Exception)
            {
                _store.Restore(snapshot);
                throw;
            }
            finally
            {
                _transaction = null;
            }
            return new ProcessTransactionResponse { TransactionResponses = responses.ToArray() };
        }

        #region Helpers

        JObject RequireCustomer(int customerID)
        {
            if (customerID <= 0) throw new ApiFault("Invalid request", "CustomerID is required.");
            var c = _store.Customer(customerID);
            if (c == null) throw new ApiFault("Customer " + customerID + " was not found.");
            return c;
        }

        static string Str(JToken t) { return t == null || t.Type == JTokenType.Null ? null : (string)t; }
        static int Int(JToken t, int fallback = 0) { return t == null || t.Type == JTokenType.Null ? fallback : (int)t; }
        static decimal Dec(JToken t) { return t == null || t.Type == JTokenType.Null ? 0m : (decimal)t; }
        static DateTime? Date(JToken t) { return t == null || t.Type != JTokenType.Date ? (DateTime?)null : (DateTime)t; }
        static bool Blank(string s) { return string.IsNullOrWhiteSpace(s); }
        static decimal Money(decimal d) { return Math.Round(d, 2, MidpointRounding.AwayFromZero); }

        /// <summary>Sets a stored text field from a request field that was sent (null: not sent; "" clears it).</summary>
        static void SetIfSent(JObject row, string property, string value)
        {
            if (value == null) return;
            row[property] = value.Length == 0 ? null : value.Trim();
        }

        JObject Section(string name)
        {
            var s = _store.Extras[name] as JObject;
            if (s == null) _store.Extras[name] = s = new JObject();
            return s;
        }

        JObject PeriodOrCurrent(int periodTypeID, int? periodID)
        {
            if (periodID.HasValue && periodID.Value > 0)
            {
                var p = _store.Find("Periods", periodTypeID, periodID.Value);
                if (p == null) throw new ApiFault("Period " + periodID + " of type " + periodTypeID + " was not found.");
                return p;
            }
            var current = _store.CurrentPeriod(periodTypeID);
            if (current == null) throw new ApiFault("There is no current period of type " + periodTypeID + ".");
            return current;
        }

        static void CheckEmail(string email)
        {
            if (Blank(email)) return;
            var e = email.Trim();
            var at = e.IndexOf('@');
            if (at <= 0 || at != e.LastIndexOf('@') || e.IndexOf('.', at) < 0 || e.Contains(' ') || e.EndsWith("."))
                throw new ApiFault("'" + email + "' is not an e-mail address.");
        }

        /// <summary>Checks a country code, and a region code when the country has regions.</summary>
        void CheckPlace(string what, string country, string state)
        {
            if (Blank(country)) return;
            if (_store.Find("Countries", country.Trim()) == null) throw new ApiFault(what + ": country '" + country + "' is not one the back office serves.");
            if (Blank(state)) return;
            var regions = _store.Rows("CountryRegions").Where(r => string.Equals(Str(r["CountryCode"]), country.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
            if (regions.Count > 0 && !regions.Any(r => string.Equals(Str(r["RegionCode"]), state.Trim(), StringComparison.OrdinalIgnoreCase)))
                throw new ApiFault(what + ": '" + state + "' is not a region of " + country + ".");
        }

        #endregion
    }
}
