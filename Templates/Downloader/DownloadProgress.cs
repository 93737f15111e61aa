namespace EvveVex.SmartDeployment.Extensions.Downloader
{
	/// <summary>
	/// The progress of a file download.
	/// </summary>
	public class DownloadProgress
	{
		/// <summary>
		/// The progress in percent (0 to 100).
		/// </summary>
		public double Progress { get; set; }

		/// <summary>
		/// The number of bytes received so far.
		/// </summary>
		public long BytesReceived { get; set; }

		/// <summary>
		/// The number of bytes of the whole file.
		/// </summary>
		public long TotalBytesToReceive { get; set; }
	}
}
