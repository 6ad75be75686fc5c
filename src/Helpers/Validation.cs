using System.Linq;

namespace Mobile.Core
{
    public static class Validation
    {
        /// <summary>
        /// Whether a card number passes the Luhn checksum. Spaces and dashes are ignored; any other
        /// character, or fewer than 12 digits, fails. E.g. "4111 1111 1111 1111" passes and
        /// "4111 1111 1111 1112" fails.
        /// </summary>
        public static bool LuhnCheck(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                return false;

            var digits = number.Where(c => c != ' ' && c != '-').ToArray();
            if (digits.Length < 12 || digits.Any(c => c < '0' || c > '9'))
                return false;

            var sum = 0;
            for (var i = 0; i < digits.Length; i++)
            {
                var digit = digits[digits.Length - 1 - i] - '0';
                if (i % 2 == 1)
                {
                    digit *= 2;
                    if (digit > 9)
                        digit -= 9;
                }
                sum += digit;
            }

            return sum % 10 == 0;
        }
    }
}
