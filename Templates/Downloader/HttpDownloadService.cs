using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using EvveVex.SmartDeployment.Versioning;
using EvveVex.SmartDeployment.Versioning.Downloader;

namespace EvveVex.SmartDeployment.Extensions.Downloader
{
	/// <summary>
	/// The asynchronous downloader of the wizard. The check for a new file and the file size are those of the versioning
	/// downloader; the download itself is made with HttpClient, because WebClient.CancelAsync does not stop a download
	/// in progress on .NET (Core): it runs to the end and the file is moved into place.
	/// </summary>
	internal class HttpDownloadService : IDownloadService
	{
		#region Constants

		private const int DefaultTimeoutInterval = 120000;  // 2 minutes without data
		private const int BufferSize = 81920;

		#endregion

		#region Fields

		private readonly string _remotePath;
		private readonly string _localPath;
		private readonly Versioning.Downloader.IDownloadService _versioningDownloader;
		private readonly CancellationTokenSource _cts = new CancellationTokenSource();

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a new HttpDownloadService instance.
		/// </summary>
		/// <param name="remotePath">A url of downloads a stream from.</param>
		/// <param name="localPath">The path where to save the file.</param>
		public HttpDownloadService(string remotePath, string localPath)
		{
			_versioningDownloader = RemoteProductsService.GetProductDownloader(remotePath, localPath);
			_remotePath = remotePath;
			_localPath = localPath;
		}

		#endregion

		#region Events

		/// <summary>
		/// Raised when the download progress has been updated.
		/// </summary>
		public event DownloadProgressChangedEventHandler ProgressChanged;

		/// <summary>
		/// Raised when the file is downloaded successfully or process terminated with an error.
		/// </summary>
		public event DownloadFileCompletedEventHandler DownloadFileCompleted;

		#endregion

		#region Methods

		/// <summary>
		/// Returns whether the remote file is to be downloaded: there is no local file, or the remote one differs from it.
		/// </summary>
		public Task<bool> IsNewFileAsync()
		{
			return Task.Run(() => _versioningDownloader.IsNewFile());
		}

		/// <summary>
		/// Returns the size of the remote file.
		/// </summary>
		public Task<long> GetFileSizeAsync()
		{
			return Task.Run(() => _versioningDownloader.GetFileSize());
		}

		/// <summary>
		/// Downloads the file into a temporary file beside it, which is moved into place once complete; the task ends
		/// once DownloadFileCompleted has been raised.
		/// </summary>
		public async Task DownloadFileAsync()
		{
			var tempFileFullPath = _localPath + ".part";
			Exception error = null;

			try
			{
				_cts.CancelAfter(DefaultTimeoutInterval);
				using (var client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan })
				using (var response = await client.GetAsync(_remotePath, HttpCompletionOption.ResponseHeadersRead, _cts.Token))
				{
					response.EnsureSuccessStatusCode();
					var totalBytesToReceive = response.Content.Headers.ContentLength ?? -1;
					long bytesReceived = 0;
					var buffer = new byte[BufferSize];

					using (var input = await response.Content.ReadAsStreamAsync(_cts.Token))
					using (var output = new FileStream(tempFileFullPath, FileMode.Create, FileAccess.Write))
					{
						int read;
						while ((read = await input.ReadAsync(buffer, 0, buffer.Length, _cts.Token)) > 0)
						{
							_cts.CancelAfter(DefaultTimeoutInterval);
							await output.WriteAsync(buffer, 0, read, _cts.Token);
							bytesReceived += read;
							RaiseProgressChanged(bytesReceived, totalBytesToReceive);
						}
					}
				}

				File.Move(tempFileFullPath, _localPath, true);
			}
			catch (Exception ex)
			{
				error = ex;
				try
				{
					File.Delete(tempFileFullPath);
				}
				catch (Exception)
				{
					// ignored
				}
			}

			RaiseDownloadFileCompleted(error);
		}

		/// <summary>
		/// Cancels the download: it ends with DownloadFileCompleted and an OperationCanceledException.
		/// </summary>
		public void Cancel()
		{
			_cts.Cancel();
		}

		/// <summary>
		/// Invokes the ProgressChanged event.
		/// </summary>
		/// <param name="bytesReceived">The number of bytes received so far.</param>
		/// <param name="totalBytesToReceive">The number of bytes of the whole file.</param>
		protected virtual void RaiseProgressChanged(long bytesReceived, long totalBytesToReceive)
		{
			var handler = ProgressChanged;
			if (handler != null)
			{
				handler(new DownloadProgress
				{
					Progress = (bytesReceived == totalBytesToReceive) ? 100.0 : (100L * bytesReceived) / (double)totalBytesToReceive,
					BytesReceived = bytesReceived,
					TotalBytesToReceive = totalBytesToReceive
				});
			}
		}

		/// <summary>
		/// Invokes the DownloadFileCompleted event.
		/// </summary>
		/// <param name="exception">The exception that ended the download, or null.</param>
		protected virtual void RaiseDownloadFileCompleted(Exception exception)
		{
			var handler = DownloadFileCompleted;
			if (handler != null)
			{
				handler(exception);
			}
		}

		#endregion
	}
}
