using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace TortaliaSoftware.Serialization
{
    /// <summary>
    /// AES (CBC, PKCS7) encryption; key and IV come from PBKDF2 (SHA-256, 1000 iterations) over the password and salt.
    /// AES blocks are always 128 bits, so the IV is 16 bytes whatever block size is asked for.
    /// </summary>
    public class AesEncryption : IEncryption
    {
        private const string SaltPadding = "TortaliaSoftware.NinjaDatabasePro.Salt";
        private const int MaxCachedKeys = 16;
        private readonly Dictionary<(string, string, int), (byte[] Key, byte[] IV)> _keys = new Dictionary<(string, string, int), (byte[] Key, byte[] IV)>();

        /// <summary>
        /// Encrypts data with a key derived from the password and salt; block and key sizes are in bits.
        /// </summary>
        public byte[] Encrypt(byte[] data, string password, string salt, int blockSize, int keySize)
        {
            var (key, iv) = Derive(password, salt, keySize);
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                return aes.EncryptCbc(data, iv, PaddingMode.PKCS7);
            }
        }

        /// <summary>
        /// Decrypts data written by Encrypt with the same arguments; a wrong password throws CryptographicException
        /// or gives different bytes.
        /// </summary>
        public byte[] Decrypt(byte[] data, string password, string salt, int blockSize, int keySize)
        {
            var (key, iv) = Derive(password, salt, keySize);
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                return aes.DecryptCbc(data, iv, PaddingMode.PKCS7);
            }
        }

        private (byte[] Key, byte[] IV) Derive(string password, string salt, int keySize)
        {
            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentException("An encryption password is required.", nameof(password));
            }
            lock (_keys)
            {
                if (_keys.TryGetValue((password, salt, keySize), out var cached))
                {
                    return cached;
                }
                var saltBytes = Encoding.UTF8.GetBytes(salt ?? string.Empty);
                if (saltBytes.Length < 8)
                {
                    saltBytes = Encoding.UTF8.GetBytes((salt ?? string.Empty) + SaltPadding);
                }
                var bytes = Rfc2898DeriveBytes.Pbkdf2(password, saltBytes, 1000, HashAlgorithmName.SHA256, keySize / 8 + 16);
                var derived = (bytes[..(keySize / 8)], bytes[(keySize / 8)..]);
                if (_keys.Count >= MaxCachedKeys)
                {
                    _keys.Clear();
                }
                _keys[(password, salt, keySize)] = derived;
                return derived;
            }
        }
    }
}
