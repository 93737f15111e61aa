/*
 * Shared base for volumes and job schedules, holding the host and identifying name that the
 * derived setters use to find the item again.
 */
using System.Net;

namespace EvveVex.SmartDeployment.Actions.Deduplication
{
    public abstract class DedupElement
    {
        protected DedupElement(string hostName, string name)
        {
            HostName = hostName;
            Name = name;
        }

        public string HostName { get; private set; }

        public string Name { get; private set; }

        public NetworkCredential Credential { get; internal set; }
    }
}
