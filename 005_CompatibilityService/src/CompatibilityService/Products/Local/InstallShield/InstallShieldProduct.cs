using System;
using System.IO;
using System.Linq;

using EvveVex.Integrations.Common.Management;

using Microsoft.Win32;

namespace EvveVex.SmartDeployment.Versioning.Products.Local.InstallShield
{
	/// <summary>
	/// Defines the markup for a local InstallShield software.
	/// </summary>
	public abstract class InstallShieldProduct : LocalProduct
	{
		/// <summary>
		/// Returns product upgrade code.
		/// </summary>
		public override string UpgradeCode => string.Empty;

		/// <summary>
		/// Returns product version.
		/// </summary>
		public override string Version => Registry.GetValue(Path.Combine(Registry.LocalMachine.ToString(), CustomRegistryPath), "ProductBuild", string.Empty) as string;

		/// <summary>
		/// Returns product custom registry path.
		/// </summary>
		public abstract string CustomRegistryPath { get; }

		#region :: Private Methods ::

		/// <summary>
		/// Tries to return local compatibility software.
		/// </summary>
		/// <returns>UninstallProduct.</returns>
		protected override UninstallProduct GetProduct()
		{
			// Unlike MSI products, these are matched by product code, because UpgradeCode is empty
			// for every InstallShield product. Version does not come from the matched entry. It is
			// the ProductBuild value under HKLM plus CustomRegistryPath. DimH and SDW share the
			// same CustomRegistryPath, so both report the same ProductBuild value.
			UninstallProduct product = null;

			// _allProducts must already be loaded, so call this only through LoadProductInfo. The
			// comparison ignores case in the invariant culture, so braces and hex digits must
			// match the entry's product code exactly, apart from case. If several entries carry
			// the same code, the first one in the list wins.
			product = _allProducts.FirstOrDefault(x => x.ProductCode.Equals(ProductCode, StringComparison.InvariantCultureIgnoreCase));
			// Null here tells LoadProductInfo that the product is not installed.
			return product;
		}
		#endregion
	}

	/// <summary>
	/// Defines the markup for a local DimH InstallShield software.
	/// </summary>
	public class DimHProduct : InstallShieldProduct
	{
		/// <summary>
		/// Default software name.
		/// </summary>
		public const string DimHName = "WizardDimh";

		/// <summary>
		/// Known InstallShield Product Code.
		/// </summary>
		public const string DimHProductCode = "{B84F3AB4-087F-4394-B520-908D45D08677}";

		/// <summary>
		/// Known InstallShield Custom Registry Path.
		/// </summary>
		public const string DimHCustomRegistryEntry = @"SOFTWARE\EvveVex\SmartDeployment";

		/// <summary>
		/// Default launcher file name.
		/// </summary>
		public const string MainFile = @"HDW\EvveVex.SmartDeployment.HypervWizard.exe";

		/// <summary>
		/// Returns product custom registry path.
		/// </summary>
		public override string CustomRegistryPath => DimHCustomRegistryEntry;

		/// <summary>
		/// Returns product name.
		/// </summary>
		public override string ProductName => DimHName;

		/// <summary>
		/// Returns main product file name.
		/// </summary>
		public override string ProductMainFile => MainFile;

		/// <summary>
		/// Returns product code.
		/// </summary>
		public override string ProductCode => DimHProductCode;
	}

	/// <summary>
	/// Defines the markup for a local DimV InstallShield software.
	/// </summary>
	public class DimVProduct : InstallShieldProduct
	{
		/// <summary>
		/// Default software name.
		/// </summary>
		public const string DimVName = "vSphere";

		/// <summary>
		/// Known InstallShield Product Code.
		/// </summary>
		public const string DimVProductCode = "{32E3C87C-23E7-48DF-9E7A-B996906A281D}";

		/// <summary>
		/// Known InstallShield Custom Registry Path.
		/// </summary>
		public const string DimVCustomRegistryEntry = @"SOFTWARE\EvveVex\vSphere";

		/// <summary>
		/// Default launcher file name.
		/// </summary>
		public const string MainFile = "DcsvSphereWizard.exe";

		/// <summary>
		/// Returns product custom registry path.
		/// </summary>
		public override string CustomRegistryPath => DimVCustomRegistryEntry;

		/// <summary>
		/// Returns product name.
		/// </summary>
		public override string ProductName => DimVName;

		/// <summary>
		/// Returns main product file name.
		/// </summary>
		public override string ProductMainFile => MainFile;

		/// <summary>
		/// Returns product code.
		/// </summary>
		public override string ProductCode => DimVProductCode;
	}

	/// <summary>
	/// Defines the markup for a local SDW InstallShield software.
	/// </summary>
	public class SDWProduct : InstallShieldProduct
	{
		/// <summary>
		/// Default software name.
		/// </summary>
		public const string SDWName = "SDW";

		/// <summary>
		/// Known InstallShield Product Code.
		/// </summary>
		public const string SDWProductCode = "{6C168C28-7F4B-4207-A9BF-5CE94D7F91E7}";

		/// <summary>
		/// Known InstallShield Custom Registry Path.
		/// </summary>
		public const string SDWCustomRegistryEntry = @"SOFTWARE\EvveVex\SmartDeployment";

		/// <summary>
		/// Default launcher file name.
		/// </summary>
		public const string MainFile = @"SDW\SmartDeploymentWizard.exe";

		/// <summary>
		/// Returns product custom registry path.
		/// </summary>
		public override string CustomRegistryPath => SDWCustomRegistryEntry;

		/// <summary>
		/// Returns product name.
		/// </summary>
		public override string ProductName => SDWName;

		/// <summary>
		/// Returns main product file name.
		/// </summary>
		public override string ProductMainFile => MainFile;

		/// <summary>
		/// Returns product code.
		/// </summary>
		public override string ProductCode => SDWProductCode;
	}
}
