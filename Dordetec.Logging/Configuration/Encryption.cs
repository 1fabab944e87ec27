using System;

namespace Dordetec.Logging.Configuration
{
    /// <summary>
    /// Encrypted configuration values are not supported: there is no decoder. Store values as plain
    /// text (isEncrypted="false" or encrypted="false").
    /// </summary>
    public static class Encryption
    {
        public static string Encrypt(string plainText)
        {
            throw new NotSupportedException("Encrypted configuration values are not supported; store the value as plain text.");
        }

        public static string Decrypt(string cipherText)
        {
            throw new NotSupportedException("Encrypted configuration values are not supported; store the value as plain text.");
        }
    }
}
