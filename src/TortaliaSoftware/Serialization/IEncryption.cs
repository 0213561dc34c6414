namespace TortaliaSoftware.Serialization
{
    /// <summary>
    /// Encrypts and decrypts bytes with a key derived from a password and salt.
    /// </summary>
    public interface IEncryption
    {
        /// <summary>
        /// Encrypts data with a key derived from the password and salt; block and key sizes are in bits.
        /// </summary>
        byte[] Encrypt(byte[] data, string password, string salt, int blockSize, int keySize);

        /// <summary>
        /// Decrypts data written by Encrypt with the same password, salt, block size and key size (in bits).
        /// </summary>
        byte[] Decrypt(byte[] data, string password, string salt, int blockSize, int keySize);
    }
}
