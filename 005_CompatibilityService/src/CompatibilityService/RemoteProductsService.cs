using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

using EvveVex.SmartDeployment.Versioning.Downloader;
using EvveVex.SmartDeployment.Versioning.Products.Remote;

namespace EvveVex.SmartDeployment.Versioning
{
	/// <summary>
	/// Provides remote information for the local compatibility products.
	/// </summary>
	public static class RemoteProductsService
	{
		/// <summary>
		/// Remote file storage address.
		/// </summary>
		private static string VersioningDocUrl { get; set; }

		/// <summary>
		/// List of compatibility products in remote storage.
		/// </summary>
		private static List<RemoteProduct> _products;

		#region :: Private Methods ::

		/// <summary>
		/// Inits compatibility products in remote storage.
		/// </summary>
		private static void Connect()
		{
			if (string.IsNullOrEmpty(VersioningDocUrl))
			{
				throw new Exception("Versioning file url is not set.");
			}

			// The document root must be an array of Product elements.
			var serializer = new XmlSerializer(typeof(RemoteProduct[]));

			using (var reader = new XmlTextReader(VersioningDocUrl))
			{
				// With DTD processing prohibited, a document that contains a DTD fails to load
				// rather than being processed.
				reader.DtdProcessing = DtdProcessing.Prohibit;
				_products = (serializer.Deserialize(reader) as RemoteProduct[]).ToList();
			}

			foreach (var product in _products)
			{
				// When the document omits LatestVersionNumber, it is taken from the highest entry
				// in Versions. Version.Parse compares numerically, so 1.10 beats 1.9. A Number
				// that does not parse throws and aborts the load.
				if (product.LatestVersionNumber == null
					&& product.Versions != null)
				{
					product.LatestVersionNumber = product.Versions.Max(x => Version.Parse(x.Number)).ToString();
				}
			}
		}

		#endregion

		/// <summary>
		/// Returns list of compatibility products from remote storage.
		/// </summary>
		/// <returns>List of compatibility products.</returns>
		public static IEnumerable<RemoteProduct> GetProducts(string documentUrl)
		{
			if (string.IsNullOrEmpty(documentUrl))
			{
				throw new Exception("Versioning doc url is empty.");
			}

			// After the first load, results are cached. Later calls with a different URL still
			// return the first document's products until ClearCache.
			VersioningDocUrl = documentUrl;

			if (_products == null)
			{
				Connect();
			}
			return _products;
		}

		/// <summary>
		/// Returns product downloader.
		/// </summary>
		/// <param name="url">Product url.</param>
		/// <param name="savePath">The path where to save the file</param>
		/// <returns>IDownloadService</returns>
		public static IDownloadService GetProductDownloader(string url, string savePath)
		{
			return new WebClientService(url, savePath);
		}

		/// <summary>
		/// Clears chached remote products data.
		/// </summary>
		public static void ClearCache()
		{
			_products = null;
		}
	}
}
