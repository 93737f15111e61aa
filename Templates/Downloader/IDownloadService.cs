using System.Threading.Tasks;

using EvveVex.SmartDeployment.Versioning.Downloader;

namespace EvveVex.SmartDeployment.Extensions.Downloader
{
	/// <summary>
	/// Defines event handler for download progress changes.
	/// </summary>
	public delegate void DownloadProgressChangedEventHandler(DownloadProgress downloadProgress);

	/// <summary>
	/// Interface which contains the asynchronous methods and events for file download operation.
	/// </summary>
	public interface IDownloadService
	{
		/// <summary>
		/// Raised when the download progress has been updated.
		/// </summary>
		event DownloadProgressChangedEventHandler ProgressChanged;

		/// <summary>
		/// Raised when the file is downloaded successfully or process terminated with an error.
		/// </summary>
		event DownloadFileCompletedEventHandler DownloadFileCompleted;

		/// <summary>
		/// Returns whether the remote file is to be downloaded: there is no local file, or the remote one differs from it.
		/// </summary>
		Task<bool> IsNewFileAsync();

		/// <summary>
		/// Returns the size of the remote file.
		/// </summary>
		Task<long> GetFileSizeAsync();

		/// <summary>
		/// Downloads the file; the task ends once DownloadFileCompleted has been raised.
		/// </summary>
		Task DownloadFileAsync();

		/// <summary>
		/// Cancels the download in progress.
		/// </summary>
		void Cancel();
	}
}
