using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management;
using System.Net;
using System.Security.Permissions;

namespace EvveVex.SmartDeployment.Actions.Internal
{
    /// <summary>
    /// Represents an internal entity type.
    /// </summary>
    public abstract class InternalEntity : IInternalEntity
    {
        /// <summary>
        /// Used by subclasses that do not override Namespace.
        /// </summary>
        private const string DefaultNamespace = @"root\wmi";

        // System properties
        private const string PathTag = "__PATH";
        private const string RelPathTag = "__RELPATH";

        /// <summary>
        /// Property name for return values from invoked methods.
        /// </summary>
        public const string ReturnValueTag = "returnvalue";

        /// <summary>
        /// This is null for entities built from a bare ManagementBaseObject or by the parameterless
        /// constructor. SetProperty and InvokeFunction then connect through the default scope of
        /// Path.
        /// </summary>
        private ManagementScope _scope;

        private readonly IDictionary<string, object> _properties;

        #region - Constructors -

        /// <summary>
        /// Creates a new <see cref="InternalEntity"/> instance.
        /// </summary>
        protected InternalEntity()
        {
            // The map is empty here, so such an instance only serves for Namespace and Class, and
            // any property read throws KeyNotFoundException.
            _properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Creates a new <see cref="InternalEntity"/> instance.
        /// </summary>
        /// <param name="entity">Management entity instance.</param>
        protected InternalEntity(ManagementBaseObject entity)
        {
            _scope = (entity as ManagementObject)?.Scope;

            // System properties such as __PATH come first, then class properties. ToDictionary
            // throws ArgumentException if a name repeats, ignoring case.
            var properties = entity.SystemProperties.OfType<PropertyData>().Concat(entity.Properties.OfType<PropertyData>());
            // Lookup ignores case, so the lowercase tags used by subclasses match WMI names such
            // as DiskIndex.
            _properties = properties.ToDictionary(p => p.Name, p => p.Value, StringComparer.OrdinalIgnoreCase);
        }
        #endregion

        #region - Public Properties -

        /// <summary>
        /// Allows packet privacy to be used to work around WMI operation issues.
        /// </summary>
        public static bool UsePacketPrivacy { get; set; }
        /// <summary>
        /// Gets the entity namespace.
        /// </summary>
        public virtual string Namespace
        {
            get { return DefaultNamespace; }
        }

        /// <summary>
        /// Gets the entity class name.
        /// </summary>
        public abstract string Class { get; }

        /// <summary>
        /// Gets the entity unique management path.
        /// </summary>
        public virtual string Path
        {
            get { return GetProperty<string>(PathTag); }
        }
        /// <summary>
        /// Gets the relative management path.
        /// </summary>
        public virtual string RelPath
        {
            get { return GetProperty<string>(RelPathTag); }
        }

        /// <summary>
        /// Gets the entity properties.
        /// </summary>
        public virtual IDictionary<string, object> Properties
        {
            // This is a read-only view over the live map, not a snapshot, so updates made by
            // SetProperty show through it.
            get { return new ReadOnlyDictionary<string, object>(_properties); }
        }

        /// <summary>
        /// Returns the specified property.
        /// </summary>
        /// <typeparam name="TType">Return type.</typeparam>
        /// <param name="name">Name of the property.</param>
        /// <returns>The property value or <c>default(TType)</c> if not found.</returns>
        public virtual TType GetProperty<TType>(string name)
        {
            // A missing name throws KeyNotFoundException, and a null value gives default(TType).
            // The cast unboxes, so TType must be the exact stored type, for example uint, and
            // callers widen afterwards.
            var result = Properties[name];
            if (result != null)
                return (TType)result;
            return default(TType);
        }
        /// <summary>
        /// Sets the specified property.
        /// </summary>
        /// <param name="name">Name of the property.</param>
        /// <param name="value">Value for the property.</param>
        public virtual void SetProperty(string name, object value)
        {
            // The object is reopened by its __PATH so the write goes to the live instance.
            using (var entity = new ManagementObject(Path))
            {
                if (_scope != null)
                    entity.Scope = _scope;

                entity[name] = value;
                var path = entity.Put();
                using (var updated = new ManagementObject(path))
                {
                    // The object is reloaded through the subclass's own ManagementBaseObject
                    // constructor, so every cached value, including values set by the provider, is
                    // refreshed. That constructor must exist on GetType().
                    var instance = (InternalEntity)Activator.CreateInstance(GetType(), updated);
                    foreach (var kvp in instance.Properties)
                        _properties[kvp.Key] = instance.Properties[kvp.Key];
                }
            }
        }

        /// <summary>
        /// Invokes a function against this object.
        /// </summary>
        /// <param name="name">Name of the function.</param>
        /// <param name="parameter">Function parameters.</param>
        /// <returns>Return values from the function call.</returns>
        public virtual IDictionary<string, object> InvokeFunction(string name, IDictionary<string, object> parameter)
        {
            using (var entity = new ManagementObject(Path))
            {
                if (_scope != null)
                    entity.Scope = _scope;
                // This throws if the class has no such method, and assigning an unknown parameter
                // name below throws too.
                var inParams = entity.GetMethodParameters(name);
                foreach (var kvp in parameter)
                    inParams[kvp.Key] = kvp.Value;

                using (var outParams = entity.InvokeMethod(name, inParams, null))
                {
                    // For a method with no output, callers get an empty map, and indexing it
                    // throws KeyNotFoundException.
                    if (outParams == null)
                    {
                        // void-method
                        return new Dictionary<string, object>();
                    }

                    // Keys ignore case, so ReturnValueTag "returnvalue" matches ReturnValue.
                    return outParams.Properties.OfType<PropertyData>().ToDictionary(p => p.Name, p => p.Value, StringComparer.OrdinalIgnoreCase);
                }
            }
        }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <typeparam name="T">Type of the entity to create.</typeparam>
        /// <param name="hostName">Host on which to create the entity.</param>
        /// <param name="credential">Optional credentials.</param>
        /// <param name="properties">Collection of properties.</param>
        /// <returns>Created instance.</returns>
        /// <exception cref="NullReferenceException"/>
        public static T Create<T>(string hostName, NetworkCredential credential, IDictionary<string, object> properties)
            where T : InternalEntity, new()
        {
            // This instance is only read for Namespace and Class and holds no WMI data.
            var entityType = new T();
            // A null or blank host means the local machine.
            hostName = String.IsNullOrWhiteSpace(hostName) ? Dns.GetHostName() : hostName;
            var options = new ConnectionOptions();
            // Credentials are applied only with a non-blank user name. Otherwise the current
            // identity is used.
            if (credential != null && !String.IsNullOrWhiteSpace(credential.UserName))
            {
                options.Username = credential.UserName;
                options.Password = credential.Password;
            }
            // For example, host "node1" with ClusterResource gives
            // \\node1\root\mscluster:mscluster_resource.
            var scope = new ManagementScope(String.Format(@"\\{0}\{1}:{2}", hostName, entityType.Namespace, entityType.Class), options);
            scope.Connect();
            // The scope path names the class, so this binds to the class definition rather than to
            // an instance.
            using (var wmiClass = new ManagementClass(scope, scope.Path, null))
            {
                ManagementPath entity;
                using (var instance = wmiClass.CreateInstance())
                {
                    if (instance == null)
                        throw new NullReferenceException();

                    foreach (var kvp in properties)
                        instance[kvp.Key] = kvp.Value;
                    // Put creates the instance on the server and returns its path, which is used
                    // to reload the instance with its server-set properties.
                    entity = instance.Put();
                }
                using (var wmiObj = new ManagementObject(entity))
                    return (T)Activator.CreateInstance(entityType.GetType(), wmiObj);
            }
        }

        /// <summary>
        /// Gets a list of instances.
        /// </summary>
        /// <typeparam name="T">Type of entities.</typeparam>
        /// <param name="hostName">Host from which to get the entities.</param>
        /// <param name="credential">Optional credentials.</param>
        /// <returns>List of entities.</returns>
        public static IEnumerable<T> GetInstanceList<T>(string hostName, NetworkCredential credential)
            where T : InternalEntity, new()
        {
            // The connection rules are the same as in Create, plus optional packet privacy.
            var entityType = new T();
            var wmiObjects = new List<T>();
            hostName = String.IsNullOrWhiteSpace(hostName) ? Dns.GetHostName() : hostName;
            var connectionOptions = new ConnectionOptions();
            if (credential != null && !String.IsNullOrWhiteSpace(credential.UserName))
            {
                connectionOptions.Username = credential.UserName;
                connectionOptions.Password = credential.Password;
            }
            if (UsePacketPrivacy)
                connectionOptions.Authentication = AuthenticationLevel.PacketPrivacy;
            var scope = new ManagementScope(String.Format(@"\\{0}\{1}:{2}", hostName, entityType.Namespace, entityType.Class), connectionOptions);
            scope.Connect();
            // EnumerateDeep also returns instances of subclasses, and each one is wrapped as T.
            using (var wmiClass = new ManagementClass(scope, scope.Path, null))
            using (var instances = wmiClass.GetInstances(new EnumerationOptions { EnumerateDeep = true }))
            {
                IList<ManagementObject> items;
                try
                {
                    // ToList forces the lazy enumeration inside the try. Any exception then yields
                    // an empty list with no partial results.
                    items = instances.Cast<ManagementObject>().ToList();
                }
                catch (Exception)
                {
                    items = new List<ManagementObject>();
                }

                foreach (var obj in items)
                {
                    // Each source object is disposed once it has been wrapped.
                    using (obj)
                        wmiObjects.Add((T)Activator.CreateInstance(entityType.GetType(), obj));
                }
            }

            return wmiObjects;
        }
        #endregion
    }
}
