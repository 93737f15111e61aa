using System;
using System.Linq;

namespace EvveVex.SmartDeployment.Templates.Helpers
{
    /// <summary>
    /// Names for new networks and bridges.
    /// </summary>
    public static class NetworkName
    {
        /// <summary>
        /// Returns <paramref name="baseName"/> followed by the lowest number from 1 up that gives a name not among
        /// <paramref name="existingNames"/> (compared without case).
        /// </summary>
        /// <param name="existingNames">The names in use</param>
        /// <param name="baseName">The base of the new name</param>
        /// <returns>The new name</returns>
        public static string GetNextName(string[] existingNames, string baseName)
        {
            var used = existingNames ?? new string[0];
            for (var i = 1; ; i++)
            {
                var name = baseName + i;
                if (!used.Contains(name, StringComparer.OrdinalIgnoreCase))
                    return name;
            }
        }
    }
}
