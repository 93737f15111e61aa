// Stand-in for the typed WMI class root.CIMV2.CIM_Datafile of EvveVex.Integrations.Common (maker's shared library).
using System.Management;

namespace EvveVex.Integrations.Common.Management.root.CIMV2
{
    /// <summary>
    /// A file of the host (WMI class CIM_DataFile).
    /// </summary>
    public class CIM_Datafile : WmiObject
    {
        /// <summary>Wraps a CIM_DataFile object.</summary>
        public CIM_Datafile(ManagementBaseObject wmiObject) : base(wmiObject) { }

        /// <summary>Full path of the file.</summary>
        public string Name
        {
            get { return Get<string>("Name"); }
        }
    }
}
