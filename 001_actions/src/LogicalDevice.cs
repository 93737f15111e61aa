/*
 * Abstract base that stores four device identity strings, set once by the constructor; the getters
 * are virtual so subclasses can override them.
 */
namespace EvveVex.SmartDeployment.Actions
{
    public abstract class LogicalDevice
    {
        protected LogicalDevice(string deviceId, string name, string description, string pnpDeviceId)
        {
            DeviceId = deviceId;
            Name = name;
            Description = description;
            PnpDeviceId = pnpDeviceId;
        }

        public virtual string DeviceId { get; private set; }
        public virtual string Name { get; private set; }
        public virtual string Description { get; private set; }
        public virtual string PnpDeviceId { get; private set; }
    }
}
