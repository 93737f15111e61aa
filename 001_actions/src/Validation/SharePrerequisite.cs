using System;

using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Validation
{
	/// <summary>
	/// Result type used for share tests. Holds data to display to user.
	/// </summary>
	public abstract class ShareResult : RemotePrerequisiteResult
	{
		/// <summary>
		/// Actual value of the Name of the share (name of the folder, usually).
		/// </summary>
		public string ActualName { get; set; }

		/// <summary>
		/// Actual value of the path where the share is.
		/// </summary>
		public string ActualPath { get; set; }
	}

	/// <summary>
	/// Prerequisite for a Share (SMB). Simple test if the share can be found on a remote host with specified name and path.
	/// </summary>
	public abstract class SharePrerequisite<TResultType> : RemotePrerequisite<TResultType>
		where TResultType : ShareResult
	{
		#region Public_Properties

		/// <summary>
		/// Share's name
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Share's filesystem path
		/// </summary>
		public string Path { get; set; }

		#endregion Public_Properties

		/// <summary>
		/// Validate parameters
		/// </summary>
		public override bool ValidateParameters()
		{
			// The base validation runs first and its result is returned; a blank Name or Path is
			// not reported as false but thrown after being written to the deployment log.
			bool result = base.ValidateParameters();

			try
			{
				// Validate name
				if (string.IsNullOrWhiteSpace(Name))
				{
					throw new ActionParameterException("Parameter: Name");
				}

				// Validate path
				if (string.IsNullOrWhiteSpace(Path))
				{
					throw new ActionParameterException("Parameter: Path");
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
		/// Get path on active node
		/// </summary>
		public virtual string GetPathActiveNode()
		{
			// Resolution is delegated to SmbShareInstallAction with the same target and
			// credentials, so the check and the install resolve the node the same way.
			// SmbSharePrerequisite uses the returned value as the WMI host.
			return new Actions.Installation.SmbShareInstallAction
				{
					ComputerName = ComputerName,
					Credential = Credential,
					Name = Name,
					Path = Path
				}
				.GetPathActiveNode();
		}
	}
}
