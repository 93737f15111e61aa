using System;
using System.Net.Http;
using System.Threading.Tasks;

using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Extensions.Downloader
{
	/// <summary>
	/// The download server of the installation files (any plain HTTP server holding them) and its downloaders.
	/// </summary>
	public static class DownloadManager
	{
		#region Constants

		private const int ConnectionTimeout = 16000;

		#endregion

		#region Properties

		/// <summary>
		/// The URL of the folder on the download server that holds the installation files.
		/// </summary>
		public static string AzureBaseUrl { get; set; }

		/// <summary>
		/// The URL of the storage plugin installer (the Debian package installed on the Proxmox nodes).
		/// </summary>
		public static string PluginInstallerUrl
		{
			get { return GetUrl("ssy-plugin.deb"); }
		}

		/// <summary>
		/// The URL of the Windows Server 2016 (Desktop Experience) image.
		/// </summary>
		public static string HvsanImageUrl
		{
			get { return GetUrl("InstallationMedia.iso"); }
		}

		/// <summary>
		/// The URL of the Windows Server 2019 (Desktop Experience) image.
		/// </summary>
		public static string Hvsan2019ImageUrl
		{
			get { return GetUrl("InstallationMedia2019.iso"); }
		}

		/// <summary>
		/// The URL of the Windows Server 2019 Core image.
		/// </summary>
		public static string Hvsan2019CoreImageUrl
		{
			get { return GetUrl("InstallationMediaCore2019.iso"); }
		}

		/// <summary>
		/// The URL of the Windows Server 2022 (Desktop Experience) image.
		/// </summary>
		public static string Hvsan2022ImageUrl
		{
			get { return GetUrl("InstallationMedia2022.iso"); }
		}

		/// <summary>
		/// The URL of the Windows Server 2022 Core image.
		/// </summary>
		public static string Hvsan2022CoreImageUrl
		{
			get { return GetUrl("InstallationMediaCore2022.iso"); }
		}

		/// <summary>
		/// The URL of the Windows Server 2025 (Desktop Experience) image.
		/// </summary>
		public static string Hvsan2025ImageUrl
		{
			get { return GetUrl("InstallationMedia2025.iso"); }
		}

		/// <summary>
		/// The URL of the Windows Server 2025 Core image.
		/// </summary>
		public static string Hvsan2025CoreImageUrl
		{
			get { return GetUrl("InstallationMediaCore2025.iso"); }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Creates the downloader of a file.
		/// </summary>
		/// <param name="remotePath">The URL of the file.</param>
		/// <param name="localPath">The path where to save the file.</param>
		public static IDownloadService Create(string remotePath, string localPath)
		{
			return new HttpDownloadService(remotePath, localPath);
		}

		/// <summary>
		/// Returns whether the download server answers at AzureBaseUrl (with any HTTP status).
		/// </summary>
		public static async Task<bool> CheckForStorageConnectionAsync()
		{
			try
			{
				using (var client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(ConnectionTimeout) })
				using (var request = new HttpRequestMessage(HttpMethod.Head, AzureBaseUrl))
				using (await client.SendAsync(request).ConfigureAwait(false))
				{
					return true;
				}
			}
			catch (Exception ex)
			{
				DeploymentLog.Write(ex, LogEntryType.Warning);
				return false;
			}
		}

		private static string GetUrl(string fileName)
		{
			return AzureBaseUrl.TrimEnd('/') + "/" + fileName;
		}

		#endregion
	}
}
