using System;
using System.Windows;

using System.ComponentModel;
using System.IO;
using System.Net;

using System.Threading;
using System.Timers;

namespace EvveVex.SmartDeployment.Versioning.Downloader
{
	/// <summary>
	/// Provides methods for download file content.
	/// </summary>
	public class WebClientService : IDownloadService
	{
		private const double DefaultTimeoutInterval = 120000;  // 2 minutes

		private readonly string _remotePath;
		private readonly string _localPath;
		private string _tempFileFullPath;

		private CancellationTokenSource _cts;
		private readonly System.Timers.Timer _timeoutTimer = new System.Timers.Timer();
		private readonly object _timeoutTimerReset = new object();

		private long _fileSize;

		private readonly WebClient _webClient;

		/// <summary>
		/// Creates a new WebClientService instance and initializes configuration parameters.
		/// </summary>
		/// <param name="remotePath">A url of downloads a stream from.</param>
		/// <param name="localPath">The path where to save the file.</param>
		public WebClientService(string remotePath, string localPath)
		{
			if (remotePath == null)
			{
				throw new ArgumentNullException("remotePath");
			}
			if (localPath == null)
			{
				throw new ArgumentNullException("localPath");
			}

			_remotePath = remotePath;
			_localPath = localPath;

			_cts = null;
			_fileSize = 0;

			_webClient = new WebClient();
			_webClient.DownloadFileCompleted += Completed;
			_webClient.DownloadProgressChanged += RaiseProgressChanged;

			_timeoutTimer.Elapsed += TimeoutTimerOnElapsed;
			_timeoutTimer.Interval = DefaultTimeoutInterval;
			_timeoutTimer.AutoReset = false;
		}

		/// <summary>
		/// Raised when the download progress has been updated.
		/// </summary>
		public event DownloadProgressChangedEventHandler ProgressChanged;

		/// <summary>
		/// Raised when the file is downloaded successfully or process terminated with an error.
		/// </summary>
		public event DownloadFileCompletedEventHandler DownloadFileCompleted;

		/// <summary>
		/// Returns file status (exists or not) in a local storage, 
		/// send http request for obtaining information on date of last modification, 
		/// if information is obtained then compare file modification date on remote server 
		/// with last modification on file in a local storage..
		/// </summary>
		public bool IsNewFile()
		{
			var isNew = false;
			
			try
			{
				if (!File.Exists(_localPath))
				{
					isNew = true;
				}
				else
				{
					var fileInfo = new FileInfo(_localPath);
					var localLength = fileInfo.Length;
					var localModified = fileInfo.LastWriteTime;
					long remoteLength;
					DateTime remoteModified;
					GetSizeAndLastModifiedHttp(out remoteLength, out remoteModified);
					_fileSize = remoteLength;
					isNew = (localLength != remoteLength && remoteModified.CompareTo(localModified) > 0);
				}
			}
			catch (Exception ex)
			{
			    Console.WriteLine(ex.Message);
			}

			return isNew;
		}

		/// <summary>
		/// Returns the obtained file size.
		/// </summary>
		public long GetFileSize()
		{
			if (_fileSize != 0)
			{
				return _fileSize;
			}

			long remoteLength;
			DateTime remoteModified;
			GetSizeAndLastModifiedHttp(out remoteLength, out remoteModified);
			_fileSize = remoteLength;
			return _fileSize;
		}

		private void GetSizeAndLastModifiedHttp(out long size, out DateTime lastMod)
		{
			size = 0;
			lastMod = DateTime.MinValue;
			try
			{
				var webRequest = WebRequest.Create(_remotePath);
				webRequest.Timeout = 16000;
				webRequest.Method = "HEAD";

				using (var webResponse = webRequest.GetResponse())
				{
					long.TryParse(webResponse.Headers["Content-Length"], out size);
					if (size < 0) { size = 0; }
					DateTime.TryParse(webResponse.Headers["Last-Modified"], out lastMod);
					webResponse.Close();
				}
			}
			catch (Exception ex)
			{
			    Console.WriteLine(ex.Message);
			}
		}

		/// <summary>
		/// Starts asynchronous file download.
		/// </summary>
		public void DownloadFile()
		{
			if (_cts != null)
			{
				return;
			}

			var subpath = Path.Combine(Path.GetDirectoryName(_localPath) ?? "", Guid.NewGuid().ToString());
			_tempFileFullPath = Path.Combine(subpath, Path.GetFileName(_localPath));

			if (!Directory.Exists(subpath))
			{
				Directory.CreateDirectory(subpath);
			}

			_cts = new CancellationTokenSource();
			_timeoutTimer.Start();
			_webClient.DownloadFileAsync(new Uri(_remotePath), _tempFileFullPath, _cts.Token);
		}

		private void TimeoutTimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
		{
			_timeoutTimer.Stop();

			if(_cts != null)
			{
				_webClient.CancelAsync();
			}
		}

		private void Completed(object sender, AsyncCompletedEventArgs e)
		{
			_timeoutTimer.Stop();

			_cts = null;

			var error = e.Error;
			if (e.Error != null)
			{
				try
				{
					if (File.Exists(_tempFileFullPath))
					{
						File.Delete(_tempFileFullPath);
					}
				}
				catch (Exception)
				{
					// ignored
				}
			}
			else
			{
				try
				{
					if (File.Exists(_localPath))
					{
						File.Delete(_localPath);
					}
					File.Move(_tempFileFullPath, _localPath);
				}
				catch (Exception ex)
				{
					error = ex;
				}
			}

			RaiseDownloadFileCompleted(e.Cancelled ? new TimeoutException() : error);
		}

		/// <summary>
		/// Invokes the ProgressChanged event.
		/// </summary>
		/// <param name="sender">Object</param>
		/// <param name="e">Download progress changed event args.</param>
		protected virtual void RaiseProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			lock (_timeoutTimerReset)
			{
				_timeoutTimer.Stop();
				_timeoutTimer.Start();
			}

			var progress = (e.BytesReceived == e.TotalBytesToReceive) ? 100.0 : (100L * e.BytesReceived) / (double)e.TotalBytesToReceive;

			var handler = ProgressChanged;
			if (handler != null)
			{
				handler(progress);
			}
		}

		/// <summary>
		/// Invokes the DownloadFileCompleted event.
		/// </summary>
		/// <param name="exception">Exception returned by a web client.</param>
		protected virtual void RaiseDownloadFileCompleted(Exception exception)
		{
			var handler = DownloadFileCompleted;
			if (handler != null)
			{
				handler(exception);
			}
		}

		#region :: Finalizer ::
		~WebClientService()
		{
			if(_timeoutTimer != null)
			{
				_timeoutTimer.Stop();
			}

			if (_cts != null)
			{
				_cts.Cancel();
			}
		}
		#endregion
	}
}
