/*
 * Bindable, validated model of one Linux bridge: its ids, a name checked by the indexer, and an
 * observable set of chosen physical adapters shown as one summary string. The collection hook
 * keeps that summary in step as adapters are added or removed.
 */
using EvveVex.SmartDeployment.Clients.Common.WpfHelper;
using EvveVex.SmartDeployment.Engine.Common.Validation;
using EvveVex.SmartDeployment.Extensions;
using ProxmoxDeploymentWizard.Model;
using ProxmoxDeploymentWizard.Properties;
using ProxmoxDeploymentWizard.ViewModel.Template;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace ProxmoxDeploymentWizard.ViewModel
{
    public class LinuxBridgeViewModel : BindableBaseDataValidation
    {
        public string Id { get; set; }

        public string InventoryId { get; set; }
        
        private string _name;
        public string Name
        {
            get { return _name; }
            // Raises the error change along with the property change, so the bound view reruns the
            // name check on every edit.
            set { _name = value; RaisePropertyChanged(nameof(Name)); RaiseErrorChanged(); }
        }

        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Returns an empty string when the value is valid. The checks run in order: blank, more
        /// than 10 characters, first character not a letter, then any character that is not a
        /// letter, digit or underscore. "vmbr0" passes, "0br" fails the first-letter check and
        /// "my-br" fails the last check.
        /// </summary>
        public override string this[string propertyName]
        {
            get
            {
                if (propertyName == nameof(Name))
                {
                    if (string.IsNullOrWhiteSpace(_name))
                        return Resources.NetworkConfiglBridgeNameEmpty;

                    if (_name.Length > 10)
                        return Resources.NetworkConfiglBridgeNameLength;

                    if (!char.IsLetter(_name[0]))
                        return Resources.NetworkConfiglBridgeFirstLetter;

                    foreach (var ch in _name)
                    {
                        if (!(char.IsLetterOrDigit(ch) || ch == '_'))
                            return Resources.NetworkConfiglBridgeInvalidName;
                    }
                        
                }

                return string.Empty;
            }
        }

        private ObservableCollection<PhysicalAdapterViewModel> _selectedAdapters { get; set; }

        public ObservableCollection<PhysicalAdapterViewModel> SelectedAdapters
        {
            get { return _selectedAdapters; }
            // Unhooks the old collection before swapping in the new one and hooks the new one
            // after. Without this, an old collection would keep refreshing the summary, and a new
            // one would not refresh it at all.
            set
            {
                if(_selectedAdapters != null)
                {
                    _selectedAdapters.CollectionChanged -= SelectedAdapters_CollectionChanged;
                }
                _selectedAdapters = value;
                RaisePropertyChanged(nameof(SelectedAdapters));
                RaisePropertyChanged(nameof(SelectedAdaptersDisplay));
                if (_selectedAdapters != null)
                {
                    _selectedAdapters.CollectionChanged += SelectedAdapters_CollectionChanged;
                }
            }
        }

        private void SelectedAdapters_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(SelectedAdaptersDisplay));
        }

        public string SelectedAdaptersDisplay
        {
            get
            {
                if (SelectedAdapters != null && SelectedAdapters.Count > 0)
                {
                    return string.Join(" ", SelectedAdapters.Select(a => a.Name));
                }
                // Placeholder text for when no adapters are chosen or the collection is null.
                return "Select adapters";
            }
        }

        /// <summary>
        /// Orders by Name with the culture-sensitive string comparison. A null argument throws
        /// ArgumentOutOfRangeException, and a null Name on this instance throws
        /// NullReferenceException.
        /// </summary>
        public int CompareTo(LinuxBridgeViewModel other)
        {
            if (other != null)
            {
                return this.Name.CompareTo(other.Name);
            }
            throw new ArgumentOutOfRangeException("other");
        }
        
    }
}
