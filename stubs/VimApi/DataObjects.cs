// Stand-in for the data objects of the vSphere SDK (VimApi, vim25 and SMS): only the types and fields Smart Deployment uses.
using System;

namespace VimApi
{
    #region :: vim25 ::

    /// <summary>
    /// Reference to a server-side managed object.
    /// </summary>
    public class ManagedObjectReference
    {
        /// <summary>Type of the managed object.</summary>
        public string type { get; set; }

        /// <summary>Identifier of the managed object.</summary>
        public string Value { get; set; }
    }

    /// <summary>
    /// Product information of the server.
    /// </summary>
    public class AboutInfo
    {
        /// <summary>Full product name.</summary>
        public string fullName { get; set; }

        /// <summary>Product version, e.g. 8.0.2.</summary>
        public string version { get; set; }

        /// <summary>Build number.</summary>
        public string build { get; set; }

        /// <summary>"VirtualCenter" or "HostAgent".</summary>
        public string apiType { get; set; }

        /// <summary>API version.</summary>
        public string apiVersion { get; set; }
    }

    /// <summary>
    /// The managed objects a session starts from.
    /// </summary>
    public class ServiceContent
    {
        /// <summary>Product information.</summary>
        public AboutInfo about { get; set; }

        /// <summary>The root folder of the inventory.</summary>
        public ManagedObjectReference rootFolder { get; set; }

        /// <summary>The property collector.</summary>
        public ManagedObjectReference propertyCollector { get; set; }

        /// <summary>The session manager.</summary>
        public ManagedObjectReference sessionManager { get; set; }
    }

    /// <summary>
    /// A logged-in session.
    /// </summary>
    public class UserSession
    {
        /// <summary>Session key.</summary>
        public string key { get; set; }

        /// <summary>User name.</summary>
        public string userName { get; set; }

        /// <summary>Locale of the session.</summary>
        public string locale { get; set; }

        /// <summary>Time of the login.</summary>
        public DateTime loginTime { get; set; }
    }

    /// <summary>
    /// Base of every fault.
    /// </summary>
    public class MethodFault
    {
        /// <summary>The fault that caused this one.</summary>
        public LocalizedMethodFault faultCause { get; set; }
    }

    /// <summary>The user name or password is wrong.</summary>
    public class InvalidLogin : MethodFault { }

    /// <summary>The call needs a logged-in session.</summary>
    public class NotAuthenticated : MethodFault { }

    /// <summary>A managed object does not exist (any more).</summary>
    public class ManagedObjectNotFound : MethodFault { }

    /// <summary>A property does not exist on an object.</summary>
    public class InvalidProperty : MethodFault { }

    /// <summary>An argument is not valid.</summary>
    public class InvalidArgument : MethodFault { }

    /// <summary>The object already exists.</summary>
    public class AlreadyExists : MethodFault { }

    /// <summary>The object was not found.</summary>
    public class NotFound : MethodFault { }

    /// <summary>The task was cancelled.</summary>
    public class RequestCanceled : MethodFault { }

    /// <summary>The server could not reach a provider.</summary>
    public class ProviderConnectionFailed : MethodFault { }

    /// <summary>
    /// A fault with its message.
    /// </summary>
    public class LocalizedMethodFault
    {
        /// <summary>The fault.</summary>
        public MethodFault fault { get; set; }

        /// <summary>Its message.</summary>
        public string localizedMessage { get; set; }
    }

    /// <summary>An object whose properties are asked for.</summary>
    public class ObjectSpec
    {
        /// <summary>The object.</summary>
        public ManagedObjectReference obj { get; set; }
    }

    /// <summary>The properties asked for on objects of one type.</summary>
    public class PropertySpec
    {
        /// <summary>Type of the objects.</summary>
        public string type { get; set; }

        /// <summary>Property names.</summary>
        public string[] pathSet { get; set; }
    }

    /// <summary>Objects and properties to retrieve.</summary>
    public class PropertyFilterSpec
    {
        /// <summary>The objects.</summary>
        public ObjectSpec[] objectSet { get; set; }

