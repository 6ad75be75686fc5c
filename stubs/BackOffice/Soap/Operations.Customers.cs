// Back-office stand-in: the customer operations (sign-in, customer records, replicated site,
// customer wall, subscriptions).
using System;
using System.Linq;
using BackOffice.Data;
using Newtonsoft.Json.Linq;
using TeltaLor.WebService;

namespace BackOffice.Soap
{
    public sealed partial class Operations
    {
        AuthenticateCustomerResponse AuthenticateCustomer(AuthenticateCustomerRequest r)
        {
            if (Blank(r.LoginName) || r.Password == null) throw new ApiFault("Invalid login", "LoginName and Password are required.");
            var customer = _store.Rows("Customers").FirstOrDefault(c => string.Equals(Str(c["LoginName"]), r.LoginName.Trim(), StringComparison.OrdinalIgnoreCase));
            // The same answer for an unknown name and a wrong password.
            bool ok = customer != null && Passwords.Check(customer, r.Password) && Int(customer["CustomerStatusID"]) != 0;
            if (!ok) throw new ApiFault("Invalid login", "The login name or password is not correct.");
            return new AuthenticateCustomerResponse
            {
                CustomerID = (int)customer["CustomerID"],
                FirstName = Str(customer["FirstName"]),
                LastName = Str(customer["LastName"])
            };
        }

        GetCustomersResponse GetCustomers(GetCustomersRequest r)
        {
            if (r.CustomerID <= 0 && Blank(r.LoginName)) throw new ApiFault("Invalid request", "Give a CustomerID or a LoginName.");
            var rows = _store.Rows("Customers").Where(c =>
                (r.CustomerID <= 0 || (int)c["CustomerID"] == r.CustomerID) &&
                (Blank(r.LoginName) || string.Equals(Str(c["LoginName"]), r.LoginName.Trim(), StringComparison.OrdinalIgnoreCase))).ToList();
            return new GetCustomersResponse
            {
                Customers = rows.Select(ToCustomerResponse).ToArray(),
                RecordCount = rows.Count
            };
        }

        CustomerResponse ToCustomerResponse(JObject c)
        {
            var type = _store.Find("CustomerTypes", Int(c["CustomerTypeID"]));
            var rank = _store.Find("Ranks", Int(c["RankID"]));
            return new CustomerResponse
            {
                CustomerID = (int)c["CustomerID"],
                FirstName = Str(c["FirstName"]),
                LastName = Str(c["LastName"]),
                Company = Str(c["Company"]),
                CustomerType = Int(c["CustomerTypeID"]),
                CustomerTypeDescription = Str(type?["CustomerTypeDescription"]),
                CustomerStatus = Int(c["CustomerStatusID"]),
                Email = Str(c["Email"]),
                Phone = Str(c["Phone"]),
                Phone2 = Str(c["Phone2"]),
                MobilePhone = Str(c["MobilePhone"]),
                MainAddress1 = Str(c["MainAddress1"]),
                MainAddress2 = Str(c["MainAddress2"]),
                MainCity = Str(c["MainCity"]),
                MainState = Str(c["MainState"]),
                MainZip = Str(c["MainZip"]),
                MainCountry = Str(c["MainCountry"]),
                MailAddress1 = Str(c["MailAddress1"]),
                MailAddress2 = Str(c["MailAddress2"]),
                MailCity = Str(c["MailCity"]),
                MailState = Str(c["MailState"]),
                MailZip = Str(c["MailZip"]),
                MailCountry = Str(c["MailCountry"]),
                OtherAddress1 = Str(c["OtherAddress1"]),
                OtherAddress2 = Str(c["OtherAddress2"]),
                OtherCity = Str(c["OtherCity"]),
                OtherState = Str(c["OtherState"]),
                OtherZip = Str(c["OtherZip"]),
                OtherCountry = Str(c["OtherCountry"]),
                LoginName = Str(c["LoginName"]),
                EnrollerID = Int(c["EnrollerID"]),
                SponsorID = Int(c["SponsorID"]),
                RankID = Int(c["RankID"]),
                RankDescription = Str(rank?["RankDescription"]),
                LanguageID = Int(c["LanguageID"]),
                CurrencyCode = Str(c["CurrencyCode"]),
                DefaultWarehouseID = Int(c["DefaultWarehouseID"]),
                PriceType = Int(c["PriceTypeID"]),
                PayableToName = Str(c["PayableToName"]),
                PayableType = Int(c["PayableTypeID"]),
                CreatedDate = Date(c["CreatedDate"]) ?? DateTime.MinValue,
                BirthDate = Date(c["BirthDate"]) ?? DateTime.MinValue
            };
        }

