using System;

namespace EvveVex.SmartDeployment.Versioning.Downloader
{
	/// <summary>
	/// Defines event handler for download progress changes.
	/// </summary>
	public delegate void DownloadProgressChangedEventHandler(double downloadProgress);

	/// <summary>
	/// Defines event handler for download file operation completion.
	/// </summary>
	public delegate void DownloadFileCompletedEventHandler(Exception exception);

	/// <summary>
	/// Interface which contains methods and events for file download operation.
	/// </summary>
	public interface IDownloadService
	{
		/// <summary>
		/// Raised when the download progress has been updated.
		/// </summary>
		event DownloadProgressChangedEventHandler ProgressChanged;

		/// <summary>
		/// Raised when the item has been downloaded in local.
		/// </summary>
		event DownloadFileCompletedEventHandler DownloadFileCompleted;

		/// <summary>
		/// Returns file status (exists or not) in local storage.
		/// </summary>
		bool IsNewFile();

		/// <summary>
		/// Returns the obtained file size.
		/// </summary>
		long GetFileSize();

		/// <summary>
		/// Starts asynchronous file download.
		/// </summary>
		void DownloadFile();
	}
}
