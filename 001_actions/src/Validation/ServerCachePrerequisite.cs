using System;
using System.Linq;
using EvveVex.Executive;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Executive;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Validation
{
	/// <summary>
	/// Class that checks if the server cache is set to a certain value.
	/// </summary>
	public class ServerCacheResult : ExecutivePrerequisiteResult
	{
	}

	/// <summary>
	/// Class that checks if the server cache is set to a certain value.
	/// </summary>
	public class ServerCachePrerequisite : ExecutivePrerequisite<ServerCacheResult>
	{
		/// <summary>
		/// Gets or sets the name of the server.
		/// </summary>
		/// <value>
		/// The name of the server.
		/// </value>
		public string ServerName { get; set; }

		/// <summary>
		/// Gets or sets the size of the cache.
		/// </summary>
		/// <value>
		/// The size of the cache.
		/// </value>
		public DataSize CacheSize { get; set; }

		/// <summary>
		/// Validates the parameters.
		/// </summary>
		/// <returns></returns>
		public override bool ValidateParameters()
		{
			bool result = base.ValidateParameters();

			try
			{
				if (CacheSize == null || CacheSize.Value == 0)
				{
					throw new ActionParameterException("Parameter: CacheSize");
				}
			}
			catch (Exception ex)
			{
				//Log the exception with deployment log
				DeploymentLog.Write(ex);
				throw;
			}

			return result;
		}

		/// <summary>
		/// Executes this instance.
		/// </summary>
		public override ServerCacheResult Execute()
		{
			ServerCacheResult result = base.Execute() ?? new ServerCacheResult();

			try
			{
				// Get servers
				ServerHostData[] servers = ServiceProxy.Connect(ComputerName, Credential).StorageProxy.GetServers();
				// A blank ServerName checks every server the storage proxy returns.
				if (!string.IsNullOrWhiteSpace(ServerName))
				{
					// First throws when no host name matches; that exception is logged and
					// rethrown below rather than turning into a failed check.
					servers = new[]
								  {
									  servers.First(
										  s => s.HostName.Equals(ServerName, StringComparison.OrdinalIgnoreCase))
								  };
				}

				// Check cache size
				if (servers.All(s => s.CacheSize == CacheSize))
				{
					// All is true for an empty list, so an empty server list also passes.
					// Otherwise every server must match, not just one.
					result.State = ResultState.Passed;
				}
			}
			catch (Exception ex)
			{
				//Log the exception with deployment log
				DeploymentLog.Write(ex);
				throw;
			}

			return result;
		}
	}
}
