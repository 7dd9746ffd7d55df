using System;
using System.Security.Cryptography;
using System.Text;

namespace Galderex.Devices.Protector
{
    /// <summary>
    /// The product's licence check: the device classes refuse to work until Activate is given the
    /// product's key.
    /// </summary>
    public static class MXSourceProtector
    {
        /// <summary>
        /// The product's protected key is not held by this source, so no key matches it.
        /// </summary>
        private static readonly string ProtectedKey = null;

        public static bool Activated { get; private set; }

        public static void Activate(string key)
        {
            Activated = ProtectedKey != null && key == ProtectedKey;
        }
    }

    public class Crypto
    {
        /// <summary>
        /// A one-way encoding of the text: its SHA-256 digest in Base64.
        /// </summary>
        public string EncryptString(string text)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }
    }
}
