using System;
using System.Linq;

using EvveVex.Integrations.Common.Management;

namespace EvveVex.SmartDeployment.Versioning.Products.Local.MSI
{
	/// <summary>
	/// Defines the markup for a local MSI software.
	/// </summary>
	public abstract class MSIProduct : LocalProduct
	{
		/// <summary>
		/// Returns product code.
		/// </summary>
		public override string ProductCode => string.Empty;

		/// <summary>
		/// Returns product version.
		/// </summary>
		public override string Version => GetProduct().GetVersion().ToString();

		#region :: Private Methods ::

		/// <summary>
		/// Tries to return local compatibility software.
		/// </summary>
		/// <returns>UninstallProduct.</returns>
		protected override UninstallProduct GetProduct()
		{
			// ProductCode is empty for every MSI product, so matching goes by upgrade code.
			// Version calls this method again, so it also needs _allProducts loaded.
			UninstallProduct product = null;

			// The comparison ignores case, so the constants may be written in upper case, as Tin
			// is, or lower case, as UDX is. Braces, however, must match the form that
			// UpgradeCode.ToString() produces.
			product = _allProducts.FirstOrDefault(x => x.UpgradeCode.ToString().Equals(UpgradeCode, StringComparison.InvariantCultureIgnoreCase));
			return product;
		}
		#endregion
	}

	/// <summary>
	/// Defines the markup for a local Tin MSI software.
	/// </summary>
	public class TinProduct : MSIProduct
	{
		/// <summary>
		/// Default software name.
		/// </summary>
		public const string TinName = "Tin";

		/// <summary>
		/// Default upgrade code.
		/// </summary>
		public const string TinUpgradeCode = "D138E8AA-9283-407C-8DFD-5843E910892F";

		/// <summary>
		/// Default launcher file name.
		/// </summary>
		public const string MainFile = "EvveVex.SmartDeployment.TinWizard.exe";

		/// <summary>
		/// Returns product name.
		/// </summary>
		public override string ProductName => TinName;

		/// <summary>
		/// Returns main product file name.
		/// </summary>
		public override string ProductMainFile => MainFile;

		/// <summary>
		/// Returns product upgrade code.
		/// </summary>
		public override string UpgradeCode => TinUpgradeCode;
	}

	/// <summary>
	/// Defines the markup for a local UDX MSI software.
	/// </summary>
	public class UDXProduct : MSIProduct
	{
		/// <summary>
		/// Default software name.
		/// </summary>
		public const string UDXName = "UDX";

		/// <summary>
		/// Default upgrade code.
		/// </summary>
		public const string UDXUpgradeCode = "e08fa2ee-aaed-456f-86f2-c7dcef45ec22";

		/// <summary>
		/// Default launcher file name.
		/// </summary>
		public const string MainFile = "EvveVex.SmartDeployment.Launcher.exe";

		/// <summary>
		/// Returns product name.
		/// </summary>
		public override string ProductName => UDXName;

		/// <summary>
		/// Returns main product file name.
		/// </summary>
		public override string ProductMainFile => MainFile;

		/// <summary>
		/// Returns product upgrade code.
		/// </summary>
		public override string UpgradeCode => UDXUpgradeCode;
	}
}
