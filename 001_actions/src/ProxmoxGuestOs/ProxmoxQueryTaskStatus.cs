/*
 * Polls a Proxmox task until the node reports it stopped, then turns the outcome into a success or
 * failure result with a textual exit status. ValidateParameters requires a task id and a positive
 * polling interval. In Execute, each pass of the loop fetches the task status, returns when the
 * task has stopped, and otherwise sleeps for the interval. A failed status request ends the loop
 * with a Failure result. The exception is a parameter verification error, where the task log is
 * read and searched for a verdict instead. Only the poll limit and unexpected errors throw, and
 * both are logged and rethrown.
 */
using EvveVex.SmartDeployment.Actions;
using EvveVex.SmartDeployment.Actions.ProxmoxGuestOs_Common;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvveVex.SmartDeployment.Actions.ProxmoxGuestOs
{
    public class ProxmoxQueryTaskStatusResult : ManagementActionResult
    {
        /// <summary>
        /// Holds the node's exitstatus text, a line taken from the log, or a reason phrase,
        /// depending on which branch ended polling.
        /// </summary>
        public string ExitStatus { get; set; }
    }

    public class ProxmoxQueryTaskStatus : ManagementAction<ProxmoxQueryTaskStatusResult>
    {
        /// <summary>
        /// Gets or sets the task id.
        /// </summary>
        public string TaskId { get; set; }
        /// <summary>
        /// Seconds slept between polls. It also scales the overall wait, because the limit counts
        /// polls rather than elapsed time.
        /// </summary>
        public int IntervalInSeconds { get; set; }

        public override bool ValidateParameters()
        {
            var result = base.ValidateParameters();
            try
            {
                if (string.IsNullOrWhiteSpace(TaskId))
                {
                    throw new ActionParameterException("Parameter: TaskId");
                }
                if (IntervalInSeconds <= 0)
                {
                    throw new ActionParameterException("Parameter: IntervalInSeconds");
                }
            }
            catch (Exception exception)
            {
                DeploymentLog.Write(exception);
                throw;
            }

            return result;
        }

        public override ProxmoxQueryTaskStatusResult Execute()
        {
            var result = base.Execute() ?? new ProxmoxQueryTaskStatusResult();
            try
            {
                // Because of the pre-increment, polls 1 to 60 run and the 61st pass throws. With
                // IntervalInSeconds 5 that allows about 60 × 5 = 300 seconds of sleeping.
                int timeoutSeconds = 60;
                int total  = 0;
                
                while (true)
                {
                    if (++total > timeoutSeconds)
                    {
                        throw new Exception($"ProxmoxQueryTaskStatus : {TaskId} did not complete in expected time.");
                    }
                
                    var client = ProxmoxClusterClient.GetClient();
                    var response = client.Nodes.GetTaskStatus(ComputerName, TaskId);
                    response.Wait();
                
                    if (response.Result.IsSuccess)
                    {
                        var data = response.Result.ResponseContent.data?.FirstOrDefault();
                        // A task that is still running, or a reply without data, falls through to
                        // the sleep and is polled again.
                        if (data != null && data.HasProperty("status") && data.GetString("status") == "stopped")
                        {
                            string exitStatus =
                                data.HasProperty("exitstatus") ? data.GetString("exitstatus") : null;
                            result.ExitStatus = exitStatus;
                            // Only an exit status of exactly OK counts as success. Any other text,
                            // or a missing exitstatus (null), yields Failure.
                            result.State = exitStatus == "OK" ? ResultState.Success : ResultState.Failure;
                            return result;
                        }
                    }
                    else
                    {
                        // A missing reason phrase is replaced so the substring test below never
                        // runs on null.
                        string reason = response.Result.ReasonPhrase ?? "Unknown error";
                        // Only this phrase, matched case-insensitively, triggers a look at the
                        // task log. Every other failed status request ends polling with Failure
                        // and the reason as ExitStatus.
                        if (reason.IndexOf("parameter verification failed", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            var logResponse = client.Nodes.GetTaskLog(ComputerName, TaskId);
                            logResponse.Wait();
                            if (logResponse.Result.IsSuccess)
                            {
                                var logEntries = new List<string>();
                                var data = logResponse.Result.ResponseContent.data;
                                if (data != null)
                                {
                                    foreach (var entry in data)
                                    {
                                        // Only entries with a non-empty t property are kept, and
                                        // log order is preserved.
                                        if (entry.HasProperty("t"))
                                        {
                                            string line = entry.GetString("t");
                                            if (!string.IsNullOrEmpty(line))
                                            {
                                                logEntries.Add(line);
                                            }
                                        }
                                    }
                                }
                                // The checks run in order. A log of exactly one line saying the
                                // file cannot be opened is taken as success; otherwise any line
                                // containing TASK OK wins over error lines.
                                if (logEntries.Count == 1 &&
                                    logEntries[0].IndexOf("unable to open file - No such file or directory",
                                        StringComparison.OrdinalIgnoreCase) >= 0)
                                {
                                    result.ExitStatus = "Log file not found — assumed successful.";
                                    result.State = ResultState.Success;
                                    return result;
                                }
                                else if (logEntries.Any(line => line.IndexOf("TASK OK", StringComparison.OrdinalIgnoreCase) >= 0))
                                {
                                    result.ExitStatus = "TASK OK";
                                    result.State = ResultState.Success;
                                    return result;
                                }
                                else
                                {
                                    // LastOrDefault picks the final TASK ERROR line, so when there
                                    // are several errors the latest one is reported.
                                    var errorLine = logEntries.LastOrDefault(line =>
                                        line.IndexOf("TASK ERROR", StringComparison.OrdinalIgnoreCase) >= 0);
                                    if (errorLine != null)
                                    {
                                        result.ExitStatus = errorLine;
                                        result.State = ResultState.Failure;
                                        return result;
                                    }
                                    else
                                    {
                                        // When there is no OK or error marker, including when the
                                        // log is empty, polling still ends as Failure.
                                        result.ExitStatus = "No definitive task status found in log";
                                        result.State = ResultState.Failure;
                                        return result;
                                    }
                                }
                            }
                            else
                            {
                                // If the log itself cannot be fetched, its reason phrase becomes
                                // the exit status.
                                result.ExitStatus = logResponse.Result.ReasonPhrase;
                                result.State = ResultState.Failure;
                                return result;
                            }
                        }
                        else
                        {
                            result.ExitStatus = reason;
                            result.State = ResultState.Failure;
                            return result;
                        }
                    }
                    
                    // Sleep blocks the calling thread. The multiplication converts seconds to
                    // milliseconds, so 5 becomes 5000.
                    System.Threading.Thread.Sleep(IntervalInSeconds * 1000);
                }
            }
            catch (Exception exception)
            {
                DeploymentLog.Write(exception);
                throw;
            }
        }
    }
}
