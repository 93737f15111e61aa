/*
 * Plain data holders: a per-provider record with id, VASA version, active flag and host, and a
 * VimActionResult that carries an array of these records.
 */
using VimApi;

using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Vim;

namespace EvveVex.SmartDeployment.Actions.Vim
{
    public class VasaProviderInfoSimple
    {
        public string ProviderId      { get; set; }
        public string VasaVersion     { get; set; }
        public bool   ActiveStatus    { get; set; }
        public string Host            { get; set; }
    }

    public class GetVimVasaProvidersInfoInstallResult : VimActionResult
    {
        public VasaProviderInfoSimple[] VasaProviders { get; set; }
    }
}
