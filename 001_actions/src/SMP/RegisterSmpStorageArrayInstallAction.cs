/*
 * Records the executive server's own storage server group, with its member servers, in the
 * StorageManagementProvider configuration XML on SmpNode. Execute runs four steps in a fixed
 * order. Initialize finds the config file location, LoadConfiguration reads it, AddStorageArray
 * replaces this group's entry, and SaveConfiguration writes it back. Each step depends on the
 * field set by the step before. File reads and writes run under SmpCredential through
 * ImpersonateRunInstallAction, while the executive server is queried with ExecutiveCredential.
 */
using EvveVex.Executive;
using EvveVex.Integrations.Common.Core;
using EvveVex.Integrations.Common.Management;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Actions.Properties;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;
using System;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace EvveVex.SmartDeployment.Actions.SMP
{
    public class RegisterSmpStorageArrayInstallResult : ActionResult
    {
        public Version Version { get; set; }
    }

    public class RegisterSmpStorageArrayInstallAction : SmartDeployment.Common.Entity.Action<RegisterSmpStorageArrayInstallResult>
    {
        /// <summary>
        /// _uri is set by Initialize and _configuration by LoadConfiguration; both stay null until
        /// Execute reaches those steps.
        /// </summary>
        private Uri _uri;
        private XElement _configuration;

        public string SmpNode { get; set; }

        public NetworkCredential SmpCredential { get; set; }

        public string ExecutiveServer { get; set; }

        public NetworkCredential ExecutiveCredential { get; set; }

        /// <summary>
        /// Requires SmpNode and ExecutiveServer to be non-blank; the credentials are not checked. A
        /// failure is logged and rethrown rather than reported as false.
        /// </summary>
        public override bool ValidateParameters()
        {
            var result = base.ValidateParameters();

            try
            {
                if (string.IsNullOrWhiteSpace(SmpNode))
                {
                    throw new ActionParameterException("Parameter: " + nameof(SmpNode));
                }
                if (string.IsNullOrWhiteSpace(ExecutiveServer))
                {
                    throw new ActionParameterException("Parameter: " + nameof(ExecutiveServer));
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }

        public override RegisterSmpStorageArrayInstallResult Execute()
        {
            var result = base.Execute() ?? new RegisterSmpStorageArrayInstallResult();

            try
            {
                Initialize();

                LoadConfiguration();
                AddStorageArray();
                SaveConfiguration();

                result.State = ResultState.Successful;
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }

        private void Initialize()
        {
            var smp = ManagementProxy.Connect(SmpNode, SmpCredential).GetProduct<StorageManagementProvider>();

            Uri uri;
            // Accepts a file URI that is either UNC or local. A loopback path is passed through
            // ToAdminShare with SmpNode because it names a path on SmpNode, where ConfigPath was
            // read, not on this machine. A UNC path is used as is.
            if (!Uri.TryCreate(smp.ConfigPath, UriKind.Absolute, out uri) || !uri.IsFile || !(uri.IsUnc || uri.IsLoopback))
            {
                throw new Exception(string.Format(Resources.SmpConfigFileInvalidUri, smp.ConfigPath));
            }

            _uri = uri.IsLoopback ? uri.ToAdminShare(SmpNode) : uri;
        }

        private void LoadConfiguration()
        {
            Exec((System.Action)(() =>
                {
                    // Loads from the URI string, while SaveConfiguration writes to LocalPath,
                    // which for a UNC URI is the \\server\share form of the same file.
                    _configuration = XElement.Load(_uri.ToString());
                }), SmpCredential);
        }

        private void SaveConfiguration()
        {
            Exec((System.Action)(() =>
                {
                    _configuration.Save(_uri.LocalPath);
                }), SmpCredential);
        }

        private void AddStorageArray()
        {
            var service = ServiceProxy.Connect(ExecutiveServer, ExecutiveCredential);

            // First throws if the executive reports no group with OurGroup set.
            var group = service.StorageProxy.GetServerGroups().First(g => g.OurGroup);

            // The filter is lazy and runs only when the server elements are built below.
            var servers = service.StorageProxy.GetServers().Where(s => s.GroupId.Equals(group.Id));

            // Only direct group children of the root are searched, with the id compared ignoring
            // case.
            var thisGroup = _configuration.Elements("group")
                .FirstOrDefault(g => g.Attributes("id").Any(a => 
                group.Id.Equals(a.Value, StringComparison.OrdinalIgnoreCase)));

            if (thisGroup != null)
            {
                // Removes the first matching entry so the group is rebuilt from current data
                // instead of merged with old entries.
                thisGroup.Remove();
            }

            // Example: group id G1 with servers A and B yields <group
            // id="G1"><servers><server>A</server><server>B</server></servers></group>, appended as
            // the last child of the root.
            thisGroup = new XElement("group", new XAttribute("id", group.Id));
            thisGroup.Add(new XElement("servers", servers.
                Select(s => new XElement("server", s.HostName))));

            _configuration.Add(thisGroup);
        }

        /// <summary>
        /// Runs the delegate inside an ImpersonateRunInstallAction that carries the given
        /// credential.
        /// </summary>
        private static void Exec(System.Action action, NetworkCredential credential)
        {
            new ImpersonateRunInstallAction
            {
                Delegate = action,
                Credential = credential
            }.Execute();
        }
    }
}
