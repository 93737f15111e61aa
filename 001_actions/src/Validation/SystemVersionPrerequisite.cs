using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Validation
{
	/// <summary>
	/// Class to store the OS version check result.
	/// </summary>
	public class SystemVersionResult : RemotePrerequisiteResult
	{
		/// <summary>
		/// Gets or sets the version.
		/// </summary>
		public FullVersion ActualVersion { get; set; }
	}

	/// <summary>
	/// Class that compares the OS version against a provided one.
	/// </summary>
	public class SystemVersionPrerequisite : RemotePrerequisite<SystemVersionResult>
	{
		/// <summary>
		/// Gets or sets the versions.
		/// </summary>
		/// <value>
		/// The versions.
		/// </value>
		public IList<FullVersion> Versions { get; set; }

		/// <summary>
		/// Validates the parameters.
		/// </summary>
		/// <returns></returns>
		public override bool ValidateParameters()
		{
			bool result = base.ValidateParameters();

			try
			{
				if (Versions == null || Versions.Count == 0)
				{
					throw new ActionParameterException("Parameter: Versions");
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
		/// <returns></returns>
		public override SystemVersionResult Execute()
		{
			SystemVersionResult result = base.Execute() ?? new SystemVersionResult();

			//Create connection options for WMI
			ConnectionOptions con = new ConnectionOptions();

			// Set username and password
			if (Credential != null && !string.IsNullOrWhiteSpace(Credential.UserName))
			{
				con.Username = Credential.UserName;
				con.Password = Credential.Password;
			}

			string scope = $@"\\{ComputerName}\root\cimv2";

			try
			{
				// create the scope
				ManagementScope mScope = new ManagementScope(scope, con);
				mScope.Connect();

				// Query for OS version
				using (ManagementClass mClass = new ManagementClass(mScope,
					new ManagementPath("Win32_OperatingSystem"), null))
				{
					using (ManagementObjectCollection mObjColl = mClass.GetInstances())
					{
						// Only the first operating system instance is read; the loop breaks after
						// it.
						foreach (ManagementObject mObj in mObjColl.OfType<ManagementObject>())
						{
							// The casts expect the WMI types of these properties (uint16 for the
							// service pack, uint32 for SKU and product type); any other type
							// throws, and the exception is logged and rethrown. Product type 1 is
							// a workstation; every other value counts as a server.
							using (mObj)
							{
								// Get the version string
								string versionString = (string)mObj["Version"];
								// Get the SP #
								ushort sp = (ushort)mObj["ServicePackMajorVersion"];
								// Get the edition of Windows
								uint edition = (uint)mObj["OperatingSystemSKU"];
								// Get the product type
								bool isServer = (((uint)mObj["ProductType"]) != 1);

								// Build full version
								FullVersion actualVersion = new FullVersion
								{
									Version = new Version(versionString),
									Edition = (Edition) edition,
									SP = sp,
									IsServer = isServer
								};

								// Compare versions
								if (Versions.Any(v => v.Equals(actualVersion)))
								{
									// Passes when any listed FullVersion is equal to the one built
									// here under FullVersion.Equals, which receives version,
									// edition, service pack and server flag together.
									result.State = ResultState.Passed;
								}

								// Set result version to be returned to front-end
								result.ActualVersion = actualVersion;

								// Break the loop
								break;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				//Log the exception with deployment log
				DeploymentLog.Write(ex);
				throw;
			}

			// ActualVersion stays null when no instance is returned, and the state is then left as
			// the base set it.
			return result;
		}
	}
}
