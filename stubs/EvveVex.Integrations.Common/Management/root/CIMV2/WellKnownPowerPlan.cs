// Stand-in for root.CIMV2.WellKnownPowerPlan of EvveVex.Integrations.Common (maker's shared library): the power plans
// Windows ships, by powercfg alias, GUID and name.
using System;
using System.Collections.Generic;

namespace EvveVex.Integrations.Common.Management.root.CIMV2
{
    /// <summary>
    /// The power plans Windows ships.
    /// </summary>
    public static class WellKnownPowerPlan
    {
        private const string HighPerformance = "8c5e7fda-e8bf-4a96-9a85-a6e23a8c635c";
        private const string Balanced = "381b4222-f694-41f0-9685-ff5bb260df2e";
        private const string PowerSaver = "a1841308-3541-4fab-bc81-f71556f20b4a";

        /// <summary>
        /// The WMI path (root\cimv2\power Win32_PowerPlan) of each plan, by powercfg alias (SCHEME_MIN …), GUID or name.
        /// </summary>
        public static readonly IDictionary<string, string> WmiPath = Build();

        private static IDictionary<string, string> Build()
        {
            var paths = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var plan in new[]
            {
                new[] { HighPerformance, "SCHEME_MIN", "High performance" },
                new[] { Balanced, "SCHEME_BALANCED", "Balanced" },
                new[] { PowerSaver, "SCHEME_MAX", "Power saver" }
            })
            {
                var path = string.Format("Win32_PowerPlan.InstanceID=\"Microsoft:PowerPlan\\\\{{{0}}}\"", plan[0]);
                foreach (var key in plan)
                    paths[key] = path;
            }
            return paths;
        }
    }
}
