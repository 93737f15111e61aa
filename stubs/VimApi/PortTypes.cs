// Stand-in for the vim25 and SMS SOAP clients of the vSphere SDK (VimApi): WCF clients whose transport is the
// in-memory vCenter of this project (InMemoryVCenter), so that what one call creates the next call finds.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace VimApi
{
    /// <summary>
    /// The vim25 port type (the calls Smart Deployment makes).
    /// </summary>
    [ServiceContract(Namespace = "urn:vim25")]
    public interface VimPortType
    {
        /// <summary>Returns the service content of the server.</summary>
        [OperationContract(Action = "urn:vim25/RetrieveServiceContent")]
        ServiceContent RetrieveServiceContent(ManagedObjectReference _this);

        /// <summary>Logs in and starts a session.</summary>
        [OperationContract(Action = "urn:vim25/Login")]
        UserSession Login(ManagedObjectReference _this, string userName, string password, string locale);

        /// <summary>Tells whether a session is active.</summary>
        [OperationContract(Action = "urn:vim25/SessionIsActive")]
        bool SessionIsActive(ManagedObjectReference _this, string sessionID, string userName);

        /// <summary>Ends the caller's session.</summary>
        [OperationContract(Action = "urn:vim25/Logout")]
        void Logout(ManagedObjectReference _this);

        /// <summary>Reads properties of objects.</summary>
        [OperationContract(Action = "urn:vim25/RetrieveProperties")]
        ObjectContent[] RetrieveProperties(ManagedObjectReference _this, PropertyFilterSpec[] specSet);

        /// <summary>Cancels a running task.</summary>
        [OperationContract(Action = "urn:vim25/CancelTask")]
        void CancelTask(ManagedObjectReference _this);
    }

    /// <summary>
    /// The SMS (storage monitoring service) port type (the calls Smart Deployment makes).
    /// </summary>
    [ServiceContract(Namespace = "urn:sms")]
    public interface SmsPortType
    {
        /// <summary>Returns the storage manager.</summary>
        [OperationContract(Action = "urn:sms/QueryStorageManager")]
        ManagedObjectReference QueryStorageManager(ManagedObjectReference _this);

        /// <summary>Starts registering a provider.</summary>
        [OperationContract(Action = "urn:sms/RegisterProvider_Task")]
        ManagedObjectReference RegisterProvider_Task(ManagedObjectReference _this, SmsProviderSpec providerSpec);

        /// <summary>Starts unregistering a provider.</summary>
        [OperationContract(Action = "urn:sms/UnregisterProvider_Task")]
        ManagedObjectReference UnregisterProvider_Task(ManagedObjectReference _this, string providerId);

        /// <summary>Lists the registered providers.</summary>
        [OperationContract(Action = "urn:sms/QueryProvider")]
        ManagedObjectReference[] QueryProvider(ManagedObjectReference _this);

        /// <summary>Returns the information of a provider.</summary>
        [OperationContract(Action = "urn:sms/QueryProviderInfo")]
        SmsProviderInfo QueryProviderInfo(ManagedObjectReference _this);

        /// <summary>Starts syncing a provider (all arrays, or one).</summary>
        [OperationContract(Action = "urn:sms/VasaProviderSync_Task")]
        ManagedObjectReference VasaProviderSync_Task(ManagedObjectReference _this, string arrayId);

        /// <summary>Starts reconnecting a provider.</summary>
        [OperationContract(Action = "urn:sms/VasaProviderReconnect_Task")]
        ManagedObjectReference VasaProviderReconnect_Task(ManagedObjectReference _this);

        /// <summary>Returns the state of a task.</summary>
        [OperationContract(Action = "urn:sms/QuerySmsTaskInfo")]
        SmsTaskInfo QuerySmsTaskInfo(ManagedObjectReference _this);

        /// <summary>Returns the result of a finished task.</summary>
        [OperationContract(Action = "urn:sms/QuerySmsTaskResult")]
        object QuerySmsTaskResult(ManagedObjectReference _this);

        /// <summary>Lists the storage arrays (of the given providers, or of all).</summary>
        [OperationContract(Action = "urn:sms/QueryArray")]
        StorageArray[] QueryArray(ManagedObjectReference _this, string[] providerId);
    }

    /// <summary>
    /// Client of the vim25 service.
    /// </summary>
    public class VimPortTypeClient : ClientBase<VimPortType>, VimPortType
    {
        /// <summary>
        /// Creates a client of the service at the address.
        /// </summary>
        public VimPortTypeClient(Binding binding, EndpointAddress remoteAddress)
            : base(InMemoryTransport.CreateBinding(binding), remoteAddress)
        {
            InMemoryTransport.Apply(Endpoint);
        }

        /// <inheritdoc />
        public ServiceContent RetrieveServiceContent(ManagedObjectReference _this) { return Channel.RetrieveServiceContent(_this); }

        /// <inheritdoc />
        public UserSession Login(ManagedObjectReference _this, string userName, string password, string locale) { return Channel.Login(_this, userName, password, locale); }

        /// <inheritdoc />
        public bool SessionIsActive(ManagedObjectReference _this, string sessionID, string userName) { return Channel.SessionIsActive(_this, sessionID, userName); }

        /// <inheritdoc />
        public void Logout(ManagedObjectReference _this) { Channel.Logout(_this); }

        /// <inheritdoc />
        public ObjectContent[] RetrieveProperties(ManagedObjectReference _this, PropertyFilterSpec[] specSet) { return Channel.RetrieveProperties(_this, specSet); }

        /// <inheritdoc />
        public void CancelTask(ManagedObjectReference _this) { Channel.CancelTask(_this); }

        /// <summary>
        /// Closes the client (aborts it when it is faulted).
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }
    }

    /// <summary>
    /// Client of the SMS service.
    /// </summary>
    public class SmsPortTypeClient : ClientBase<SmsPortType>, SmsPortType
    {
        /// <summary>
        /// Creates a client of the service at the address.
        /// </summary>
        public SmsPortTypeClient(Binding binding, EndpointAddress remoteAddress)
            : base(InMemoryTransport.CreateBinding(binding), remoteAddress)
        {
            InMemoryTransport.Apply(Endpoint);
        }

        /// <inheritdoc />
        public ManagedObjectReference QueryStorageManager(ManagedObjectReference _this) { return Channel.QueryStorageManager(_this); }

        /// <inheritdoc />
        public ManagedObjectReference RegisterProvider_Task(ManagedObjectReference _this, SmsProviderSpec providerSpec) { return Channel.RegisterProvider_Task(_this, providerSpec); }

        /// <inheritdoc />
        public ManagedObjectReference UnregisterProvider_Task(ManagedObjectReference _this, string providerId) { return Channel.UnregisterProvider_Task(_this, providerId); }

        /// <inheritdoc />
        public ManagedObjectReference[] QueryProvider(ManagedObjectReference _this) { return Channel.QueryProvider(_this); }

        /// <inheritdoc />
        public SmsProviderInfo QueryProviderInfo(ManagedObjectReference _this) { return Channel.QueryProviderInfo(_this); }

        /// <inheritdoc />
        public ManagedObjectReference VasaProviderSync_Task(ManagedObjectReference _this, string arrayId) { return Channel.VasaProviderSync_Task(_this, arrayId); }

        /// <inheritdoc />
        public ManagedObjectReference VasaProviderReconnect_Task(ManagedObjectReference _this) { return Channel.VasaProviderReconnect_Task(_this); }

        /// <inheritdoc />
        public SmsTaskInfo QuerySmsTaskInfo(ManagedObjectReference _this) { return Channel.QuerySmsTaskInfo(_this); }

        /// <inheritdoc />
        public object QuerySmsTaskResult(ManagedObjectReference _this) { return Channel.QuerySmsTaskResult(_this); }

        /// <inheritdoc />
        public StorageArray[] QueryArray(ManagedObjectReference _this, string[] providerId) { return Channel.QueryArray(_this, providerId); }

        /// <summary>
        /// Closes the client (aborts it when it is faulted).
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }
    }
}