        UpdateCustomerResponse UpdateCustomer(UpdateCustomerRequest r)
        {
            var c = RequireCustomer(r.CustomerID);
            CheckEmail(r.Email);
            if (r.FirstName != null && r.FirstName.Trim().Length == 0 && r.LastName != null && r.LastName.Trim().Length == 0 && Blank(r.Company ?? Str(c["Company"])))
                throw new ApiFault("A customer needs a first name, a last name or a company.");
            foreach (var kind in new[] { "Main", "Mail", "Other" })
            {
                var country = (string)typeof(UpdateCustomerRequest).GetProperty(kind + "Country").GetValue(r) ?? Str(c[kind + "Country"]);
                var state = (string)typeof(UpdateCustomerRequest).GetProperty(kind + "State").GetValue(r) ?? Str(c[kind + "State"]);
                CheckPlace(kind + " address", country, state);
            }
            if (r.LoginPassword != null && r.LoginPassword.Length > 0 && r.LoginPassword.Length < 6)
                throw new ApiFault("The new password must have at least 6 characters.");

            SetIfSent(c, "FirstName", r.FirstName);
            SetIfSent(c, "LastName", r.LastName);
            SetIfSent(c, "Company", r.Company);
            SetIfSent(c, "Email", r.Email);
            SetIfSent(c, "Phone", r.Phone);
            SetIfSent(c, "Phone2", r.Phone2);
            SetIfSent(c, "MobilePhone", r.MobilePhone);
            foreach (var kind in new[] { "Main", "Mail", "Other" })
                foreach (var field in new[] { "Address1", "Address2", "City", "State", "Zip", "Country" })
                    SetIfSent(c, kind + field, (string)typeof(UpdateCustomerRequest).GetProperty(kind + field).GetValue(r));
            SetIfSent(c, "PayableToName", r.PayableToName);
            if (!string.IsNullOrEmpty(r.LoginPassword)) Passwords.Set(c, r.LoginPassword);
            return new UpdateCustomerResponse();
        }

        GetCustomerSiteResponse GetCustomerSite(GetCustomerSiteRequest r)
        {
            var c = RequireCustomer(r.CustomerID);
            var site = _store.Find("CustomerSites", r.CustomerID);
            if (site == null)
            {
                // No site of its own yet: the site shows the customer's record.
                return new GetCustomerSiteResponse
                {
                    CustomerID = r.CustomerID,
                    WebAlias = Str(c["WebAlias"]),
                    FirstName = Str(c["FirstName"]),
                    LastName = Str(c["LastName"]),
                    Company = Str(c["Company"]),
                    Email = Str(c["Email"]),
                    Phone = Str(c["Phone"]),
                    Phone2 = Str(c["Phone2"]),
                    Address1 = Str(c["MainAddress1"]),
                    Address2 = Str(c["MainAddress2"]),
                    City = Str(c["MainCity"]),
                    State = Str(c["MainState"]),
                    Zip = Str(c["MainZip"]),
                    Country = Str(c["MainCountry"])
                };
            }
            return new GetCustomerSiteResponse
            {
                CustomerID = r.CustomerID,
                WebAlias = Str(site["WebAlias"]),
                FirstName = Str(site["FirstName"]),
                LastName = Str(site["LastName"]),
                Company = Str(site["Company"]),
                Email = Str(site["Email"]),
                Phone = Str(site["Phone"]),
                Phone2 = Str(site["Phone2"]),
                Fax = Str(site["Fax"]),
                Address1 = Str(site["Address1"]),
                Address2 = Str(site["Address2"]),
                City = Str(site["City"]),
                State = Str(site["State"]),
                Zip = Str(site["Zip"]),
                Country = Str(site["Country"]),
                Notes1 = Str(site["Notes1"])
            };
        }

