using System.Collections.Generic;
using System.Management;

namespace EvveVex.SmartDeployment.Actions.Internal
{
    /// <summary>
    /// Represents a local Microsoft iSCSI initiator query.
    /// </summary>
    public class iSCSIInitiator : InternalEntity
    {
        /// <summary>
        /// This class uses the root\wmi default namespace.
        /// </summary>
        private const string ClassTag = "msiscsiinitiator_methodclass";

        private const string NodeNameTag = "iscsinodename";

        private const string RefreshTargetListTag = "RefreshTargetList";

        /// <summary>
        /// Creates a new <see cref="iSCSIInitiator"/> instance.
        /// </summary>
        public iSCSIInitiator() { }
        /// <summary>
        /// Creates a new <see cref="iSCSIInitiator"/> instance.
        /// </summary>
        /// <param name="entity">Resolved management object.</param>
        public iSCSIInitiator(ManagementBaseObject entity) : base(entity) { }

        /// <summary>
        /// Gets the iSCSI node name.
        /// </summary>
        public string NodeName
        {
            get { return GetProperty<string>(NodeNameTag); }
        }
        /// <summary>
        /// Gets the WMI class name.
        /// </summary>
        public override string Class
        {
            get { return ClassTag; }
        }
        /// <summary>
        /// Refresh the target list.
        /// </summary>
        public virtual long Refresh()
        {
            var @params = new Dictionary<string, object>();
            var result = InvokeFunction(RefreshTargetListTag, @params);
            // ReturnValueTag matches ReturnValue through the case-insensitive output map. The
            // value is unboxed as uint and widened to long, and a result with no outputs throws
            // KeyNotFoundException.
            return (uint)result[ReturnValueTag];
        }
    }
}
