/*
 * Models one selectable OS version for a wizard page: a name, a description and two independent
 * groups of checkable items (edition options and OS types), each item carrying an integer id. The
 * constructor builds fresh items from the arrays it is given and checks the first item of each
 * group. SelectedOption and SelectedOSType read back the single checked id of their group and
 * throw when none or several are checked. CheckValidity reads both ids and rejects one combination
 * with a warning box.
 */
using System;
using System.Linq;
using System.Windows;


namespace ProxmoxDeploymentWizard.ViewModel
{
    public class SelectWinOptionViewModel
    {
        public SelectWinOptionViewModel(int optionId, string displayName)
        {
            OptionId = optionId;
            DisplayName = displayName;
        }

        public int OptionId { get; }

        public string DisplayName { get; }

        public bool IsChecked { get; set; }
    }

    public class SelectWinVersionViewModel
    {
        public SelectWinVersionViewModel(string displayName, string description, SelectWinOptionViewModel[] options, SelectWinOptionViewModel[] types)
        {
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            // At least two edition options are required, so an array with zero or one element is
            // rejected here.
            if (options.Length <= 1)
            {
                throw new ArgumentException(null, nameof(options));
            }

            DisplayName = displayName;
            Description = description;
            // New item instances are built from the given ones, so toggling IsChecked in this view
            // model never changes the caller's objects, and the copies start unchecked.
            OStype = types.Select(o => new SelectWinOptionViewModel(o.OptionId, o.DisplayName)).ToArray();
            // The first type is checked by default, so SelectedOSType has exactly one checked item
            // until the UI changes it.
            OStype[0].IsChecked = true;
            Options = options.Select(o => new SelectWinOptionViewModel(o.OptionId, o.DisplayName)).ToArray();
            Options[0].IsChecked = true;
        }

        public string DisplayName { get; }

        public string Description { get; }

        public SelectWinOptionViewModel[] OStype { get; }

        public SelectWinOptionViewModel[] Options { get; }

        public int SelectedOption
        {
            get
            {
                // Nothing in the item stops several items from being checked, so the getter itself
                // enforces that exactly one item is checked.
                var o = Options.Where(x => x.IsChecked).ToArray();

                if (o.Length == 0)
                {
                    throw new Exception("No_Selected_Option");
                }

                if (o.Length > 1)
                {
                    throw new Exception("Multi_Selected_Option");
                }

                return o[0].OptionId;
            }
        }

        public int SelectedOSType
        {
            get
            {
                var o = OStype.Where(x => x.IsChecked).ToArray();

                if (o.Length == 0)
                {
                    throw new Exception("No_Selected_Option");
                }

                if (o.Length > 1)
                {
                    throw new Exception("Multi_Selected_Option");
                }

                return o[0].OptionId;
            }
        }

        public bool CheckValidity()
        {
            // Either property read can throw if its group has no checked item or more than one,
            // before any combination is tested.
            var edition = this.SelectedOption;
            var product = this.SelectedOSType;

            // Only edition id 0 together with type id 1 is rejected: the user sees an exclamation
            // box and gets false. Every other pair returns true.
            if (edition == 0 && product == 1)
            {
                MessageBox.Show(Properties.Resources.Server2016NotSupported, "Selection Alert", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            return true;
        }
    }
}
