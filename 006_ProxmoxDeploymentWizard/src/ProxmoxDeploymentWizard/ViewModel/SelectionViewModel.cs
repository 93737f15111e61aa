using System;
using System.Linq;

namespace ProxmoxDeploymentWizard.ViewModel
{
    /// <summary>
    /// One option of a <see cref="SelectionViewModel"/>.
    /// </summary>
    public class SelectionOptionViewModel
    {
        public SelectionOptionViewModel(int optionId, string displayName)
        {
            OptionId = optionId;
            DisplayName = displayName;
        }

        public int OptionId { get; }

        public string DisplayName { get; }

        public bool IsChecked { get; set; }
    }

    /// <summary>
    /// View model of a window where the user picks one of several options.
    /// </summary>
    public class SelectionViewModel
    {
        public SelectionViewModel(string displayName, string description, SelectionOptionViewModel[] options)
        {
            if (options == null || options.Length == 0)
            {
                throw new ArgumentException(null, nameof(options));
            }

            DisplayName = displayName;
            Description = description;
            Options = options;
            Options[0].IsChecked = true;
        }

        public string DisplayName { get; }

        public string Description { get; }

        public SelectionOptionViewModel[] Options { get; }

        /// <summary>
        /// Gets the id of the checked option.
        /// </summary>
        public int SelectedOption => Options.Single(x => x.IsChecked).OptionId;
    }
}
