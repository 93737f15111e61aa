namespace EvveVex.SmartDeployment.Actions.Internal.Virtualization
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Management;
    using System.Threading;

    /// <summary>
    /// Describes a virtual system management service system.
    /// </summary>
    public class VirtualSystemManagementService : NamedElement
    {
        /// <summary>
        /// Class name.
        /// </summary>
        private const string ClassTag = "msvm_virtualsystemmanagementservice";
        /// <summary>
        /// System name property.
        /// </summary>
        private const string SystemNameTag = "systemname";
        /// <summary>
        /// Define system function.
        /// </summary>
        private const string DefineSystemTag = "definesystem";
        
        
        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualSystemManagementService"/> class.
        /// </summary>
        public VirtualSystemManagementService()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualSystemManagementService"/> class.
        /// </summary>
        /// <param name="entity"> Entity. </param>
        public VirtualSystemManagementService(ManagementBaseObject entity)
            : base(entity)
        {
        }

        /// <summary>
        /// Gets the system name.
        /// </summary>
        public string SystemName => GetProperty<string>(SystemNameTag);

        /// <summary>
        /// Gets the WMI class name.
        /// </summary>
        public override string Class => ClassTag;

        /// <summary>
        /// Defines a new system.
        /// </summary>
        /// <returns>
        /// The resulting system.
        /// </returns>
        /// <param name="systemSettingData"> System setting data. </param>
        public virtual ComputerSystem DefineSystem(string systemSettingData)
        {
            var inParameterList = new Dictionary<string, object>
            {
                {"SystemSettings", systemSettingData}
            };

            IDictionary<string, object> outParameterList = InvokeFunction(DefineSystemTag, inParameterList);
            if ((uint)outParameterList[ReturnValueTag] == 4096)
            {
                // Wait for job to complete (job states New, Starting and Running are 2 to 4).
                using (var job = new ManagementObject((string)outParameterList["Job"]))
                {
                    for (job.Get(); (ushort)job["JobState"] <= 4; job.Get())
                        Thread.Sleep(TimeSpan.FromSeconds(1));
                }
            }

            var vmPath = new ManagementPath((string)outParameterList["ResultingSystem"]);
            return GetInstanceList<ComputerSystem>(vmPath.Server, null)
                .First(vm => vm.Path.Equals(vmPath.Path, StringComparison.OrdinalIgnoreCase));
        }
    }
}
