/*
 * Reports the machine's domain membership and the domain name it returned.
 */
using EvveVex.SmartDeployment.Common.Entity;

namespace EvveVex.SmartDeployment.Actions.Validation
{
	public class DomainResult : RemotePrerequisiteResult
	{
		public bool IsDomainMember { get; set; }
		
		public string ActualDomainName { get; set; }
	}
}
