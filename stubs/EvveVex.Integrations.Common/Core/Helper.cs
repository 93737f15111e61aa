// Stand-in for EvveVex.Integrations.Common.Core.Helper (maker's shared library).
using System.Security.Cryptography;
using System.Text;

namespace EvveVex.Integrations.Common.Core
{
    /// <summary>
    /// General helpers.
    /// </summary>
    public static class Helper
    {
        private const string Upper = "ABCDEFGHJKLMNPQRSTUVWXYZ";
        private const string Lower = "abcdefghijkmnopqrstuvwxyz";
        private const string Digits = "23456789";
        private const string Specials = "!#$%*+-=?@_";

        /// <summary>
        /// Generates a random password holding upper and lower case letters, digits and special characters.
        /// </summary>
        /// <param name="length">Length of the password (at least 4).</param>
        public static string GeneratePassword(int length = 16)
        {
            if (length < 4)
                length = 4;

            var sets = new[] { Upper, Lower, Digits, Specials };
            var all = Upper + Lower + Digits + Specials;
            var chars = new char[length];
            for (var i = 0; i < length; i++)
            {
                var set = i < sets.Length ? sets[i] : all;
                chars[i] = set[RandomNumberGenerator.GetInt32(set.Length)];
            }

            // shuffle, so that the classes do not always come first
            for (var i = length - 1; i > 0; i--)
            {
                var j = RandomNumberGenerator.GetInt32(i + 1);
                var c = chars[i];
                chars[i] = chars[j];
                chars[j] = c;
            }
            return new StringBuilder().Append(chars).ToString();
        }
    }
}
