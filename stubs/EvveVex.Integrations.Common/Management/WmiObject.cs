// Stand-in for the base of the typed WMI classes of EvveVex.Integrations.Common.Management (maker's shared library):
// a typed class reads the properties of the real WMI object it wraps.
using System;
using System.Management;

namespace EvveVex.Integrations.Common.Management
{
    /// <summary>
    /// Base of the typed WMI classes: wraps one WMI object.
    /// </summary>
    public abstract class WmiObject
    {
        /// <summary>
        /// Wraps a WMI object.
        /// </summary>
        protected WmiObject(ManagementBaseObject wmiObject)
        {
            if (wmiObject == null)
                throw new ArgumentNullException("wmiObject");
            ManagementObject = wmiObject;
        }

        /// <summary>
        /// Gets the wrapped WMI object.
        /// </summary>
        public ManagementBaseObject ManagementObject { get; private set; }

        /// <summary>
        /// Gets the WMI path of the object.
        /// </summary>
        public string Path
        {
            get { return Convert.ToString(ManagementObject["__PATH"]); }
        }

        /// <summary>
        /// Reads a property, converted to <typeparamref name="T"/> (default when it is null).
        /// </summary>
        protected T Get<T>(string name)
        {
            var value = ManagementObject[name];
            if (value == null)
                return default(T);
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return value is T ? (T)value : (T)Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes a property of the (local copy of the) object; it takes effect when the object is passed to a method.
        /// </summary>
        protected void Set(string name, object value)
        {
            ManagementObject[name] = value;
        }

        /// <summary>
        /// Returns the object as embedded instance text, the form WMI methods take for object parameters.
        /// </summary>
        public string GetEmbeddedText()
        {
            return ManagementObject.GetText(TextFormat.WmiDtd20);
        }

        /// <summary>
        /// Invokes a method of the object and throws when its ReturnValue is not 0.
        /// </summary>
        protected ManagementBaseObject Invoke(string method, ManagementBaseObject inParams)
        {
            var outParams = ((ManagementObject)ManagementObject).InvokeMethod(method, inParams, null);
            var code = outParams == null ? 0u : Convert.ToUInt32(outParams["ReturnValue"]);
            if (code != 0)
                throw new InvalidOperationException(string.Format("{0}.{1} failed with return value {2}.", ManagementObject.ClassPath.ClassName, method, code));
            return outParams;
        }

        /// <summary>
        /// Returns the input parameters of a method, to fill in.
        /// </summary>
        protected ManagementBaseObject GetParameters(string method)
        {
            return ((ManagementObject)ManagementObject).GetMethodParameters(method);
        }
    }
}
