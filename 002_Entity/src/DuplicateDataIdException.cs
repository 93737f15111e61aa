/*
 * Thrown by DataRepository.Load when more than one entity matches the requested id.
 */
namespace EvveVex.SmartDeployment.Common {
    public class DuplicateDataIdException : DeploymentException {
        public DuplicateDataIdException() {
        }

        public DuplicateDataIdException(string message)
            : base(message) {
        }
    }
}
