/*
 * Contract for objects that report a sequence of ValidationResult items.
 */
namespace EvveVex.SmartDeployment.Engine.Common.Validation
{
	using System.Collections.Generic;

	public interface IWithValidation
	{
		IEnumerable<ValidationResult> Validate();
	}
}
