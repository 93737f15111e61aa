/*
 * Turns the blocking WaitForNextEvent of a WMI event watcher into a background loop that raises
 * events. SemiAsyncStart launches a task that repeatedly waits with the watcher's timeout and
 * raises SemiAsyncEventArrived for each event received; after every wait it signals a start event
 * that the starting thread is blocked on. Any failure inside the loop is reported through
 * SemiAsyncException and then ends the task, to surface later from SemiAsyncStop. SemiAsyncStop
 * cancels the loop, waits for it, stops the underlying watcher and throws whatever was collected,
 * and Dispose runs it once while only logging its errors. The event argument types, a cluster
 * volume type and a wrapper around the StdRegProv registry provider methods sit alongside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using System.Management;

using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions
{
    public class SemiAsyncManagementEventWatcher : ManagementEventWatcher
    {
        /// <summary>
        /// Null while stopped. Its presence makes a second SemiAsyncStart throw and lets
        /// SemiAsyncStop know there is work to do.
        /// </summary>
        Task _monitorTask;
        /// <summary>
        /// Cancelled by SemiAsyncStop and checked at the top of each monitor iteration. It is set
        /// back to null after each stop, so every start gets a fresh source.
        /// </summary>
        CancellationTokenSource _cancellationToken;
        bool _disposed;

        /// <summary>
        /// One second (TicksPerSecond ticks), used when the options carry an unlimited timeout.
        /// </summary>
        readonly TimeSpan _defaultTimeOut = new TimeSpan(TimeSpan.TicksPerSecond);
        /// <summary>
        /// An extra 100 seconds of grace added to the wait timeout when waiting for the monitor to
        /// start or finish. With the one-second default, the start and stop waits are each bounded
        /// at 101 seconds.
        /// </summary>
        readonly TimeSpan _monitorTimeOut = new TimeSpan(TimeSpan.TicksPerSecond * 100);
        /// <summary>
        /// Set by the monitor after each WaitForNextEvent returns or throws; SemiAsyncStart waits
        /// on it once to learn that the first wait has run.
        /// </summary>
        AutoResetEvent _startEvent = new AutoResetEvent(false);

        /// <summary>
        /// Raised on the monitor thread with the exception that is about to end the loop.
        /// </summary>
        public event SemiAsyncExceptionEventHandler SemiAsyncException;

        /// <summary>
        /// Raised on the monitor thread for every event received, so handlers run off the caller's
        /// thread, and a handler that throws ends the loop.
        /// </summary>
        public event SemiAsyncEventArrivedEventHandler SemiAsyncEventArrived;

        public SemiAsyncManagementEventWatcher()
            : this((ManagementScope)null, (EventQuery)null, (EventWatcherOptions)null)
        { }

        public SemiAsyncManagementEventWatcher(EventQuery query)
            : this((ManagementScope)null, query, (EventWatcherOptions)null)
        { }

        public SemiAsyncManagementEventWatcher(string query)
            : this((ManagementScope)null, new EventQuery(query), (EventWatcherOptions)null)
        { }

        public SemiAsyncManagementEventWatcher(ManagementScope scope, EventQuery query)
            : this(scope, query, (EventWatcherOptions)null)
        { }

        /// <summary>
        /// The string forms wrap the scope path and query text into ManagementScope and EventQuery
        /// before reaching the base constructor.
        /// </summary>
        public SemiAsyncManagementEventWatcher(string scope, string query)
            : this(new ManagementScope(scope), new EventQuery(query), (EventWatcherOptions)null)
        { }

        public SemiAsyncManagementEventWatcher(ManagementScope scope, EventQuery query, EventWatcherOptions options)
            : base(scope, query, options)
        { }

        public SemiAsyncManagementEventWatcher(string scope, string query, EventWatcherOptions options)
            : this(new ManagementScope(scope), new EventQuery(query), options)
        { }

        // Runs on the original request thread
        public void SemiAsyncStart()
        {
            // Only one monitor may run at a time. A start after SemiAsyncStop is allowed because
            // stopping resets the task to null.
            if (_monitorTask != null)
                throw new InvalidOperationException();

            if (_cancellationToken == null)
            {
                _cancellationToken = new CancellationTokenSource();
            }

            // The task is created with the source's token, so a cancellation raised by
            // ThrowIfCancellationRequested ends it in the Canceled state rather than the Faulted
            // state.
            _monitorTask = new Task(SemiAsyncMonitor, _cancellationToken.Token);

            // An unlimited timeout is replaced by one second for two reasons. Each
            // WaitForNextEvent then returns regularly so the loop can see cancellation, and the
            // sums below do not overflow, since adding 100 seconds to TimeSpan.MaxValue throws.
            if (Options.Timeout == TimeSpan.MaxValue)
                Options.Timeout = _defaultTimeOut;

            _monitorTask.Start();

            // Blocks the caller until the monitor finishes its first wait, whether that wait
            // returned an event, timed out or failed; a failed first wait still signals, so its
            // error surfaces later from SemiAsyncStop. With a one-second timeout the caller waits
            // at most 101 seconds. On time-out the monitor is stopped, and the TimeoutException is
            // thrown alone or, if stopping also failed, first inside an AggregateException.
            if (!_startEvent.WaitOne(Options.Timeout + _monitorTimeOut))
            {
                var errors = new List<Exception>
                {
                    new TimeoutException()
                };

                try
                {
                    SemiAsyncStop();
                }
                catch (Exception e)
                {
                    errors.Add(e);
                }

                if (errors.Count == 1)
                    throw errors[0];
                else
                    throw new AggregateException(errors);
            }
        }

        public void SemiAsyncStop()
        {
            // Stopping a watcher that was never started, or that is already stopped, does nothing.
            if (_monitorTask == null)
                return;

            var raisedExceptions = new List<Exception>();

            // Cancellation is checked only at the top of a loop iteration, so the monitor exits
            // after its current WaitForNextEvent returns, which takes up to Options.Timeout.
            _cancellationToken.Cancel();

            // Wait for the monitor thread to finish
            try
            {
                // A monitor still running after the timeout plus 100 seconds is recorded as a
                // TimeoutException.
                if (!_monitorTask.Wait(Options.Timeout + _monitorTimeOut))
                    throw new TimeoutException();
            }
            catch (AggregateException e)
            {
                // A task ended by its own token surfaces as a TaskCanceledException inside the
                // AggregateException. That is the normal outcome of a stop and is dropped, while
                // faults from the loop, such as a rethrown WMI or handler error, are kept.
                raisedExceptions.AddRange(e.InnerExceptions.Where(i => !(i is TaskCanceledException)));
            }
            catch (Exception e)
            {
                raisedExceptions.Add(e);
            }
            finally
            {
                // Task.Dispose throws on a task that has not completed, so both objects are
                // disposed only once the task has finished. The fields are cleared either way, so
                // a later start can proceed.
                if (_monitorTask.IsCompleted)
                {
                    try
                    {
                        _monitorTask.Dispose();
                        _cancellationToken.Dispose();
                    }
                    catch (Exception e)
                    {
                        raisedExceptions.Add(e);
                    }
                }

                _monitorTask = null;
                _cancellationToken = null;
            }

            try
            {
                Stop();   // When stop is called, the thread awaiting the next event will also stop via ManagementException, ErrorCode == StatusCode.Cancelled.
            }
            catch (Exception e)
            {
                raisedExceptions.Add(e);
            }

            // A single error is rethrown as is. Several errors, for example a monitor fault plus a
            // Stop failure, are wrapped in one AggregateException in the order they were
            // collected.
            if (raisedExceptions.Count > 0)
            {
                if (raisedExceptions.Count == 1)
                    throw raisedExceptions[0];
                else
                    throw new AggregateException(raisedExceptions);
            }
        }

        // Runs on the monitor thread
        void SemiAsyncMonitor()
        {
            // Each iteration checks for cancellation outside the try block, so the resulting
            // OperationCanceledException ends the task without being reported through
            // SemiAsyncException.
            while (true)
            {
                _cancellationToken.Token.ThrowIfCancellationRequested();

                try
                {
                    ManagementBaseObject result = null;
                    try
                    {
                        result = WaitForNextEvent();
                    }
                    catch (ManagementException e)
                    {
                        // A WMI time-out only means no event arrived within Options.Timeout. The
                        // result stays null and the loop goes round again, while any other WMI
                        // error falls through to the outer handler.
                        if (e.ErrorCode != ManagementStatus.Timedout)
                            throw;
                    }
                    finally
                    {
                        // Signalled after every wait, success or failure, so SemiAsyncStart is
                        // released even when the very first wait throws. Later signals leave the
                        // auto-reset event set until something next waits on it.
                        _startEvent.Set();
                    }

                    // Handlers run synchronously on the monitor thread, so the next wait starts
                    // only after they return.
                    if (result != null)
                        SemiAsyncEventArrived?.Invoke(this, new SemiAsyncEventArrivedEventArgs(result));
                }
                catch (Exception e)
                {
                    // Any failure, including one thrown by an event handler, is passed to
                    // SemiAsyncException and then rethrown, which faults the task so that
                    // SemiAsyncStop sees it. If the exception handler itself throws, both
                    // exceptions go out together in an AggregateException.
                    var raisedExceptions = new List<Exception>
                    {
                        e
                    };

                    try
                    {
                        SemiAsyncException?.Invoke(this, new SemiAsyncExceptionEventArgs(e));
                    }
                    catch (Exception event_exception)
                    {
                        raisedExceptions.Add(event_exception);
                    }

                    if (raisedExceptions.Count == 1)
                        throw raisedExceptions[0];
                    else
                        throw new AggregateException(raisedExceptions);
                }
            }
        }

        // WARNING: Also fires off managemntevent watcher's Stopped event which is handled elsewhere
        protected override void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls skip SemiAsyncStop. Errors from stopping are
            // logged rather than thrown, so base.Dispose always runs.
            if (!_disposed)
            {
                if (disposing)
                {
                    // Call stop on the base ManagementEventWatcher to stop it from completing the pending WaitForNextEvent call        
                    try
                    {
                        SemiAsyncStop();
                    }
                    catch (Exception e)
                    {
                        DeploymentLog.Write(e);
                    }
                }
            }

            _disposed = true;

            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Created only inside this assembly, carrying the exception that ended the monitor loop.
    /// </summary>
    public class SemiAsyncExceptionEventArgs : EventArgs
    {
        internal SemiAsyncExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; internal set; }
    }

    /// <summary>
    /// Carries the object returned by WaitForNextEvent.
    /// </summary>
    public class SemiAsyncEventArrivedEventArgs : EventArgs
    {
        internal SemiAsyncEventArrivedEventArgs(ManagementBaseObject semiAsyncEvent)
        {
            SemiAsyncEvent = semiAsyncEvent;
        }

        public ManagementBaseObject SemiAsyncEvent { get; internal set; }
    }

    /// <summary>
    /// Adds the shared volume state given at construction, exposed as FaultState, to the values
    /// passed to the ClusterDiskPartition base.
    /// </summary>
    public class ClusterSharedVolume : ClusterDiskPartition
    {
        public ClusterSharedVolume(string name, string path, string volumeGuid, string volumeLabel, SharedVolumeState volumeState)
            : base(name, path, volumeGuid, volumeLabel)
        {
            FaultState = volumeState;
        }

        public SharedVolumeState FaultState { get; private set; } 
    }

    #region WMI Stddec provider wrapper
    // https://msdn.microsoft.com/en-us/library/windows/desktop/aa393664(v=vs.85).aspx
    public class StdRegProvProxy
    {
        /// <summary>
        /// A blank host means the local DNS host name; other names are used as given, without a DNS
        /// lookup. The credential is applied only when its user name is not blank, and its domain
        /// is not added. The scope to root\cimv2 is connected here, so connection and logon
        /// failures surface from Create rather than from the first registry call.
        /// </summary>
        public static StdRegProvProxy Create(string hostName, System.Net.NetworkCredential credential)
        {
            // Target host
            hostName = string.IsNullOrWhiteSpace(hostName) ? System.Net.Dns.GetHostName() : hostName;

            var options = new ConnectionOptions();
            // Anonymous logon
            if (credential != null && !string.IsNullOrWhiteSpace(credential.UserName))
            {
                options.Username = credential.UserName;
                options.Password = credential.Password;
            }

            var scope = new ManagementScope(string.Format(@"\\{0}\root\cimv2", hostName), options);
            scope.Connect();

            return new StdRegProvProxy(new ManagementClass(scope, new ManagementPath(@"StdRegProv"), null));
        }

        /// <summary>
        /// Every registry call below goes through this class object.
        /// </summary>
        public StdRegProvProxy(ManagementClass stdRegProv)
        {
            StdRegProv = stdRegProv;
        }

        public ManagementClass StdRegProv { get; private set; }

        /// <summary>
        /// Each registry method follows one pattern: fill in the provider's input parameters,
        /// invoke the method, and treat a missing result or any ReturnValue other than zero as
        /// failure. On failure it throws StdRegProvReturnValueException with the method name and
        /// either the code or the Unknown resource text. hDefKey is never set, so the provider's
        /// default hive applies.
        /// </summary>
        public string[] EnumKey(string sSubKeyName)
        {
            var methodParams = StdRegProv.GetMethodParameters("EnumKey");

            methodParams["sSubKeyName"] = sSubKeyName;

            var outMethodParams = StdRegProv.InvokeMethod("EnumKey", methodParams, null);
            // ReturnValue is compared against a boxed uint, so only an unsigned zero counts as
            // success.
            if (outMethodParams == null || !outMethodParams["ReturnValue"].Equals(0U))
                throw new StdRegProvReturnValueException(string.Format(Properties.Resources.StdRegProvReturnValueException, "EnumKey", outMethodParams != null ? outMethodParams["ReturnValue"] : Properties.Resources.Unknown));

            return (string[])outMethodParams["sNames"];
        }

        public string[] EnumValues(string sSubKeyName)
        {
            // The names come from EnumTypedValues, so a key with no values yields an empty array.
            return EnumTypedValues(sSubKeyName).Keys.ToArray();
        }

        public IDictionary<string, Microsoft.Win32.RegistryValueKind> EnumTypedValues(string sSubKeyName)
        {
            var methodParams = StdRegProv.GetMethodParameters("EnumValues");

            methodParams["sSubKeyName"] = sSubKeyName;

            var outMethodParams = StdRegProv.InvokeMethod("EnumValues", methodParams, null);
            if (outMethodParams == null || !outMethodParams["ReturnValue"].Equals(0U))
                throw new StdRegProvReturnValueException(string.Format(Properties.Resources.StdRegProvReturnValueException, "EnumValues", outMethodParams != null ? outMethodParams["ReturnValue"] : Properties.Resources.Unknown));

            // sNames is null when the key holds no values, which yields an empty dictionary rather
            // than an error.
            var names = outMethodParams["sNames"] as string[];
            var values = new Dictionary<string, Microsoft.Win32.RegistryValueKind>();

            if (names != null)
            {
                // Types runs parallel to sNames, so index i gives the kind of value i, which is
                // cast directly to RegistryValueKind.
                var types = outMethodParams["Types"] as int[];

                for (int i = 0; i < names.Length; i++)
                {
                    values.Add(names[i], (Microsoft.Win32.RegistryValueKind)types[i]);
                }
            }

            return values;
        }

        public long GetDwordValue(string sSubKeyName, string sValueName)
        {
            var methodParams = StdRegProv.GetMethodParameters("GetDWORDValue");

            methodParams["sSubKeyName"] = sSubKeyName;
            methodParams["sValueName"] = sValueName;

            var outMethodParams = StdRegProv.InvokeMethod("GetDWORDValue", methodParams, null);
            if (outMethodParams == null || !outMethodParams["ReturnValue"].Equals(0U))
                throw new StdRegProvReturnValueException(string.Format(Properties.Resources.StdRegProvReturnValueException, "GetDWORDValue", outMethodParams != null ? outMethodParams["ReturnValue"] : Properties.Resources.Unknown));

            // The result is unboxed as uint and widened to long, so it is never negative. A stored
            // 0xFFFFFFFF comes back as 4294967295, not -1.
            return (uint)outMethodParams["uValue"];
        }

        public void SetDwordValue(string sSubKeyName, string sValueName, long lValue)
        {
            var methodParams = StdRegProv.GetMethodParameters("SetDWORDValue");

            methodParams["sSubKeyName"] = sSubKeyName;
            methodParams["sValueName"] = sValueName;

            methodParams["uValue"] = lValue;

            var outMethodParams = StdRegProv.InvokeMethod("SetDWORDValue", methodParams, null);
            if (outMethodParams == null || !outMethodParams["ReturnValue"].Equals(0U))
                throw new StdRegProvReturnValueException(string.Format(Properties.Resources.StdRegProvReturnValueException, "SetDWORDValue", outMethodParams != null ? outMethodParams["ReturnValue"] : Properties.Resources.Unknown));
        }

        public string GetStringValue(string sSubKeyName, string sValueName)
        {
            var methodParams = StdRegProv.GetMethodParameters("GetStringValue");

            methodParams["sSubKeyName"] = sSubKeyName;
            methodParams["sValueName"] = sValueName;

            var outMethodParams = StdRegProv.InvokeMethod("GetStringValue", methodParams, null);
            if (outMethodParams == null ||!outMethodParams["ReturnValue"].Equals(0U))
                throw new StdRegProvReturnValueException(string.Format(Properties.Resources.StdRegProvReturnValueException, "GetStringValue", outMethodParams != null ? outMethodParams["ReturnValue"] : Properties.Resources.Unknown));

            return (string)outMethodParams["sValue"];
        }

        public string GetExpandStringValue(string sSubKeyName, string sValueName)
        {
            var methodParams = StdRegProv.GetMethodParameters("GetExpandedStringValue");

            methodParams["sSubKeyName"] = sSubKeyName;
            methodParams["sValueName"] = sValueName;

            var outMethodParams = StdRegProv.InvokeMethod("GetExpandedStringValue", methodParams, null);
            if (outMethodParams == null || !outMethodParams["ReturnValue"].Equals(0U))
                throw new StdRegProvReturnValueException(string.Format(Properties.Resources.StdRegProvReturnValueException, "GetExpandedStringValue", outMethodParams != null ? outMethodParams["ReturnValue"] : Properties.Resources.Unknown));

            return (string)outMethodParams["sValue"];
        }

        public string[] GetMultiStringValue(string sSubKeyName, string sValueName)
        {
            var methodParams = StdRegProv.GetMethodParameters("GetMultiStringValue");

            methodParams["sSubKeyName"] = sSubKeyName;
            methodParams["sValueName"] = sValueName;

            var outMethodParams = StdRegProv.InvokeMethod("GetMultiStringValue", methodParams, null);
            if (outMethodParams == null || !outMethodParams["ReturnValue"].Equals(0U))
                throw new StdRegProvReturnValueException(string.Format(Properties.Resources.StdRegProvReturnValueException, "GetMultiStringValue", outMethodParams != null ? outMethodParams["ReturnValue"] : Properties.Resources.Unknown));

            return (string[])outMethodParams["sValue"];
        }

        public void SetMultiStringValue(string sSubKeyName, string sValueName, IEnumerable<string> sValue)
        {
            var methodParams = StdRegProv.GetMethodParameters("SetMultiStringValue");

            methodParams["sSubKeyName"] = sSubKeyName;
            methodParams["sValueName"] = sValueName;

            // The sequence is enumerated once and turned into an array, because the provider's
            // sValue parameter takes a string array.
            methodParams["sValue"] = sValue.ToArray();

            var outMethodParams = StdRegProv.InvokeMethod("SetMultiStringValue", methodParams, null);
            if (outMethodParams == null || !outMethodParams["ReturnValue"].Equals(0U))
                throw new StdRegProvReturnValueException(string.Format(Properties.Resources.StdRegProvReturnValueException, "SetMultiStringValue", outMethodParams != null ? outMethodParams["ReturnValue"] : Properties.Resources.Unknown));
        }
    }
    #endregion
}
