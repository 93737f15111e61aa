/*
 * Runs one OperationAction's delegates and turns their outcomes into a single result. Execute
 * takes the after-reboot path when the action's Result is AfterReboot, and otherwise runs the
 * pre-check, main and post-check sequence. Each delegate call goes through RunWithRetry, which
 * repeats Run with growing sleeps until it succeeds or times out. Run catches exceptions and hands
 * them back through an out parameter, and the executor writes failure text into the action's
 * Details using GetExceptionText.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Engine.Common;
using EvveVex.SmartDeployment.Engine.Model.Properties;

namespace EvveVex.SmartDeployment.Engine.Model
{
	public class ActionExecutor
	{
		private readonly OperationAction _action;
		private readonly ActionResultArguments _e;
		/// <summary>
		/// The wait doubles after each failed attempt: 2, 4, 8, 16 seconds and so on.
		/// </summary>
		public const int InitialWaitSeconds = 2;
		public const int WaitMultiplier = 2;
		/// <summary>
		/// Used when RetryTimeout is zero; ignoring run time, attempts start near 0, 2, 6, 14, 30
		/// and 62 seconds, and the one at 62 is the last.
		/// </summary>
		public readonly TimeSpan DefaultTimeOut = TimeSpan.FromSeconds(42);

		public ActionExecutor(OperationAction action, ActionResultArguments e)
		{
			_action = action;
			_e = e;
		}

		public OperationActionResult Execute()
		{
			if (_action.Result == OperationActionResult.AfterReboot)
			{
				return AfterRebootMethod();
			}

			return MethodWithCheck();
		}

		protected OperationActionResult AfterRebootMethod()
		{
			Exception ex;
			var result = RunWithRetry(_action.AfterRebootMethod, OperationActionMethodType.AfterReboot, out ex);
			SetActionDetails(ex);
			return result;
		}

		protected OperationActionResult MethodWithCheck()
		{
			Exception ex;
			// A Passed pre-check means the work is already done, so the main method is skipped;
			// any other pre-check result lets it run.
			if (_action.PreCheckMethod != null && RunWithRetry(_action.PreCheckMethod, OperationActionMethodType.PreCheck, out ex) == OperationActionResult.Passed)
			{
				// Pre-check method: return Skip if check is done
				_action.Details = Resources.PrecheckFailed;
				return OperationActionResult.Skipped;
			}

			var actionResult = RunWithRetry(_action.MainMethod, OperationActionMethodType.Main, out ex);

			// Returned before the post-check, so the post-check does not run for reboot requests.
			if (actionResult == OperationActionResult.RebootRequested)
			{
				return actionResult;
			}

			if (actionResult == OperationActionResult.Failed)
			{
				SetActionDetails(ex);
				return OperationActionResult.Failed;
			}

			if (_action.PostCheckMethod != null && RunWithRetry(_action.PostCheckMethod, OperationActionMethodType.PostCheck, out ex) == OperationActionResult.Failed)
			{
				var hint = string.Format(Resources.PostcheckFailed, OperationActionResult.Failed);
				if (ex != null)
				{
					hint = string.Format(Resources.PostcheckFailedError, OperationActionResult.Failed, ex.GetType(), GetExceptionText(ex));
				}
				_action.Details = hint;
				return OperationActionResult.Failed;
			}

			return actionResult;
		}

		protected TimeSpan GetTimeOut()
		{
			return _action.RetryTimeout == 0
				? TimeSpan.FromSeconds(DefaultTimeOut.Seconds)
				: TimeSpan.FromSeconds(_action.RetryTimeout);
		}

		protected OperationActionResult RunWithRetry(OperationAction.MethodDelegate method, OperationActionMethodType type, out Exception ex)
		{
			ex = null;
			if (_action is ValidationAction || _action.NoRetry)
			{
				return Run(method, type, out ex);
			}

			var waitSeconds = InitialWaitSeconds;

			var startTime = DateTime.Now;

			OperationActionResult result;

			while (true)
			{
				result = Run(method, type, out ex);
				// A Failed result without an exception stops retrying for a pre-check or when
				// NoRetryOnFail is set; exceptions are retried until the timeout.
				if (ex == null && (result != OperationActionResult.Failed || type == OperationActionMethodType.PreCheck || _action.NoRetryOnFail))
				{
					return result;
				}

				// Elapsed time includes both sleeps and run times; ex keeps the last exception for
				// the caller's Details.
				if (DateTime.Now - startTime > GetTimeOut())
				{
					return OperationActionResult.Failed;
				}

				if (ex != null)
				{
					Log.Write($"{type} failed. Exception: {ex.Message} Retrying");
				}
				else
				{
					Log.Write($"{type} failed. Returned: Failed. Retrying");
				}
				Thread.Sleep(waitSeconds * 1000);
				waitSeconds *= WaitMultiplier;
			}
		}

		protected OperationActionResult Run(OperationAction.MethodDelegate method, OperationActionMethodType type, out Exception ex)
		{
			ex = null;
			try
			{
				// Cleared before every attempt so details from an earlier try do not carry over.
				_action.Details = string.Empty;
				var result = method(_action, _e);
				return result;
			}
			catch (Exception e)
			{
				ex = e;
				// Clears any request the method set before it threw.
				_e.Request = ActionResultRequest.None;
				DeploymentLog.Write($"Exception occured at {_action.Caption}, {type}", e);
				return OperationActionResult.Failed;
			}
		}

		protected void SetActionDetails(Exception ex)
		{
			if (ex != null)
			{
				_action.Details = GetExceptionText(ex);
			}
		}

		protected string GetExceptionText(Exception ex)
		{
			var text = string.Empty;
			if (ex != null)
			{
				var tie = ex as TargetInvocationException;
				if (tie?.InnerException != null)
					return GetExceptionText(tie.InnerException);

				var ae = ex as AggregateException;
				if (ae != null)
				{
					// Inner texts are joined with line breaks and the trailing break is trimmed,
					// so inner messages "a" and "b" give "a\r\nb".
					return ae.InnerExceptions.Aggregate(text, (text1, e) => text1 + GetExceptionText(e) + "\r\n")
						.Trim();
				}

				var message = ex.Message;
				message = message
					.Replace("Command execution stopped because the preference variable \"ErrorActionPreference\" or common parameter is set to Stop: ", "")
					.Replace("The running command stopped because the preference variable \"ErrorActionPreference\" or common parameter is set to Stop: ", "");

				return message;
			}

			return text;
		}
	}
}
