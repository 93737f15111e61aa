using System;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace EvveVex.SmartDeployment.Versioning.Products.Remote
{
	/// <summary>
	/// Defines the markup for a compatibility product from the remote storage.
	/// </summary>
    [XmlType("Product")]
    public class RemoteProduct
    {
		/// <summary>
		/// Product ID.
		/// </summary>
		[XmlElement("Id")]
		public string Id { get; set; }

		/// <summary>
		/// Product display name.
		/// </summary>
		[XmlElement("DisplayName")]
		public string DisplayName { get; set; }

		/// <summary>
		/// Latest product version number.
		/// </summary>
		[XmlElement("LatestVersionNumber")]
		public string LatestVersionNumber { get; set; }

		/// <summary>
		/// Available versions of compatibility product.
		/// </summary>
		[XmlArray("Versions")]
		[XmlArrayItem("ProductVersion")]
		public RemoteProductVersion[] Versions { get; set; }
	}

	/// <summary>
	/// Defines the markup for a product version from the remote storage.
	/// </summary>
	[XmlType("ProductVersion")]
    public class RemoteProductVersion
    {
		/// <summary>
		/// Product version number.
		/// </summary>
		[XmlElement("Number")]
		public string Number { get; set; }

		/// <summary>
		/// Remote download url.
		/// </summary>
		[XmlElement("AbsoluteURL")]
		public string AbsoluteURL { get; set; }

		/// <summary>
		/// Version creation date.
		/// </summary>
		[XmlElement("CreationDate")]
		public DateTime CreationDate { get; set; }

		/// <summary>
		/// File content size.
		/// </summary>
		[XmlElement("Bytes")]
		public long? Bytes { get; set; }

		/// <summary>
		/// File hash sum to check than products is equal.
		/// </summary>
		[XmlElement("Hashsum")]
		public string HashSum { get; set; }

		/// <summary>
		/// Compatibility software file name.
		/// </summary>
		[XmlElement("FileName")]
		public string FileName { get; set; }
    }
}
