/*
 * Collects the servers reported for a remote machine and marks the result Ok when all of them
 * share one product type that appears in ProductTypes, ignoring case.
 */
using System;
using System.Linq;
using EvveVex.SmartDeployment.Common;
using EvveVex.SmartDeployment.Common.Entity;
using EvveVex.SmartDeployment.Common.Logging;

namespace EvveVex.SmartDeployment.Actions.Validation
{
    public class ExecutiveProductResult : CollectDataResult
    {
    }

    public class ExecutiveProductPrerequisite : ExecutivePrerequisite<ExecutiveProductResult>
    {
        public string[] ProductTypes { get; set; }

        public override bool ValidateParameters()
        {
            var res = base.ValidateParameters();

            try
            {
                // A null list, an empty list and blank entries are all rejected, since Execute
                // compares every entry.
                if (ProductTypes == null || ProductTypes.Length == 0 || ProductTypes.Any(string.IsNullOrWhiteSpace))
                {
                    throw new ActionParameterException("Parameter: ProductTypes");
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return res;
        }

        public override ExecutiveProductResult Execute()
        {
            var res = base.Execute() ?? new ExecutiveProductResult();

            try
            {
                var collectDataPrerequisite = new CollectDataPrerequisite()
                        {
                                ComputerName = this.ComputerName,
                                Credential = this.Credential
                        };

                var collectData = collectDataPrerequisite.Execute();
                // The servers are passed through whatever State ends up being.
                res.Servers = collectData.Servers;


                foreach(var productType in ProductTypes)
                {
                    // All is true for an empty server list, so no servers gives Ok on the first
                    // type. Example: servers of types A and A with ProductTypes B, A fails on B
                    // and matches on A, giving Ok. Servers of types A and B match no single type,
                    // and State is left unchanged.
                    if(collectData.Servers.All(s => productType.Equals(s.ProductType,StringComparison.OrdinalIgnoreCase)))
                    {
                        res.State = ResultState.Ok;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DeploymentLog.Write(ex);
                throw;
            }

            return res;
        }
    }
}
