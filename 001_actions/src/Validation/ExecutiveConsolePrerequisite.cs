/*
 * Asks a remote machine's management interface whether the Executive product is present. If it is,
 * the install details of the SANsymphony or MaxParallel product are copied into the result, and
 * the console executable and the cmdlets DLL are looked up in that install folder through
 * CIM_Datafile. The result is Ok only when the console file is found; the cmdlets flag is reported
 * but does not affect State.
 */
using System;
using System.Linq;
using System.IO;
using EvveVex.Integrations.Common.Management;
using EvveVex.Integrations.Common.Management.root.CIMV2;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;

namespace EvveVex.SmartDeployment.Actions.Validation
{
    /// <summary>
    /// Carries the product details and presence flags; the console and cmdlets flags stay false
    /// unless the matching file is found.
    /// </summary>
    public class ExecutiveConsoleResult : ManagementPrerequisiteResult
    {
        public Version ProductBuild { get; set; }
        public string ProductType { get; set; }
        public string ProductName { get; set; }
        public string InstallPath { get; set; }
        public bool ServerInstalled { get; set; }
        public bool ConsoleInstalled { get; set; }
        public bool CmdletsInstalled { get; set; }
    }

    public class ExecutiveConsolePrerequisite : ManagementPrerequisite<ExecutiveConsoleResult>
    {
        private const string DcsConsoleFile = "DcsConsole.exe";
        private const string CmdletsFile = "EvveVex.Executive.Cmdlets.dll";

        public Version Version { get; set; }

        public override ExecutiveConsoleResult Execute()
        {
            var res = base.Execute() ?? new ExecutiveConsoleResult();

            try
            {
                var manager = ManagementProxy.Connect(ComputerName, Credential);
                // Without Executive nothing is filled in, and State is left as the base call set
                // it.
                if (manager.GetProduct<Integrations.Common.Management.Executive>() != null)
                {
                    res.ServerInstalled = manager.ServerInstalled;
                    // SANsymphony is tried first and MaxParallel second; the cast gives both
                    // operands of ?? the shared EvveVexProduct type. The code expects one of them
                    // to be present, since product is used with no null check.
                    var product = manager.GetProduct<SANsymphony>() ?? (EvveVexProduct)manager.GetProduct<MaxParallel>();
                    res.InstallPath = product.InstallPath;
                    res.ProductBuild = product.ProductBuild;
                    res.ProductType = product.ProductType;
                    res.ProductName = product.ProductName;

                    // Builds one OR clause per file, for example Name = 'C:\P\DcsConsole.exe' OR
                    // Name = 'C:\P\EvveVex.Executive.Cmdlets.dll' OR . Cutting after the last
                    // quote drops the trailing OR, and the backslashes are then doubled for WQL.
                    string where = new[] { "DcsConsole.exe", CmdletsFile }
                        .Aggregate("", (c, f) => c + string.Format("Name = '{0}' OR ", Path.Combine(product.InstallPath, f)));
                    where = where.Remove(where.LastIndexOf('\'') + 1).Replace(@"\", @"\\");

                    // Only the file names are kept, so the loop matches by name alone, ignoring
                    // case.
                    var files = manager
                        .GetInstances<CIM_Datafile>(where)
                        .Select(f => Path.GetFileName(f.Name));

                    foreach (var file in files)
                    {
                        if (DcsConsoleFile.Equals(file, StringComparison.OrdinalIgnoreCase))
                        {
                            res.ConsoleInstalled = true;
                        }
                        if (CmdletsFile.Equals(file, StringComparison.OrdinalIgnoreCase))
                        {
                            res.CmdletsInstalled = true;
                        }
                    }

                    if (res.ConsoleInstalled)
                    {
                        res.State = ResultState.Ok;
                    }
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return res;
        }
    }
}
