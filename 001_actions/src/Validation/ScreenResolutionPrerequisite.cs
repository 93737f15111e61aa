using System;
using System.Management;

using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using System.Linq;

namespace EvveVex.SmartDeployment.Actions.Validation
{
	/// <summary>
	/// Class that checks for correct screen resolution.
	/// </summary>
	public class ScreenResolutionResult : RemotePrerequisiteResult
	{
		/// <summary>
		/// Gets or sets the actual screen width.
		/// </summary>
		/// <value>
		/// The actual width.
		/// </value>
		public int ActualWidth { get; set; }

		/// <summary>
		/// Gets or sets the actual screen height.
		/// </summary>
		/// <value>
		/// The actual height.
		/// </value>
		public int ActualHeight { get; set; }
	}

	/// <summary>
	/// Checks for a properly set screen resolution.
	/// </summary>
	public class ScreenResolutionPrerequisite : RemotePrerequisite<ScreenResolutionResult>
	{
		/// <summary>
		/// Gets or sets the screen width.
		/// </summary>
		/// <value>
		/// The width.
		/// </value>
		public int Width { get; set; }

		/// <summary>
		/// Gets or sets the screen height.
		/// </summary>
		/// <value>
		/// The height.
		/// </value>
		public int Height { get; set; }

		/// <summary>
		/// Validates the parameters.
		/// </summary>
		/// <returns></returns>
		public override bool ValidateParameters()
		{
			bool result = base.ValidateParameters();

			try
			{
				if (Width < 1)
				{
					throw new ActionParameterException("Parameter: Width");
				}

				if (Height < 1)
				{
					throw new ActionParameterException("Parameter: Height");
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
		public override ScreenResolutionResult Execute()
		{
			ScreenResolutionResult result = base.Execute() ?? new ScreenResolutionResult();

			// Set connection options
			ConnectionOptions connOptions = new ConnectionOptions();
			if (Credential != null && !string.IsNullOrWhiteSpace(Credential.UserName))
			{
				connOptions.Username = Credential.UserName;
				connOptions.Password = Credential.Password;
			}

			string scope = $@"\\{ComputerName}\root\cimv2";

			try
			{
				// Create and connect to management scopes
				ManagementScope mScope = new ManagementScope(scope, connOptions);
				mScope.Connect();

				// Set query
				SelectQuery query = new SelectQuery("Win32_DesktopMonitor",
					$"ScreenHeight >= {Height} AND ScreenWidth >= {Width}");
				using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(mScope, query))
				{
					using (ManagementObjectCollection move = searcher.Get())
					{
						if (move.Count != 0)
						{
							// This PC has a display with a resolution matching or
							// exceeding the provided one
							result.State = ResultState.Passed;
						}

						foreach (ManagementObject o in move.OfType<ManagementObject>())
						{
							using (o)
							{
								uint curResX = (uint)o["ScreenWidth"];
								uint curResY = (uint)o["ScreenHeight"];

								// If this screen is wider
								if (curResX > (ulong)result.ActualWidth)
								{
									result.ActualWidth = (int)curResX;
									result.ActualHeight = (int)curResY;
								}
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

			return result;
		}
	}
}
