using System;
using System.Management;

namespace EvveVex.SmartDeployment.Actions.Internal {
    /// <summary>
    /// Represents a WMI object that represents an access control entry.
    /// </summary>
    public class Ace : InternalEntity {
        private const String __Namespace = @"root\cimv2";

        /// <summary>
        /// The class name.
        /// </summary>
        public new const String ClassTag = @"win32_ace";

        /// <summary>
        /// Gets the access mask .
        /// </summary>
        public const String AccessMaskTag = @"accessmask";

        /// <summary>
        /// Gets the ace flags.
        /// </summary>
        public const String AceFlagsTag = @"aceflags";

        /// <summary>
        /// Gets the ace type.
        /// </summary>
        public const String AceTypeTag = @"acetype";


        /// <summary>
        /// Gets the trustee.
        /// </summary>
        public const String TrusteeTag = @"trustee";

        /// <summary>
        /// Initializes an instance of the Ace class.
        /// </summary>
        public Ace() { }
        /// <summary>
        /// Initializes an instance of the Ace class.
        /// </summary>
        /// <param name="entity">The WMI Object.</param>
        public Ace(ManagementBaseObject entity) : base(entity) { }

        /// <summary>
        /// Gets the WMI namespace to query.
        /// </summary>
        public override String Namespace { get { return __Namespace; } }

        /// <summary>
        /// Gets the class name.
        /// </summary>
        public override String Class { get { return ClassTag; } }
    }
}
