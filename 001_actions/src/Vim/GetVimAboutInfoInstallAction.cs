/*
 * Connects to a VIM service and copies the API type, API version, build and product version from
 * its about information into the action result.
 */
using System;

using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Vim;

namespace EvveVex.SmartDeployment.Actions.Vim
{
    public class GetVimAboutInfoInstallResult : VimActionResult
    {
        public VimApiType ApiType { get; set; }
        public Version ApiVersion { get; set; }

        public string Build { get; set; }
        public Version Version { get; set; }
    }

    public class GetVimAboutInfoInstallAction : VimAction<GetVimAboutInfoInstallResult>
    {
        public override GetVimAboutInfoInstallResult Execute()
        {
            // A null from base.Execute is replaced by a fresh result.
            var result = base.Execute() ?? new GetVimAboutInfoInstallResult();

            // https://docs.vmware.com/en/VMware-vSphere/6.7/com.vmware.wssdk.apiref.doc/right-pane.html

            try
            {
                // https://vdc-repo.vmware.com/vmwb-repository/dcr-public/9b33d0c2-d68c-470c-8907-372b31dae104/749d634b-8246-499e-a7b6-9db147cf34c7/doc/vim.ServiceInstance.html
                using (var proxyClient = VimProxy.Connect(ComputerName, Credential))
                {
                    // Enum.Parse is case-sensitive here and throws when apiType names no
                    // VimApiType member. The version strings must parse as Version, meaning two to
                    // four dot-separated numbers. State becomes Completed only after all four
                    // fields are read.
                    result.ApiType = (VimApiType)Enum.Parse(typeof(VimApiType), proxyClient.ServiceContent.about.apiType);
                    result.ApiVersion = new Version(proxyClient.ServiceContent.about.apiVersion);
                    result.Build = proxyClient.ServiceContent.about.build;
                    result.Version = new Version(proxyClient.ServiceContent.about.version);

                    result.State = ResultState.Completed;
                }
            }
            catch (Exception e)
            {
                // Errors are logged and rethrown, and the using block disposes the proxy in either
                // case.
                DeploymentLog.Write(e);
                throw;
            }

            return result;
        }
    }
}
