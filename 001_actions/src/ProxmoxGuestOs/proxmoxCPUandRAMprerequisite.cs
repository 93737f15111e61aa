/*
 * Prerequisite check that reads a Proxmox node's status and records its CPU count and its total
 * and free memory on the result. Execute sends one status request, takes the first data entry, and
 * reads the cpuinfo and memory sections. A failed request throws a formatted node-failure message,
 * which is logged and rethrown.
 */
using EvveVex.SmartDeployment.Actions;
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using System;
using System.Linq;

namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs
{
    /// <summary>
    /// Memory figures are stored exactly as the node reports them, with no unit conversion.
    /// </summary>
    public class CpuRamResult : RemotePrerequisiteResult
    {
        public long ActualCpuCount { get; set; }

        public decimal ActualRamSize { get; set; }

        public decimal ActualUsableRamSize { get; set; }
    }

    public class proxmoxCPUandRAMprerequisite : RemotePrerequisite<CpuRamResult>
    {
        public override CpuRamResult Execute()
        {
            var result = base.Execute() ?? new CpuRamResult();
            try
            {
                var response = ProxmoxClusterClient.GetClient().Nodes.GetNodeStatus(ComputerName);
                response.Wait();
                if (response.Result.IsSuccess)
                {
                    var data = response.Result.ResponseContent.data?.FirstOrDefault();
                    var cpuinfo = data?.GetDictionary("cpuinfo");
                    var memorydetails = data?.GetDictionary("memory");
                    // A missing cpuinfo section leaves ActualCpuCount at whatever value result
                    // already had. An unparseable cpus value becomes 0.
                    if (cpuinfo != null)
                    {
                        if (!int.TryParse(cpuinfo.GetString("cpus"), out int cpus))
                            cpus = 0;

                        result.ActualCpuCount = cpus;
                    }
                    if (memorydetails != null)
                    {
                        string total = memorydetails.GetString("total");
                        string free = memorydetails.GetString("free");
                        // TryParse failures map to 0, so 0 can mean either no memory or a value
                        // that was absent or not numeric. For example, a free value of "abc" gives
                        // ActualUsableRamSize 0.
                        if (!decimal.TryParse(total, out var totalram))
                            totalram = 0;
                        if (!decimal.TryParse(free, out var freeram))
                            freeram = 0;

                        result.ActualRamSize = totalram;
                        result.ActualUsableRamSize = freeram;
                    }
                }
                else
                {
                    throw new Exception(string.Format(Resources.GetNodeFailure, response.Result.ReasonPhrase, ComputerName));
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }
            return result;
        }
    }
}
