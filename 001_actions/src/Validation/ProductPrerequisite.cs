/*
 * Looks up an installed product by its MSI upgrade code through the management proxy on
 * ComputerName. A found product fills DetectedVersion and InstallLocation and marks the result
 * Successful; a missing product leaves those unset, and any error is logged then rethrown.
 */
using EvveVex.Integrations.Common.Management;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;
using EvveVex.SmartDeployment.Common.Management;
using System;

namespace EvveVex.SmartDeployment.Actions.Validation
{
 public class ProductPrerequisite : ManagementPrerequisite<ProductResult>
 {
  public Guid MsiPackageUpgradeCode { get; set; }

  public override ProductResult Execute()
  {
   var result = base.Execute() ?? new ProductResult();

   try
   {
    var product = ManagementProxy.Connect(ComputerName, Credential).FindUninstallProduct(MsiPackageUpgradeCode);

    if (product != null)
    {
     result.DetectedVersion = product.GetVersion();
     result.InstallLocation = product.InstallLocation;
     result.State = ResultState.Successful;
    }
   }
   catch (Exception e)
   {
    DeploymentLog.Write(e);
    throw;
   }

   return result;
  }
 }
}
