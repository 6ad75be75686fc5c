// Back-office stand-in: the checks on payment data. A card token must be one the card tokenizer
// stand-in (TeltaLor.Payments.SolneniaPaymentService) makes: "TOK", the card's last four digits and
// 24 upper-case hex digits. A card is good through the last day of its expiry month. A US routing
// number must pass the ABA check digit.
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace BackOffice.Soap
{
    public static class PaymentRules
    {
        static readonly Regex Token = new Regex("^TOK[0-9]{4}[0-9A-F]{24}$");

        public static bool IsToken(string token)
        {
            return token != null && Token.IsMatch(token);
        }

        public static string TokenLastFour(string token)
        {
            return IsToken(token) ? token.Substring(3, 4) : "";
        }

        public static void CheckToken(string token)
        {
            if (string.IsNullOrWhiteSpace(token)) throw new ApiFault("Card declined", "No card token was given.");
            if (!IsToken(token)) throw new ApiFault("Card declined", "The card token was not issued by the payment service.");
        }

        public static void CheckExpiry(int month, int year, DateTime now)
        {
            if (month < 1 || month > 12) throw new ApiFault("Card declined", "Expiration month " + month + " is not a month.");
            if (year < 100) year += 2000;
            if (year < now.Year || (year == now.Year && month < now.Month))
                throw new ApiFault("Card declined", string.Format("The card expired at the end of {0:00}/{1}.", month, year));
        }

        public static bool IsAbaRoutingNumber(string routing)
        {
            if (routing == null) return false;
            var r = routing.Trim();
            if (r.Length != 9 || !r.All(char.IsDigit)) return false;
            int[] w = { 3, 7, 1, 3, 7, 1, 3, 7, 1 };
            int sum = 0;
            for (int i = 0; i < 9; i++) sum += (r[i] - '0') * w[i];
            return sum % 10 == 0 && sum > 0;
        }

        public static void CheckBankAccount(string routing, string account, string nameOnAccount, bool usBank = true)
        {
            if (string.IsNullOrWhiteSpace(nameOnAccount)) throw new ApiFault("Bank account refused", "NameOnAccount is required.");
            var acct = (account ?? "").Trim();
            if (acct.Length < 4 || acct.Length > 17 || !acct.All(char.IsDigit)) throw new ApiFault("Bank account refused", "The account number must be 4 to 17 digits.");
            if (usBank && !IsAbaRoutingNumber(routing)) throw new ApiFault("Bank account refused", "'" + routing + "' is not a valid routing number.");
        }

        public static string Mask(string number, int keep = 4)
        {
            if (string.IsNullOrEmpty(number)) return null;
            var n = number.Trim();
            if (n.Length <= keep) return n;
            return new string('*', n.Length - keep) + n.Substring(n.Length - keep);
        }

        public static bool IsIban(string iban)
        {
            if (string.IsNullOrWhiteSpace(iban)) return false;
            var s = iban.Replace(" ", "").ToUpperInvariant();
            if (s.Length < 15 || s.Length > 34 || !s.All(char.IsLetterOrDigit)) return false;
            var rearranged = s.Substring(4) + s.Substring(0, 4);
            int mod = 0;
            foreach (var ch in rearranged)
            {
                var digits = char.IsDigit(ch) ? (ch - '0').ToString() : (ch - 'A' + 10).ToString();
                foreach (var d in digits) mod = (mod * 10 + (d - '0')) % 97;
            }
            return mod == 1;
        }
    }
}
