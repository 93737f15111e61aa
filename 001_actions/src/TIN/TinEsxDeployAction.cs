/*
 * Carries connection, guest-login, source VM, datastore and local-path settings as plain
 * properties on top of RemotePowerShellAction and adds no execution logic of its own.
 */
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.TIN
{
    public class TinEsxDeployAction : RemotePowerShellAction<RemotePowerShellActionResult>
    {

        public string EsxServer { get; set; }

        public string User { get; set; }

        public string Password { get; set; }

        public string VmHost { get; set; }

        public string GuestUser { get; set; }

        public string GuestPassword { get; set; }

        public string SourceVm { get; set; }

        public string DataStore { get; set; }
    
        public string LocalPath { get; set; }

    }
}
