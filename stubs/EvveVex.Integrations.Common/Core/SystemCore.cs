// Stand-in for EvveVex.Integrations.Common.Core.SystemCore (maker's shared library): Win32 console calls.
using System.Runtime.InteropServices;

namespace EvveVex.Integrations.Common.Core
{
    /// <summary>
    /// Calls into the operating system.
    /// </summary>
    public static class SystemCore
    {
        /// <summary>
        /// Detaches the process from its console (Windows only).
        /// </summary>
        /// <returns>True when the console was freed.</returns>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool FreeConsole();
    }
}
