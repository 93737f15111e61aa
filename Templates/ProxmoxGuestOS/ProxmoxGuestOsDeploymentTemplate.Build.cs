using System.Linq;
using EvveVex.SmartDeployment.Engine.Model;

namespace EvveVex.SmartDeployment.Templates.ProxmoxGuestOS
{
    public partial class ProxmoxGuestOsDeploymentTemplate
    {
        #region BuildWorkflow

        private const string BuildMeta =
            "\tBuild|Title=Build the deployment workflow\n" +
            "\t\tValidateConfiguration|Title=Validate the configuration|Validation\n" +
            "\t\tBuildConfiguration|Title=Build the deployment workflow|NoRetry=True|Installation\n";

        private const string BuildMap = "@BuildWorkflow\nBuild^(ValidateConfiguration,BuildConfiguration)\n";

        private void SetBuildMethods()
        {
            SetMethod("Build^ValidateConfiguration", ValidateConfiguration);
            SetMethod("Build^BuildConfiguration", parent => OperationActionResult.Passed);
        }

        private OperationActionResult ValidateConfiguration(OperationAction parent)
        {
            var errors = Configuration.Validate().Select(r => r.Message).ToArray();
            if (errors.Length == 0)
                return OperationActionResult.Passed;
            parent.Details = string.Join(" ", errors);
            return OperationActionResult.Failed;
        }

        #endregion
    }
}
