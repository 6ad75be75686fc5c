// Back-office stand-in: customer passwords. The seed holds them plain; the store keeps only a salted
// PBKDF2 hash and compares in constant time.
using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace BackOffice.Data
{
    public static class Passwords
    {
        const int Iterations = 10000;

        public static void Set(JObject customer, string password)
        {
            var salt = RandomNumberGenerator.GetBytes(16);
            customer["PasswordSalt"] = Convert.ToBase64String(salt);
            customer["PasswordHash"] = password == null ? null : Convert.ToBase64String(Hash(password, salt));
        }

        public static bool Check(JObject customer, string password)
        {
            var hash = (string)customer["PasswordHash"];
            var salt = (string)customer["PasswordSalt"];
            if (hash == null || salt == null || password == null) return false;
            return CryptographicOperations.FixedTimeEquals(Convert.FromBase64String(hash), Hash(password, Convert.FromBase64String(salt)));
        }

        static byte[] Hash(string password, byte[] salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, Iterations, HashAlgorithmName.SHA256, 32);
        }
    }
}
