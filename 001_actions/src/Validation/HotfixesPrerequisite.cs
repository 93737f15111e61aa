/*
 * Runs HotfixValidation.Validate over a set of rules under the given credential and reports Ok
 * when it returns no missing hotfixes; the missing list is returned as it comes.
 */
using System;
using System.Linq;
using System.Net;
using EvveVex.SmartDeployment.Actions.Installation;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Validation
{
    public class HotfixesResult : PrerequisiteResult
    {
        public string[] MissingHotfixes { get; set; }
    }

    public class HotfixesPrerequisite : Prerequisite<HotfixesResult>
    {
        public HotfixValidationRule[] Rules { get; set; }

        public NetworkCredential Credential { get; set; }

        public override bool ValidateParameters()
        {
            var res = base.ValidateParameters();

            try
            {
                // Null entries are rejected here because Validate receives the array unchanged.
                if (Rules == null || Rules.Length == 0 || Rules.Any(r => r == null))
                {
                    throw new ActionParameterException("Parameter: Rules");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return res;
        }

        public override HotfixesResult Execute()
        {
            var res = base.Execute() ?? new HotfixesResult();

            try
            {
                // The validation runs inside ImpersonateRunInstallAction with Credential, so any
                // file access in Validate uses that identity. Its string[] return comes back as
                // the untyped Result and is cast.
                var impPrerqu = new ImpersonateRunInstallAction()
                {
                    Delegate = new Func<string[]>(() => HotfixValidation.Validate(Rules)),
                    Credential = this.Credential
                };
                var impRes = impPrerqu.Execute();
                var missingHotfixes = (string[])impRes.Result;
                // Null and empty both count as nothing missing. MissingHotfixes is set either way,
                // so it can be null when the State is Ok.
                if (missingHotfixes == null || missingHotfixes.Length == 0)
                    res.State = ResultState.Ok;
                res.MissingHotfixes = missingHotfixes;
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
