// Stand-in for the PCLCrypto package, which no registry here serves: the symmetric calls the app
// makes, handed on to System.Security.Cryptography. As in PCLCrypto, a call without an IV uses a
// zero IV.
using System;
using System.Security.Cryptography;

namespace PCLCrypto
{
    public enum SymmetricAlgorithm
    {
        AesCbcPkcs7
    }

    public interface ICryptographicKey
    {
        byte[] KeyMaterial { get; }
    }

    public interface ISymmetricKeyAlgorithmProvider
    {
        ICryptographicKey CreateSymmetricKey(byte[] keyMaterial);
    }

    public interface ICryptographicEngine
    {
        byte[] Encrypt(ICryptographicKey key, byte[] data, byte[] iv = null);
        byte[] Decrypt(ICryptographicKey key, byte[] data, byte[] iv = null);
    }

    public static class WinRTCrypto
    {
        public static SymmetricKeyAlgorithmProviderFactory SymmetricKeyAlgorithmProvider { get; } = new SymmetricKeyAlgorithmProviderFactory();
        public static ICryptographicEngine CryptographicEngine { get; } = new AesEngine();

        public class SymmetricKeyAlgorithmProviderFactory
        {
            /// <summary>
            /// The algorithm argument is ignored, so every call gets AES in CBC mode with PKCS#7
            /// padding, whereas PCLCrypto opens the provider for the algorithm named; since
            /// AesCbcPkcs7 is the enum's only member here, the two agree.
            /// </summary>
            public ISymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm)
            {
                return new AesProvider();
            }
        }

        private class AesKey : ICryptographicKey
        {
            public byte[] KeyMaterial { get; set; }
        }

        private class AesProvider : ISymmetricKeyAlgorithmProvider
        {
            public ICryptographicKey CreateSymmetricKey(byte[] keyMaterial)
            {
                return new AesKey { KeyMaterial = keyMaterial };
            }
        }

        private class AesEngine : ICryptographicEngine
        {
            public byte[] Encrypt(ICryptographicKey key, byte[] data, byte[] iv = null)
            {
                using (var aes = Create(key, iv))
                using (var encryptor = aes.CreateEncryptor())
                    return encryptor.TransformFinalBlock(data, 0, data.Length);
            }

            public byte[] Decrypt(ICryptographicKey key, byte[] data, byte[] iv = null)
            {
                using (var aes = Create(key, iv))
                using (var decryptor = aes.CreateDecryptor())
                    return decryptor.TransformFinalBlock(data, 0, data.Length);
            }

            private static Aes Create(ICryptographicKey key, byte[] iv)
            {
                var aes = Aes.Create();
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = key.KeyMaterial;
                aes.IV = iv ?? new byte[16];
                return aes;
            }
        }
    }
}
