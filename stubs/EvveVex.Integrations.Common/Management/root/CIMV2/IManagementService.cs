// Stand-in for root.CIMV2.IManagementService of EvveVex.Integrations.Common (maker's shared library):
// typed access to the WMI objects of a server.
using System;
using System.Collections.Generic;

namespace EvveVex.Integrations.Common.Management.root.CIMV2
{
    /// <summary>
    /// Typed access to the WMI objects of a server. The WMI namespace of a typed class is its C# namespace
    /// below EvveVex.Integrations.Common.Management, its WMI class its C# name.
    /// </summary>
    public interface IManagementService : IDisposable
    {
        /// <summary>Returns every instance of a WMI class.</summary>
        IEnumerable<T> GetInstances<T>() where T : WmiObject;

        /// <summary>Returns the instances of a WMI class matching a WQL condition.</summary>
        IEnumerable<T> GetInstances<T>(string condition) where T : WmiObject;

        /// <summary>Returns the objects of a WMI class associated with the object at a path.</summary>
        IEnumerable<T> GetAssociators<T>(string path) where T : WmiObject;

        /// <summary>Creates a new, unsaved instance of a WMI class (e.g. an embedded object to pass to a method).</summary>
        T CreateInstance<T>() where T : WmiObject;
    }
}