        /// <summary>The properties.</summary>
        public PropertySpec[] propSet { get; set; }
    }

    /// <summary>A property value.</summary>
    public class DynamicProperty
    {
        /// <summary>Property name.</summary>
        public string name { get; set; }

        /// <summary>Property value.</summary>
        public object val { get; set; }
    }

    /// <summary>A property that could not be read.</summary>
    public class MissingProperty
    {
        /// <summary>Property name.</summary>
        public string path { get; set; }

        /// <summary>Why it could not be read.</summary>
        public LocalizedMethodFault fault { get; set; }
    }

    /// <summary>The properties read from one object.</summary>
    public class ObjectContent
    {
        /// <summary>The object.</summary>
        public ManagedObjectReference obj { get; set; }

        /// <summary>Properties read.</summary>
        public DynamicProperty[] propSet { get; set; }

        /// <summary>Properties that could not be read.</summary>
        public MissingProperty[] missingSet { get; set; }
    }

    #endregion

    #region :: SMS ::

    /// <summary>Registration data of a storage provider.</summary>
    public class SmsProviderSpec
    {
        /// <summary>Provider name.</summary>
        public string name { get; set; }

        /// <summary>Description.</summary>
        public string description { get; set; }
    }

    /// <summary>Registration data of a VASA provider.</summary>
    public class VasaProviderSpec : SmsProviderSpec
    {
        /// <summary>URL of the provider's version.xml.</summary>
        public string url { get; set; }

        /// <summary>User for the provider.</summary>
        public string username { get; set; }

        /// <summary>Password for the provider.</summary>
        public string password { get; set; }

        /// <summary>Provider certificate (PEM).</summary>
        public string certificate { get; set; }
    }

    /// <summary>Information on a registered storage provider.</summary>
    public class SmsProviderInfo
    {
        /// <summary>Provider id.</summary>
        public string uid { get; set; }

        /// <summary>Provider name.</summary>
        public string name { get; set; }

        /// <summary>Description.</summary>
        public string description { get; set; }
    }

    /// <summary>A storage array and whether this provider is active for it.</summary>
    public class RelatedStorageArray
    {
        /// <summary>Array id.</summary>
        public string arrayId { get; set; }

        /// <summary>True when this provider serves the array.</summary>
        public bool active { get; set; }
    }

    /// <summary>Information on a registered VASA provider.</summary>
    public class VasaProviderInfo : SmsProviderInfo
    {
        /// <summary>URL of the provider.</summary>
        public string url { get; set; }

        /// <summary>Namespace the provider reports.</summary>
        public string @namespace { get; set; }

        /// <summary>VASA version the provider reports.</summary>
        public string vasaVersion { get; set; }

        /// <summary>Connection state: online, offline or syncError.</summary>
        public string status { get; set; }

        /// <summary>Time of the last sync.</summary>
        public string lastSyncTime { get; set; }

        /// <summary>The arrays the provider serves.</summary>
        public RelatedStorageArray[] relatedStorageArray { get; set; }
    }

    /// <summary>A storage array known through a provider.</summary>
    public class StorageArray
    {
        /// <summary>Array id.</summary>
        public string uuid { get; set; }

        /// <summary>Array name.</summary>
        public string name { get; set; }

        /// <summary>Vendor.</summary>
        public string vendorId { get; set; }

        /// <summary>Ids of the providers serving the array.</summary>
        public string[] provider { get; set; }
    }

    /// <summary>State of an SMS task.</summary>
    public class SmsTaskInfo
    {
        /// <summary>Task id.</summary>
        public string key { get; set; }

        /// <summary>The task.</summary>
        public ManagedObjectReference task { get; set; }

        /// <summary>queued, running, success or error.</summary>
        public string state { get; set; }

        /// <summary>Result of a successful task.</summary>
        public object result { get; set; }

        /// <summary>Fault of a failed task.</summary>
        public LocalizedMethodFault error { get; set; }

        /// <summary>Start time.</summary>
        public DateTime? startTime { get; set; }

        /// <summary>End time.</summary>
        public DateTime? completionTime { get; set; }
    }

    #endregion
}
