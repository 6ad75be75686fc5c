/*
 * Turns an object into a URL-safe string and back. Create serializes to JSON, encrypts with
 * AES-CBC using PKCS7 padding and a key made from the key string's UTF-8 bytes, Base64-encodes the
 * result, swaps the characters + / = for _ - ! and URL-encodes it. Parse undoes those steps in
 * reverse order and deserializes into T. Any exception thrown inside a step is wrapped in
 * ProcessFailedException naming that step, while key and token validation errors propagate
 * unwrapped, and the Try methods turn any exception into false. SilentLoginToken narrows the input
 * to a customer ID stamped with the current UTC time.
 */
using Newtonsoft.Json;
using PCLCrypto;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Mobile.Core.Cryptography
{
    public class Token
    {
        /// <summary>
        /// The key is typed as object, but Encrypt and Decrypt read it through `as string`. A
        /// non-string key that passes the 16-character check therefore gets a null byte source, and
        /// the resulting failure surfaces as ProcessFailedException.
        /// </summary>
        public object Key { get; set; }

        /// <summary>
        /// Uses the silent-login token from the app's API configuration as the key.
        /// SilentLoginToken declares no constructor, so it always starts with this key.
        /// </summary>
        public Token()
            : this(App.SolneniaApiConfiguration.MobileSilentLoginToken)
        {
        }

        public Token(object key)
        {
            Key = key;
        }

        public virtual string Create(object data)
        {
            return GetEncryptedToken(data, Key);
        }

        /// <summary>
        /// Catches every exception, including NullKeyException and InvalidKeyException, and reports
        /// it only as false with a null token.
        /// </summary>
        public bool TryCreate(object data, out string token)
        {
            try
            {
                // Create is virtual, so on a SilentLoginToken this call also runs the customer-ID
                // check.
                token = this.Create(data);
                return true;
            }
            catch
            {
                token = null;
                return false;
            }

        }

        /// <summary>
        /// With Json.NET, deserializing to object yields a JObject for a JSON object, not the
        /// original type.
        /// </summary>
        public object Parse(string token)
        {
            return Parse<object>(token);
        }

        public virtual T Parse<T>(string token)
        {
            return GetDecryptedData<T>(token, Key);
        }

        public bool TryParse<T>(string token, out T data)
        {
            try
            {
                data = this.Parse<T>(token);
                return true;
            }
            catch
            {
                data = default(T);
                return false;
            }
        }

        private string GetEncryptedToken(object data, object key)
        {
            // The key is validated before the try blocks, so a missing or wrong-length key throws
            // its own exception rather than ProcessFailedException.
            ValidateKey(key);
            string token;

            try
            {
                token = Encrypt(data, key);
            }
            catch (Exception ex)
            {
                throw new ProcessFailedException("Encryption", ex);
            }

            try
            {
                token = Encode(token);
            }
            catch (Exception ex)
            {
                throw new ProcessFailedException("Encoding", ex);
            }

            return token;
        }

        protected string Encrypt(object data)
        {
            return Encrypt(data, this.Key);
        }

        /// <summary>
        /// The data is serialized to JSON first, so anything Json.NET can serialize can be
        /// encrypted. The standard Base64 output can contain + / and =, which Encode later
        /// replaces.
        /// </summary>
        protected virtual string Encrypt(object data, object key)
        {
            var algorithm = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7);

            var serializedObject = JsonConvert.SerializeObject(data);
            var dataBuffer = Encoding.UTF8.GetBytes(serializedObject);

            var keyBuffer = Encoding.UTF8.GetBytes(key as string);
            var symmetricKey = algorithm.CreateSymmetricKey(keyBuffer);

            var encryptedBuffer = WinRTCrypto.CryptographicEngine.Encrypt(symmetricKey, dataBuffer);
            return Convert.ToBase64String(encryptedBuffer, 0, encryptedBuffer.Length);
        }

        private T GetDecryptedData<T>(string token, object key)
        {
            ValidateKey(key);
            // ValidateToken rejects only null or empty input. A malformed token fails later,
            // inside one of the wrapped steps.
            ValidateToken(token);
            string data;
            T deserializedObject;

            try
            {
                // Decoding must come first because encoding was the last step of Create. Decrypt
                // needs the standard Base64 characters restored.
                token = Decode(token);
            }
            catch (Exception ex)
            {
                throw new ProcessFailedException("Decoding", ex);
            }

            try
            {
                data = Decrypt(token, key);
            }
            catch (Exception ex)
            {
                throw new ProcessFailedException("Decrypt", ex);
            }

            try
            {
                deserializedObject = Deserialize<T>(data);
            }
            catch (Exception ex)
            {
                throw new ProcessFailedException("Deserialization", ex);
            }

            return deserializedObject;
        }

        protected string Decrypt(string token)
        {
            return this.Decrypt(token, this.Key);
        }

        protected virtual string Decrypt(string token, object key)
        {
            var algorithm = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7);

            var encryptedBuffer = Convert.FromBase64String(token);

            var keyBuffer = Encoding.UTF8.GetBytes(key as string);
            var symmetricKey = algorithm.CreateSymmetricKey(keyBuffer);

            var decryptedBuffer = WinRTCrypto.CryptographicEngine.Decrypt(symmetricKey, encryptedBuffer);
            return Encoding.UTF8.GetString(decryptedBuffer, 0, decryptedBuffer.Length);
        }

        protected virtual T Deserialize<T>(string data)
        {
            return JsonConvert.DeserializeObject<T>(data);
        }

        /// <summary>
        /// The key's length is counted in characters of ToString, so "abcdefghijklmnop" passes and
        /// a 15-character key throws InvalidKeyException. The method only ever returns true and
        /// signals every failure by throwing.
        /// </summary>
        protected virtual bool ValidateKey(object key)
        {
            if (key == null)
            {
                throw new NullKeyException();
            }

            if (key.ToString().Length != 16)
            {
                throw new InvalidKeyException("Your key must be exactly 16 characters");
            }

            return true;
        }

        protected virtual bool ValidateToken(string token)
        {
            if (String.IsNullOrEmpty(token))
            {
                throw new InvalidTokenException("The provided token is null or empty.");
            }

            return true;
        }

        protected virtual string Encode(string token)
        {
            var replacements = GetTokenCharacterReplacements();
            if (replacements != null)
            {
                // Each pair is applied in dictionary order, so "ab+c/d==" becomes "ab_c-d!!"
                // before it is URL-encoded.
                token = replacements.Aggregate(token, (current, item) => current.Replace(item.Key, item.Value));
            }

            return WebUtility.UrlEncode(token);
        }

        protected virtual string Decode(string token)
        {
            // The token is URL-decoded only when that changes it, so a token the caller has
            // already decoded passes through unchanged.
            token = WebUtility.UrlDecode(token) != token ? WebUtility.UrlDecode(token) : token;
            var replacements = this.GetTokenCharacterReplacements();
            if (replacements != null)
            {
                // The mapping is reversed, so "ab_c-d!!" becomes "ab+c/d==". This is unambiguous
                // because the Base64 alphabet never contains _, - or !.
                token = replacements.Aggregate(token, (current, item) => current.Replace(item.Value, item.Key));
            }

            return token;
        }

        /// <summary>
        /// Encode and Decode both read these pairs, so an override must return pairs that work in
        /// both directions. Returning null skips the character swap entirely.
        /// </summary>
        protected virtual Dictionary<string, string> GetTokenCharacterReplacements()
        {
            return new Dictionary<string, string>
            {
                {"+", "_"},
                {"/", "-"},
                {"=", "!"},
            };
        }
    }

    public class SilentLoginToken : Token
    {
        public override string Create(object data)
        {
            int customerID;
            // Anything whose ToString parses as an int is accepted, such as 42 or "42". Null or
            // "abc" throws InvalidEncryptableDataException, which TryCreate reports as false.
            if (data == null || !int.TryParse(data.ToString(), out customerID))
            {
                throw new InvalidEncryptableDataException("Unable to encrypt data. Please provide a valid customer ID.");
            }

            // Encrypt the customer's ID and the 
            // current time of Login.
            return base.Create(new
            {
                customerID = customerID,
                loginDateTime = DateTime.UtcNow,
            });
        }
    }
}
