using System;
using System.ComponentModel;
using System.Linq;

namespace EvveVex.SmartDeployment.Clients.Common.WpfHelper
{
    /// <summary>
    /// Base class of the view models that validate their fields: the bound views show the message of each property.
    /// </summary>
    public abstract class BindableBaseDataValidation : BindableBase, IDataErrorInfo
    {
        /// <summary>
        /// Occurs when the validation state may have changed.
        /// </summary>
        public event Action ErrorChanged;

        /// <summary>
        /// Gets the validation message of the given property, or an empty string when it is valid.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        public virtual string this[string propertyName] => string.Empty;

        /// <summary>
        /// Gets the validation messages of all properties, one a line; empty when the object is valid.
        /// </summary>
        public string Error => string.Join(Environment.NewLine, GetType().GetProperties()
            .Where(p => p.GetIndexParameters().Length == 0 && p.Name != nameof(Error))
            .Select(p => this[p.Name])
            .Where(message => !string.IsNullOrEmpty(message)));

        /// <summary>
        /// Raises <see cref="ErrorChanged"/>.
        /// </summary>
        protected void RaiseErrorChanged()
        {
            ErrorChanged?.Invoke();
        }
    }
}
