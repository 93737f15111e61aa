/*
 * A deployable step whose work is held in four replaceable delegates (main, after-reboot,
 * pre-check and post-check) and whose progress is tracked by Status, Result, timestamps and
 * Details. Do hands the action to ActionExecutor, which calls the delegates and reads the retry
 * settings defined here. PrepareReboot sets the Result that makes the executor take the
 * after-reboot path. Store and Restore write and read the same named values, and
 * OperationActionMethods exposes the delegates by method type.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Threading;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Engine.Common;
using EvveVex.SmartDeployment.Engine.Model.Properties;

namespace EvveVex.SmartDeployment.Engine.Model
{
	[Serializable]
	public abstract class OperationAction : Action
	{
		#region Declarations

		public delegate OperationActionResult MethodDelegate(OperationAction parent, ActionResultArguments e);

		public delegate OperationActionResult MethodSimpleDelegate(OperationAction parent);

		/// <summary>
		/// Store omits this value, so an action restored without a Scheduling entry keeps this
		/// default from the constructor.
		/// </summary>
		private const OperationActionExecutionScheduling DefaultScheduling
			= OperationActionExecutionScheduling.Deferred;

		/// <summary>
		/// Created in the constructor after Reset; it gives code outside the assembly indexed
		/// access to the internal delegate properties.
		/// </summary>
		public readonly OperationActionMethods Methods;

		#endregion

		#region Main Properties

		private OperationActionIgnoredStatus _ignoredStatus;

		[SuppressMessage("ReSharper", "StyleCop.SA1306")]
		public DateTime? Started { get; private set; }

		[SuppressMessage("ReSharper", "StyleCop.SA1306")]
		public DateTime? Completed { get; private set; }

		[SuppressMessage("ReSharper", "StyleCop.SA1306")]
		public OperationActionStatus Status { get; private set; }

		[SuppressMessage("ReSharper", "StyleCop.SA1306")]
		public OperationActionResult Result { get; private set; }

		public ActionDetails Details { get; set; }

		public bool IsIgnorable { get; set; }

		public bool NoRetry { get; set; }

		public bool NoRetryOnFail { get; set; }

		/// <summary>
		/// In second
		/// </summary>
		public int RetryTimeout { get; set; }

		public OperationActionExecutionScheduling Scheduling { get; set; }

		public OperationActionExecutionMode ExecutionMode { get; set; }

		/// <summary>
		/// InProgress stamps Started and clears Completed; Completed stamps Completed and keeps
		/// Started; other statuses leave the timestamps untouched. Times are UTC. Result is
		/// replaced on every call, so leaving it out resets it to None.
		/// </summary>
		public void SetStatus(OperationActionStatus status, OperationActionResult result = OperationActionResult.None)
		{
			var errStatus = $"OperationAction.SetStatus: " +
				$"Status {status} and Result {result} are incompatible for Action {this}";

			switch (status)
			{
				case OperationActionStatus.NotRun:
					Started = null;
					Completed = null;
					break;
				case OperationActionStatus.InProgress:
					Started = DateTime.UtcNow;
					Completed = null;
					break;
				case OperationActionStatus.Completed:
					Completed = DateTime.UtcNow;
					break;
			}

			Status = status;

			Result = result;
		}

		public void PrepareReboot()
		{
			// The next Do then runs only AfterRebootMethod instead of the check and main sequence.
			Result = OperationActionResult.AfterReboot;
		}

		#endregion

		#region Analysis Properties

		/// <summary>
		/// A failure marked Ignored is not counted as bad.
		/// </summary>
		public virtual bool IsBad => Result == OperationActionResult.Failed && IgnoredStatus != OperationActionIgnoredStatus.Ignored;

		/// <summary>
		/// Also requires Completed status, so a failure-free action that never completed is not
		/// successful.
		/// </summary>
		public virtual bool IsSuccessful => !IsBad && Status == OperationActionStatus.Completed;

		public bool CanIgnore => IsBad && IsIgnorable;

		/// <summary>
		/// HasFlag tests a single bit, so this and IsImmediate are both true when Scheduling has
		/// both bits set.
		/// </summary>
		public bool IsDeferred => Scheduling.HasFlag(OperationActionExecutionScheduling.Deferred);

		public bool IsImmediate => Scheduling.HasFlag(OperationActionExecutionScheduling.Immediate);

		#endregion

		#region Methods

		internal MethodDelegate MainMethod { get; set; }

		internal MethodDelegate AfterRebootMethod { get; set; }

		internal MethodDelegate PreCheckMethod { get; set; }

		internal MethodDelegate PostCheckMethod { get; set; }

		public OperationActionIgnoredStatus IgnoredStatus
		{
			get
			{
				return _ignoredStatus;
			}

			set
			{
				_ignoredStatus = value;
			}
		}

		#endregion

		public virtual OperationActionResult Do(ActionResultArguments e)
		{
			return new ActionExecutor(this, e).Execute();
		}

		public virtual void Reset()
		{
			SetStatus(OperationActionStatus.NotRun);
			IgnoredStatus = OperationActionIgnoredStatus.NonIgnored;
			// Goes through the implicit string conversion, leaving a non-null Details object with
			// empty Text; Store and Restore dereference Details without a null check.
			Details = string.Empty; // for safety
		}

		public OperationAction()
		{
			// Reset runs first so that status, timestamps and Details are set before anything else
			// reads them.
			Reset();
			Methods = new OperationActionMethods(this);

			// Setting default methods
			MainMethod = delegate
			{
				// The placeholder main method waits 100 ms, notes that no action is defined and
				// returns Warning rather than failing.
				Thread.Sleep(100); // Simulated operation duration
				Details = Resources.ActionNotDefined;
				return OperationActionResult.Warning;
			};

			// The default after-reboot work succeeds at once; PreCheckMethod and PostCheckMethod
			// stay null, which makes the executor skip those checks.
			AfterRebootMethod = (parent, e) => OperationActionResult.Passed;

			Scheduling = DefaultScheduling;
		}

		public override void Store(StringBuilder storage)
		{
			base.Store(storage);
				StorableItem.StoreValue(storage, "NoRetry", NoRetry);
			StorableItem.StoreValue(storage, "NoRetryOnFail", NoRetryOnFail);
			StorableItem.StoreValue(storage, "RetryTimeout", RetryTimeout);
			StorableItem.StoreValue(storage, "IsIgnorable", IsIgnorable);
			StorableItem.StoreValue(storage, "Status", Status);
			StorableItem.StoreValue(storage, "Result", Result);
			StorableItem.StoreValue(storage, "IgnoredStatus", IgnoredStatus);
			if (Scheduling != OperationActionExecutionScheduling.Deferred)
				StorableItem.StoreValue(storage, "Scheduling", Scheduling);
			StorableItem.StoreValue(storage, "ExecutionMode", ExecutionMode);
			// Details is written as three separate values: text, link and type.
			StorableItem.StoreString(storage, "Details", Details.Text);
			StorableItem.StoreString(storage, "DetailsLink", Details.Link);
			StorableItem.StoreValue(storage, "DetailsType", Details.Type);
			StorableItem.StoreDateTime(storage, "Started", Started);
			StorableItem.StoreDateTime(storage, "Completed", Completed);
		}

		public override bool Restore(string name, string value)
		{
			// Base properties are tried first; a name that neither the base nor this switch knows
			// returns false.
			if (base.Restore(name, value))
				return true;
			switch (name)
			{
				case "NoRetry": NoRetry = StorableItem.RestoreValue<bool>(value); break;
				case "NoRetryOnFail": NoRetryOnFail = StorableItem.RestoreValue<bool>(value); break;
				case "RetryTimeout": RetryTimeout = StorableItem.RestoreValue<int>(value); break;
				case "IsIgnorable": IsIgnorable = StorableItem.RestoreValue<bool>(value); break;
				case "Status": Status = StorableItem.RestoreEnum<OperationActionStatus>(value); break;
				case "Result": Result = StorableItem.RestoreEnum<OperationActionResult>(value); break;
				case "IgnoredStatus": IgnoredStatus = StorableItem.RestoreEnum<OperationActionIgnoredStatus>(value); break;
				case "Scheduling": Scheduling = StorableItem.RestoreEnum<OperationActionExecutionScheduling>(value); break;
				case "ExecutionMode": ExecutionMode = StorableItem.RestoreEnum<OperationActionExecutionMode>(value); break;
				// These update the existing Details object in place, so it must already be
				// non-null, as Reset ensures.
				case "Details": Details.Text = StorableItem.RestoreString(value); break;
				case "DetailsLink": Details.Link = StorableItem.RestoreString(value); break;
				case "DetailsType": Details.Type = StorableItem.RestoreEnum<ActionDetailsType>(value); break;
				case "Started": Started = StorableItem.RestoreDateTime(value); break;
				case "Completed": Completed = StorableItem.RestoreDateTime(value); break;
				default: return false;
			}
			return true;
		}
	}

	/// <summary>
	/// To allow triad: methodType=value to be set with "action.Methods[methodType]=value",
	/// and obtained as "value=action.Methods[methodType]" 
	/// </summary>
	public class OperationActionMethods
	{
		private readonly OperationAction _action;

		internal OperationActionMethods(OperationAction action)
		{
			_action = action;
		}

		/// <summary>
		/// Main and any unlisted method type read and write MainMethod.
		/// </summary>
		public OperationAction.MethodDelegate this[OperationActionMethodType methodType]
		{
			get
			{
				switch (methodType)
				{
					case OperationActionMethodType.AfterReboot:
						return _action.AfterRebootMethod;
					case OperationActionMethodType.PreCheck:
						return _action.PreCheckMethod;
					case OperationActionMethodType.PostCheck:
						return _action.PostCheckMethod;
					default:
						return _action.MainMethod;
				}
			}
			set
			{
				switch (methodType)
				{
					case OperationActionMethodType.AfterReboot:
						_action.AfterRebootMethod = value;
						break;
					case OperationActionMethodType.PreCheck:
						_action.PreCheckMethod = value;
						break;
					case OperationActionMethodType.PostCheck:
						_action.PostCheckMethod = value;
						break;
					default:
						_action.MainMethod = value;
						break;
				}
			}
		}
	}
}
