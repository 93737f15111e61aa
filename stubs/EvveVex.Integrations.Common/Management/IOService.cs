// Stand-in for EvveVex.Integrations.Common.Management.IOService (maker's shared library): file helpers.
using System.IO;
using System.Security.Cryptography;

namespace EvveVex.Integrations.Common.Management
{
    /// <summary>
    /// File helpers.
    /// </summary>
    public static class IOService
    {
        /// <summary>
        /// Returns the MD5 checksum of a file as lower case hex digits, or null when the file does not exist.
        /// </summary>
        public static string GetMd5Cheksum(string path)
        {
            if (!File.Exists(path))
                return null;

            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(path))
            {
                return System.Convert.ToHexString(md5.ComputeHash(stream)).ToLowerInvariant();
            }
        }
    }
}
