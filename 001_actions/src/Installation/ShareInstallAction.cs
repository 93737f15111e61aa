/*
 * Base for actions that install a share named Name at Path on a remote machine. ValidateParameters
 * rejects a blank Name or Path. GetPathActiveNode finds which node should receive the share when
 * ComputerName is a failover cluster, and the NFS action connects to the node it returns.
 */
using System;
using System.Linq;
using System.Management;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Installation {
	public abstract class ShareInstallResult : RemoteActionResult {
		protected ShareInstallResult() {
		}
	}

	public abstract class ShareInstallAction<TResultType> : RemoteAction<TResultType>
		where TResultType : ShareInstallResult {

		public string Name { get; set; }

		public string Path { get; set; }

		public override bool ValidateParameters() {
			bool result = base.ValidateParameters();
			try {
				if(String.IsNullOrWhiteSpace(Name)) {
					throw new Common.ActionParameterException("Parameter: Name");
				}
				if(String.IsNullOrWhiteSpace(Path)) {
					throw new Common.ActionParameterException("Parameter: Path");
				}
			}
			catch(Exception e) {
				DeploymentLog.Write(e);
				throw;
			}
			return result;
		}

		/// <summary>
		/// Return the currently active node in cluster from Path object.
		/// </summary>
		public virtual string GetPathActiveNode() {
			// PacketPrivacy encrypts the WMI traffic to the cluster namespace. Credentials are
			// added only when a user name is given.
			ConnectionOptions opts = new ConnectionOptions {
				Authentication = AuthenticationLevel.PacketPrivacy
			};
			if(Credential != null && !String.IsNullOrWhiteSpace(Credential.UserName)) {
				opts.Username = Credential.UserName;
				opts.Password = Credential.Password;
			}

			string path = String.Format(@"\\{0}\root\mscluster", ComputerName);

			string nodeName = null;
			try {
				ManagementScope scope = new ManagementScope(path, opts);
				scope.Connect();

				string pathPartition = null;
				using(ManagementObjectSearcher root = new ManagementObjectSearcher(
					scope, new SelectQuery("MSCluster_DiskPartition"))) {
					using(ManagementObjectCollection results = root.Get()) {
						foreach(var exportPath in results.OfType<ManagementObject>()) {
							using(exportPath) {
								String syncPath = ((string)exportPath["Path"]);
								// The first partition, in WMI's order, whose Path is a
								// case-insensitive prefix of the share path is taken, so share
								// path E:\exports\data matches partition path E:.
								if(Path.StartsWith(syncPath, StringComparison.OrdinalIgnoreCase)) {
									pathPartition = syncPath;
									break;
								}
							}
						}
					}
				}

				// With no matching partition, ComputerName itself is returned and no further
				// cluster queries run.
				if(String.IsNullOrWhiteSpace(pathPartition)) {
					//Return current
					return ComputerName;
				}

				// The lookup follows WMI associations from partition to disk to resource to active
				// node. Each step keeps the last object returned and throws NullReferenceException
				// when it got none.
				string diskId = null;
				using(ManagementObjectSearcher clusterDisk = new ManagementObjectSearcher(
					scope,
					new RelatedObjectQuery(String.Format("MSCluster_DiskPartition.Path='{0}'", pathPartition), "MSCluster_Disk")
				)) {
					using(ManagementObjectCollection results = clusterDisk.Get()) {
						foreach(var exportPath in results.OfType<ManagementObject>()) {
							using(exportPath) {
								diskId = ((string)exportPath["Id"]);
							}
						}
					}
				}
				if(String.IsNullOrWhiteSpace(diskId)) {
					throw new NullReferenceException();
				}

				string resourceName = null;
				using(ManagementObjectSearcher clusterResource = new ManagementObjectSearcher(
					scope,
					new RelatedObjectQuery(String.Format("MSCluster_Disk.Id='{0}'", diskId), "MSCluster_Resource")
				)) {
					using(ManagementObjectCollection results = clusterResource.Get()) {
						foreach(var exportPath in results.OfType<ManagementObject>()) {
							using(exportPath) {
								resourceName = ((string)exportPath["Name"]);
							}
						}
					}
				}
				if(String.IsNullOrWhiteSpace(resourceName)) {
					throw new NullReferenceException();
				}
				// Restricting the association to MSCluster_NodeToActiveResource yields the node
				// currently hosting the resource rather than every possible owner.
				using(ManagementObjectSearcher clusterNode = new ManagementObjectSearcher(
					scope,
					new RelatedObjectQuery(String.Format("MSCluster_Resource.Name='{0}'", resourceName), "MSCluster_Node") {
						RelationshipClass = "MSCluster_NodeToActiveResource"
					}
				)) {
					using(ManagementObjectCollection results = clusterNode.Get()) {
						foreach(var exportPath in results.OfType<ManagementObject>()) {
							using(exportPath) {
								nodeName = ((string)exportPath["Name"]);
							}
						}
					}
				}
				if(String.IsNullOrWhiteSpace(nodeName)) {
					throw new NullReferenceException();
				}
			}
			catch(Exception e) {
				// Any failure, including the NullReferenceExceptions above, is logged and
				// rethrown, so callers get no fallback node.
				DeploymentLog.Write(e);
				throw;
			}

			return nodeName;
		}
	}
}
