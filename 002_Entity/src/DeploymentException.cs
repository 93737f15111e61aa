/*
 * Common base for the deployment exceptions in this namespace, carrying only an optional message.
 */
using System;

namespace EvveVex.SmartDeployment.Common
{
    public class DeploymentException : Exception
    {
        public DeploymentException()
        {
        }

        public DeploymentException(string message) : base(message)
        {
        }
    }
}
