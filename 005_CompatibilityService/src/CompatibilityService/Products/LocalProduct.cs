using System;
using System.Collections.Generic;

using Microsoft.Win32;
using System.IO;

using EvveVex.Integrations.Common.Management;

namespace EvveVex.SmartDeployment.Versioning.Products.Local
{
	/// <summary>
	/// Defines the markup for a local compatibility product.
	/// </summary>
	public abstract class LocalProduct
	{
		/// <summary>
		/// A list of all products installed on local machine.
		/// </summary>
		protected static List<UninstallProduct> _allProducts;

		/// <summary>
		/// Returns product name.
		/// </summary>
		public abstract string ProductName { get; }

		/// <summary>
		/// Returns main product file name.
		/// </summary>
		public abstract string ProductMainFile { get; }

		/// <summary>
		/// Returns product code.
		/// </summary>
		public abstract string ProductCode { get; }

		/// <summary>
		/// Returns product upgrade code.
		/// </summary>
		public abstract string UpgradeCode { get; }

		/// <summary>
		/// Returns product version.
		/// </summary>
		public abstract string Version { get; }

		/// <summary>
		/// Compatibility installed software display name.
		/// </summary>
		public string ProductDisplayName { get; set; }

		/// <summary>
		/// Compatibility installed software installation path.
		/// </summary>
		public string InstallPath { get; set; }

		/// <summary>
		/// Compatibility installed software hash sum to check than products is equal.
		/// </summary>
		public string HashSum { get; set; }

		/// <summary>
		/// Compatibility installed software full launcher path.
		/// </summary>
		public string LauncherPath { get; set; }

		#region :: Private Methods ::

		/// <summary>
		/// Tries to return local compatibility software.
		/// </summary>
		/// <returns>UninstallProduct.</returns>
		protected abstract UninstallProduct GetProduct();
		#endregion

		/// <summary>
		/// Tries to return a local compatibility product is installed.
		/// </summary>
		/// <returns>EvveVex.SmartDeployment.Versioning.Products.Local.LocalProduct</returns>
		public LocalProduct LoadProductInfo()
		{
			var hostService = new HostService();

			// The list is static and shared by every subclass. The first product to load fills it,
			// and the others reuse it until ClearCache.
			if (_allProducts == null)
			{
				_allProducts = new List<UninstallProduct>(hostService.GetUninstallProducts());
			}

			// This must run after the list is filled, since every override searches _allProducts.
			var product = GetProduct();
			if (product == null)
			{
				return null;
			}

			// The results are written onto this catalog instance, which is then returned.
			ProductDisplayName = product.DisplayName;
			InstallPath = product.InstallLocation;
			// For example, an install location of C:\Apps and a main file of
			// SDW\SmartDeploymentWizard.exe give C:\Apps\SDW\SmartDeploymentWizard.exe.
			LauncherPath = Path.Combine(InstallPath, ProductMainFile);
			HashSum = IOService.GetMd5Cheksum(LauncherPath);

			return this;
		}

		/// <summary>
		/// Clears chached local products data.
		/// </summary>
		public static void ClearCache()
		{
			// The next LoadProductInfo re-reads the uninstall entries from HostService.
			_allProducts = null;
		}
	}
}
