/*
 * Result of a product lookup, holding the detected version and install location.
 */
using EvveVex.SmartDeployment.Common.Entity;
using System;

namespace EvveVex.SmartDeployment.Actions.Validation
{
 public class ProductResult : ManagementPrerequisiteResult
 {
  public Version DetectedVersion { get; set; }

  public String InstallLocation { get; set; }
 }
}
