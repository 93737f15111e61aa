using System.Net;
using System.Text;
using EvveVex.SmartDeployment.Engine.Common;

namespace EvveVex.SmartDeployment.Templates.Config
{
    /// <summary>
    /// Where and how to log in to a server: its address and credential. The password is stored protected.
    /// </summary>
    public class StorableConnectionData : SecureStorableObject
    {
        /// <summary>
        /// Gets or sets the server address.
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// Gets or sets the credential (null: the current account).
        /// </summary>
        public NetworkCredential Credential { get; set; }

        /// <summary>
        /// Serializes this object to a memory structure.
        /// </summary>
        /// <param name="storage">The memory structure to write to</param>
        public override void Store(StringBuilder storage)
        {
            base.Store(storage);
            StoreString(storage, "Host", Host);
            StoreString(storage, "UserName", Credential?.UserName);
            SecureStoreString(storage, "Password", Credential?.Password);
        }

        /// <summary>
        /// Restores a serialized value.
        /// </summary>
        /// <param name="name">The value identifier</param>
        /// <param name="value">The serialized value</param>
        /// <returns>True if <paramref name="name"/> was set, false if not</returns>
        public override bool Restore(string name, string value)
        {
            switch (name)
            {
                case "Host":
                    Host = RestoreString(value);
                    break;
                case "UserName":
                    (Credential = Credential ?? new NetworkCredential()).UserName = RestoreString(value);
                    break;
                case "Password":
                    (Credential = Credential ?? new NetworkCredential()).Password = SecureRestoreString(value);
                    break;
                default:
                    return base.Restore(name, value);
            }
            return true;
        }
    }
}
