/*
 * Holds one validation finding: a name, a message and a severity. The severity defaults to Error
 * when the two-argument constructor is used.
 */
namespace EvveVex.SmartDeployment.Engine.Common.Validation {
  public class ValidationResult {
    public enum IssueSeverity {
      Information,
      Warning,
      Error
    }

    public string Name;
    public string Message;
    public IssueSeverity Severity;

    public ValidationResult(string name, string message) {
      Name = name;
      Message = message;
      Severity = IssueSeverity.Error;
    }

    public ValidationResult(string name, string message, IssueSeverity severity) {
      Name = name;
      Message = message;
      Severity = severity;
    }
  }
}
