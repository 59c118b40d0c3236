// Stand-in for the vendor's Calsafen.RaySuite.Common library: the RayFlow helpers.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Calsafen.RaySuite.Common.RayFlow.Helpers
{
    /// <summary>
    /// Runs an asynchronous call to its end on the calling thread.
    /// </summary>
    public static class AsyncHelper
    {
        public static T RunSync<T>(Func<Task<T>> func)
        {
            return Task.Run(func).GetAwaiter().GetResult();
        }
    }

    /// <summary>
    /// Encrypts passwords for passing them on: "enc:" and the base64 of the text's bytes xor-ed with the key's SHA-256 hash.
    /// </summary>
    public static class LegacyPasswordHelper
    {
        private const string Prefix = "enc:";

        public static string Encrypt(string text, string key)
        {
            return Prefix + Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(text), key));
        }

        /// <summary>
        /// Decrypts a value made by <see cref="Encrypt"/>; any other value throws a <see cref="FormatException"/>.
        /// </summary>
        public static string Decrypt(string cipher, string key)
        {
            if (!cipher.StartsWith(Prefix, StringComparison.Ordinal))
            {
                throw new FormatException("The value is not an encrypted password.");
            }

            return Encoding.UTF8.GetString(Xor(Convert.FromBase64String(cipher.Substring(Prefix.Length)), key));
        }

        private static byte[] Xor(byte[] data, string key)
        {
            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            return data.Select((b, i) => (byte)(b ^ hash[i % hash.Length])).ToArray();
        }
    }
}
