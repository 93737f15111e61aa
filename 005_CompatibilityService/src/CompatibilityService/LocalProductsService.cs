using System.Collections.Generic;

using EvveVex.SmartDeployment.Versioning.Products.Local;
using EvveVex.SmartDeployment.Versioning.Products.Local.InstallShield;
using EvveVex.SmartDeployment.Versioning.Products.Local.MSI;

namespace EvveVex.SmartDeployment.Versioning
{
	/// <summary>
	/// Provides registry information for the local compatibility products.
	/// </summary>
	public static class LocalProductsService
	{
		/// <summary>
		/// List of compatibility products for this machine.
		/// </summary>
		private static List<LocalProduct> _productsCatalog;

		/// <summary>
		/// Returns a List of installed compatibility products.
		/// </summary>
		/// <returns>IEnumerable of compatibility products</returns>
		public static IEnumerable<LocalProduct> GetLocalProducts()
		{
			// The catalog is built once, on first use. ClearCache does not reset it; it only drops
			// the shared uninstall list.
			if (_productsCatalog == null)
			{
				InitProductsCatalog();
			}

			var localProducts = new List<LocalProduct>();
			foreach (var product in _productsCatalog)
			{
				// LoadProductInfo returns null when no uninstall entry matches, so only installed
				// products are returned. The same catalog instances come back on every call, with
				// their properties refreshed.
				if (product.LoadProductInfo() != null)
				{
					localProducts.Add(product);
				}
			}

			return localProducts;
		}

		/// <summary>
		/// Clears local products and service caches.
		/// </summary>
		public static void ClearCache()
		{
			LocalProduct.ClearCache();
		}

		#region :: Private Methods ::

		/// <summary>
		/// Initializes a list of compatibility products.
		/// </summary>
		private static void InitProductsCatalog()
		{
			// This order sets the order of the returned list.
			_productsCatalog = new List<LocalProduct>
				{
					new DimHProduct(), // Dim H
					new DimVProduct(), // Dim V
					new TinProduct(),  // Tin
					new SDWProduct(),  // SDW
					new UDXProduct(),  // UDX
				};
		}

		#endregion
	}
}
