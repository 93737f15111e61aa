/*
 * Decides whether a credential can connect to the executive service on ComputerName and,
 * optionally, holds each of three roles. Execute first calls CanUserConnect. Only if that succeeds
 * does it run a UserInRolePrerequisite for each enabled role flag. Success is set only when every
 * enabled role check succeeded, and exceptions from the role checks are logged and rethrown.
 */
using System;
using System.Net;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Validation
{
    public class UserResult : ExecutivePrerequisiteResult
    {
    }

    public class UserPrerequisite : ExecutivePrerequisite<UserResult>
    {
        /// <summary>
        /// Defaults to true, so the owners role is checked unless turned off; the reader and VVol
        /// manager checks default to false.
        /// </summary>
        public bool IsOnwerRole { get; set; } = true;

        public bool IsReaderRole { get; set; }

        public bool IsVVolManagersRole { get; set; }

        public override UserResult Execute()
        {
            UserResult result = base.Execute() ?? new UserResult();

            try
            {
                if (CanUserConnect(ComputerName, Credential))
                {
                    // Starts true and is cleared by any failing role check, so with all three
                    // flags false a successful connection alone yields Success.
                    bool flag = true;

                    // Each enabled role check runs even when an earlier one failed, so every
                    // selected role is queried on every call.
                    if (IsOnwerRole)
                    {
                        if (new UserInRolePrerequisite
                        {
                            ComputerName = ComputerName,
                            Credential = Credential,
                            UserRoleId = DcsUserRoleInfo.OwnersRoleId
                        }.Execute().State != ResultState.Success)
                        {
                            flag = false;
                        }
                    }

                    if (IsReaderRole)
                    {
                        if (new UserInRolePrerequisite
                        {
                            ComputerName = ComputerName,
                            Credential = Credential,
                            UserRoleId = DcsUserRoleInfo.ReadersRoleId
                        }.Execute().State != ResultState.Success)
                        {
                            flag = false;
                        }
                    }

                    if (IsVVolManagersRole)
                    {
                        if (new UserInRolePrerequisite
                        {
                            ComputerName = ComputerName,
                            Credential = Credential,
                            UserRoleId = DcsUserRoleInfo.VVolManagersRoleId
                        }.Execute().State != ResultState.Success)
                        {
                            flag = false;
                        }
                    }

                    if (flag)
                        result.State = ResultState.Success;
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Any exception from the connection prerequisite is swallowed. Like a null result or a
        /// non-Success state, it yields false rather than propagating to the caller.
        /// </summary>
        public static bool CanUserConnect(string computerName, NetworkCredential credential)
        {
            var action = new ExecutiveConnectionPrerequisite
            {
                ComputerName = computerName,
                Credential = credential
            };

            ActionResult result;
            try
            {
                result = action.Execute();
            }
            catch
            {
                result = null;
            }

            return result != null && result.State == ResultState.Success;
        }
    }
}
