// Stand-in for the card tokenizer (TeltaLor.Payments), a payment service that can't be had here.
// A plain stand-in: the token is derived from the card (its last four digits and a hash of the
// number and expiry), never a fixed value; the card number itself is not kept.
using System;
using System.Security.Cryptography;
using System.Text;

namespace TeltaLor.Payments
{
    public class SolneniaPaymentService
    {
        public string GenerateCreditCardToken(string creditCardNumber, int expirationMonth, int expirationYear)
        {
            var digits = (creditCardNumber ?? string.Empty).Replace(" ", string.Empty).Replace("-", string.Empty);
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(digits + "|" + expirationMonth + "|" + expirationYear));
                var last4 = digits.Length >= 4 ? digits.Substring(digits.Length - 4) : digits;
                return "TOK" + last4 + BitConverter.ToString(hash, 0, 12).Replace("-", string.Empty);
            }
        }
    }
}
