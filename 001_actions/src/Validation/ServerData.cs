/*
 * Plain data holder for one server's id, host name and product build, name and type.
 */
using System;

namespace EvveVex.SmartDeployment.Actions.Validation
{
 public class ServerData
 {
  public String Id { get; set; }

  public String HostName { get; set; }

  public String ProductBuild { get; set; }

  public String ProductName { get; set; }

  public String ProductType { get; set; }
 }
}