        SetCustomerSiteResponse SetCustomerSite(SetCustomerSiteRequest r)
        {
            var c = RequireCustomer(r.CustomerID);
            CheckEmail(r.Email);
            CheckPlace("Site address", r.Country, r.State);
            if (r.WebAlias != null)
            {
                var alias = r.WebAlias.Trim();
                if (alias.Length < 3 || alias.Length > 50 || !alias.All(ch => char.IsLetterOrDigit(ch) && ch < 128 || ch == '-' || ch == '_'))
                    throw new ApiFault("WebAlias '" + r.WebAlias + "' must be 3 to 50 letters, digits, '-' or '_'.");
                bool taken = _store.Rows("Customers").Any(o => (int)o["CustomerID"] != r.CustomerID && string.Equals(Str(o["WebAlias"]), alias, StringComparison.OrdinalIgnoreCase))
                          || _store.Rows("CustomerSites").Any(o => (int)o["CustomerID"] != r.CustomerID && string.Equals(Str(o["WebAlias"]), alias, StringComparison.OrdinalIgnoreCase));
                if (taken) throw new ApiFault("WebAlias '" + alias + "' is already taken.");
            }
            var site = _store.Find("CustomerSites", r.CustomerID);
            if (site == null)
            {
                var current = GetCustomerSite(new GetCustomerSiteRequest { CustomerID = r.CustomerID });
                site = new JObject
                {
                    ["CustomerID"] = r.CustomerID,
                    ["WebAlias"] = current.WebAlias,
                    ["FirstName"] = current.FirstName,
                    ["LastName"] = current.LastName,
                    ["Company"] = current.Company,
                    ["Email"] = current.Email,
                    ["Phone"] = current.Phone,
                    ["Phone2"] = current.Phone2,
                    ["Fax"] = null,
                    ["Address1"] = current.Address1,
                    ["Address2"] = current.Address2,
                    ["City"] = current.City,
                    ["State"] = current.State,
                    ["Zip"] = current.Zip,
                    ["Country"] = current.Country,
                    ["Notes1"] = null
                };
                _store.Rows("CustomerSites").Add(site);
            }
            SetIfSent(site, "WebAlias", r.WebAlias);
            SetIfSent(site, "FirstName", r.FirstName);
            SetIfSent(site, "LastName", r.LastName);
            SetIfSent(site, "Company", r.Company);
            SetIfSent(site, "Email", r.Email);
            SetIfSent(site, "Phone", r.Phone);
            SetIfSent(site, "Phone2", r.Phone2);
            SetIfSent(site, "Fax", r.Fax);
            SetIfSent(site, "Address1", r.Address1);
            SetIfSent(site, "Address2", r.Address2);
            SetIfSent(site, "City", r.City);
            SetIfSent(site, "State", r.State);
            SetIfSent(site, "Zip", r.Zip);
            SetIfSent(site, "Country", r.Country);
            SetIfSent(site, "Notes1", r.Notes1);
            if (r.WebAlias != null) c["WebAlias"] = site["WebAlias"];
            return new SetCustomerSiteResponse();
        }

        GetCustomerWallResponse GetCustomerWall(GetCustomerWallRequest r)
        {
            RequireCustomer(r.CustomerID);
            var batch = r.BatchSize > 0 ? r.BatchSize : 50;
            var until = r.StartDate ?? DateTime.Now;
            var items = _store.Rows("CustomerWallItems")
                .Where(w => Int(w["CustomerID"]) == r.CustomerID && Date(w["EntryDate"]) < until)
                .OrderByDescending(w => Date(w["EntryDate"]))
                .ThenByDescending(w => Int(w["CustomerWallItemID"]))
                .Take(batch)
                .Select(w => new CustomerWallItemResponse
                {
                    CustomerWallItemID = (int)w["CustomerWallItemID"],
                    CustomerID = (int)w["CustomerID"],
                    EntryDate = Date(w["EntryDate"]) ?? DateTime.MinValue,
                    Text = Str(w["Text"]),
                    Field1 = Str(w["Field1"]),
                    Field2 = Str(w["Field2"]),
                    Field3 = Str(w["Field3"])
                }).ToArray();
            return new GetCustomerWallResponse { CustomerWallItems = items };
        }

        GetSubscriptionResponse GetSubscription(GetSubscriptionRequest r)
        {
            RequireCustomer(r.CustomerID);
            if (_store.Find("Subscriptions", r.SubscriptionID) == null) throw new ApiFault("Subscription " + r.SubscriptionID + " was not found.");
            var row = _store.Find("CustomerSubscriptions", r.CustomerID, r.SubscriptionID);
            if (row == null) return new GetSubscriptionResponse { SubscriptionID = r.SubscriptionID, Status = SubscriptionStatusType.None };
            SubscriptionStatusType status;
            if (SubscriptionRules.IsActive(row, DateTime.Now)) status = SubscriptionStatusType.Active;
            else if (Int(row["SubscriptionStatusID"]) == SubscriptionRules.CanceledStatusID) status = SubscriptionStatusType.Canceled;
            else status = SubscriptionStatusType.Expired;
            return new GetSubscriptionResponse
            {
                SubscriptionID = r.SubscriptionID,
                Status = status,
                StartDate = Date(row["StartDate"]),
                ExpireDate = Date(row["ExpireDate"])
            };
        }
    }
}
