namespace ProxmoxDeploymentWizard.ViewModel.Template
{
    /// <summary>
    /// One value of a configuration section as the main window lists it.
    /// </summary>
    public class ConfigParameter
    {
        /// <summary>
        /// Initializes a new parameter.
        /// </summary>
        /// <param name="name">The name shown.</param>
        /// <param name="value">The value shown.</param>
        public ConfigParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Gets the name shown.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the value shown.
        /// </summary>
        public object Value { get; }
    }
}
