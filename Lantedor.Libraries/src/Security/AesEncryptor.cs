using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Lantedor.Security.Cryptography
{
    /// <summary>
    /// AES-256 (CBC, PKCS7) encryption of strings. The output is Base64 of a random 16-byte IV
    /// followed by the cipher text of the UTF-8 bytes, the form the servers decrypt.
    /// </summary>
    public class AesEncryptor
    {
        /// <summary>Passphrase the product's shared key is derived from.</summary>
        private const string SharedPassphrase = "Lantedor.Security.Cryptography.AesEncryptor";

        /// <summary>Salt of the shared key derivation.</summary>
        private static readonly byte[] s_sharedSalt = Encoding.UTF8.GetBytes("Lantedor Security Center");

        /// <summary>The encryptor with the product's shared key.</summary>
        private static readonly Lazy<AesEncryptor> s_default = new Lazy<AesEncryptor>(CreateDefault);

        private readonly byte[] m_key;

        /// <summary>
        /// Initializes an encryptor with a key.
        /// </summary>
        /// <param name="key">A 16, 24 or 32-byte AES key.</param>
        public AesEncryptor(byte[] key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            m_key = (byte[])key.Clone();
        }

        /// <summary>
        /// Gets the encryptor with the product's shared key.
        /// </summary>
        public static AesEncryptor Default
        {
            get { return s_default.Value; }
        }

        /// <summary>
        /// Encrypts a string.
        /// </summary>
        /// <param name="plainText">The text to encrypt.</param>
        /// <returns>Base64 of the IV followed by the cipher text.</returns>
        public string Encrypt(string plainText)
        {
            if (plainText == null)
            {
                throw new ArgumentNullException(nameof(plainText));
            }
            using (Aes aes = Aes.Create())
            {
                aes.Key = m_key;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (ICryptoTransform encryptor = aes.CreateEncryptor())
                    using (var crypto = new CryptoStream(output, encryptor, CryptoStreamMode.Write))
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(plainText);
                        crypto.Write(bytes, 0, bytes.Length);
                        crypto.FlushFinalBlock();
                        return Convert.ToBase64String(output.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Derives the product's shared 256-bit key.
        /// </summary>
        private static AesEncryptor CreateDefault()
        {
            using (var derive = new Rfc2898DeriveBytes(SharedPassphrase, s_sharedSalt, 10000))
            {
                return new AesEncryptor(derive.GetBytes(32));
            }
        }
    }
}
