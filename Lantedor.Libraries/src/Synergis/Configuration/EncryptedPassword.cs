using Lantedor.Security.Cryptography;

namespace Lantedor.Synergis.Configuration.Settings.Sections
{
    /// <summary>
    /// A password as a configuration file stores it: encrypted with the product's shared key
    /// (the attribute next to it says <c>encrypted="true"</c>).
    /// </summary>
    public class EncryptedPassword
    {
        private string m_rawPassword = string.Empty;

        /// <summary>
        /// Gets the stored (encrypted) form of the password.
        /// </summary>
        public string RawPassword
        {
            get { return m_rawPassword; }
        }

        /// <summary>
        /// Sets the password in clear; the stored form becomes its encryption.
        /// </summary>
        public string DecryptedPassword
        {
            set { m_rawPassword = AesEncryptor.Default.Encrypt(value ?? string.Empty); }
        }
    }
}
