/*
 * Compares the remote computer's installed memory, read over WMI, against the RamSize minimum. It
 * first records visible memory from Win32_OperatingSystem, then sums the capacity of every
 * Win32_PhysicalMemory module. If that query fails, a value cannot be read, or the sum is zero, it
 * logs a warning and takes TotalPhysicalMemory from Win32_ComputerSystem instead. Only
 * ActualRamSize decides the outcome.
 */
using System;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using System.Management;
using System.Linq;

namespace EvveVex.SmartDeployment.Actions.Validation
{
	public class RamResult: RemotePrerequisiteResult
	{
        public decimal ActualRamSize { get; set; }
        public decimal ActualUsableRamSize { get; set; }
	}

	public class RamPrerequisite: RemotePrerequisite<RamResult>
	{
		
		public decimal RamSize { get; set; }

		public override bool ValidateParameters()
		{
			var retVal = base.ValidateParameters();
			try
			{
				// RamSize is compared with byte counts, so it must be given in bytes; any value
				// below 1, including fractions such as 0.5, is rejected.
				if (this.RamSize < 1)
				{
				    throw new ActionParameterException("Parameter: RamSize");
				}
			}
			catch (Exception e)
			{
			    DeploymentLog.Write(e);
			    throw;
			}

			return retVal;
		}

		public override RamResult Execute()
		{
			var result = base.Execute() ?? new RamResult();

			var options = new ConnectionOptions();
			// Without a user name the options carry no credentials, so WMI connects as the
			// identity of the calling process.
			if (Credential != null && !string.IsNullOrWhiteSpace(Credential.UserName))
			{
				options.Username = Credential.UserName;
				options.Password = Credential.Password;
			}

			// For a ComputerName of host1 this yields \\host1\root\cimv2, the standard WMI
			// namespace.
			string scope = string.Format("\\\\{0}\\root\\cimv2", ComputerName);

            try
            {
                var sc = new ManagementScope(scope, options);
                sc.Connect();

                using (var wmiClass = new ManagementClass(sc, new ManagementPath("Win32_OperatingSystem"), null))
                {
                    using (var instances = wmiClass.GetInstances())
                    {
                        foreach (var os in instances.OfType<ManagementObject>())
                        {
                            using (os)
                            {
                                // WMI reports TotalVisibleMemorySize in kilobytes, and multiplying
                                // by 1024 gives bytes, so 8388608 KB becomes 8589934592. Only the
                                // first instance is read.
                                result.ActualUsableRamSize = (ulong)os["TotalVisibleMemorySize"] * 1024;
                                break;
                            }
                        }
                    }
                }

                // Attempt to read the capacities of the DIMMs first. This will not include
                // RAM used by the ROM, the BIOS, video memory etc. However for the purposes
                // of checking the minimum requirements it shouldn't matter.
                try
                {
                    using (var wmiClass = new ManagementClass(sc, new ManagementPath("Win32_PhysicalMemory"), null))
                    {
                        using (var instances = wmiClass.GetInstances())
                        {
                            foreach (var os in instances.OfType<ManagementObject>())
                            {
                                using (os)
                                {
                                    // Capacity is in bytes per module, so two 8 GiB modules sum to
                                    // 17179869184. The unboxing cast throws if a module reports no
                                    // value, which also leads to the fallback.
                                    result.ActualRamSize += (ulong)os["Capacity"];
                                }
                            }
                        }
                    }
                    // Throwing here sends an empty sum into the same fallback as a failed query.
                    if (result.ActualRamSize == 0)
                    {
                        throw new InvalidOperationException("Win32_PhysicalMemory reported no capacity.");
                    }
                }
                catch (Exception exc)
                {
                    DeploymentLog.Write(exc, LogEntryType.Warning);

                    // Fallback to using TotalPhysicalMemory if we're on a VM or the vendor hasn't provided
                    // capacity details for the DIMMs.
                    using (var wmiClass = new ManagementClass(sc, new ManagementPath("Win32_ComputerSystem"), null))
                    {
                        using (var instances = wmiClass.GetInstances())
                        {
                            foreach (var os in instances.OfType<ManagementObject>())
                            {
                                using (os)
                                {
                                    // Assignment, not addition, replaces any partial module sum
                                    // with the total from this class.
                                    result.ActualRamSize = (ulong)os["TotalPhysicalMemory"];
                                }
                            }
                        }
                    }
                }

					// With a RamSize of 8589934592 and 17179869184 bytes found, the check passes;
					// usable memory plays no part in the result.
					if (result.ActualRamSize >= RamSize)
					{
						result.State = ResultState.Validated;
					}
            }
            catch (Exception exc)
			{
				DeploymentLog.Write(exc);
				throw;
			}
			return result;
		}
	}
}
