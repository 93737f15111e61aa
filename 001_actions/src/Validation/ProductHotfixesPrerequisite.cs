/*
 * Reads hotfix lists that products keep in their install folders on a remote machine and reports
 * Ok when the list is empty. The shared base maps a path through ToAdminShare for ComputerName and
 * reads it line by line under Credential. The Integration Kit and SANsymphony checks differ only
 * in how they find the file. The path and the lines are returned in the result whatever the State.
 */
using System;
using System.IO;
using EvveVex.Integrations.Common.Core;
using EvveVex.Integrations.Common.Management;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;

namespace EvveVex.SmartDeployment.Actions.Validation
{
    public class ProductHotfixesPrerequisiteResult : ManagementPrerequisiteResult
    {
        /// <summary>
        /// FilePath is the path as seen on the remote machine, before mapping; each Hotfixes entry
        /// is one line of that file.
        /// </summary>
        public string FilePath { get; set; }
        public string[] Hotfixes { get; set; }
    }

    public abstract class ProductHotfixesPrerequisite<T> : ManagementPrerequisite<T>
        where T : ProductHotfixesPrerequisiteResult
    {
        protected virtual string[] GetHotfixes(string hotfixesPath)
        {
            // File.ReadAllLines runs as the impersonated delegate with localPath as its only
            // argument; read errors are not caught here.
            string localPath = new Uri(hotfixesPath).ToAdminShare(ComputerName).LocalPath;
            return (string[])new ImpersonateRunInstallAction
            {
                Delegate = new Func<string, string[]>(File.ReadAllLines),
                Args = new object[]
                {
                    localPath
                },
                Credential = Credential
            }.Execute().Result;
        }
    }

    public class IntegrationKitHotfixesPrerequisite : ProductHotfixesPrerequisite<ProductHotfixesPrerequisiteResult>
    {
        public override ProductHotfixesPrerequisiteResult Execute()
        {
            var res = base.Execute() ?? new ProductHotfixesPrerequisiteResult();

            try
            {
                var manager = ManagementProxy.Connect(ComputerName, Credential);
                var integrationKit = manager.GetProduct<IntegrationKit>();
                // The file is looked for in the Integration Kit install folder, and any line in it
                // keeps State from becoming Ok.
                string filePath = Path.Combine(integrationKit.InstallPath, "hotfix_check_log.txt");

                var hotfixes = GetHotfixes(filePath);
                // An empty file means Ok; blank lines still count as entries because ReadAllLines
                // returns them.
                if (hotfixes.Length == 0)
                {
                    res.State = ResultState.Ok;
                }

                res.FilePath = filePath;
                res.Hotfixes = hotfixes;
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return res;
        }
    }

    public class SANsymphonyHotfixesPrerequisite : ProductHotfixesPrerequisite<ProductHotfixesPrerequisiteResult>
    {
        public override ProductHotfixesPrerequisiteResult Execute()
        {
            var res = base.Execute() ?? new ProductHotfixesPrerequisiteResult();

            try
            {
                var manager = ManagementProxy.Connect(ComputerName, Credential);
                var product = manager.GetProduct<SANsymphony>();

                string filePath = GetHotfixesPath(product.InstallPath);
                var hotfixes = GetHotfixes(filePath);

                if (hotfixes.Length == 0)
                {
                    res.State = ResultState.Ok;
                }

                res.FilePath = filePath;
                res.Hotfixes = hotfixes;
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return res;
        }

        private string GetHotfixesPath(string installPath)
        {
            // The .txt.txt name is tried first, and the single .txt name is used only when that
            // file does not exist.
            string filePath = Path.Combine(installPath, "install_recomended_hotfixes.txt.txt");
            // The lambda assigns the captured filePath local, so the choice made under
            // impersonation is the value returned after Execute. File.Exists checks the path as
            // given, without mapping it through ToAdminShare.
            var getPathPrerequ = new ImpersonateRunInstallAction
            {
                Delegate = new System.Action(() =>
                {
                    if (!File.Exists(filePath))
                    {
                        filePath = Path.Combine(installPath, "install_recomended_hotfixes.txt");
                    }
                }),
                Credential = Credential
            };
            getPathPrerequ.Execute();

            return filePath;
        }
    }
}
