/*
 * Bindable model of one physical network adapter whose Name and InventoryId both raise change
 * notifications when set. CompareTo orders adapters by Name using the culture-sensitive string
 * comparison and throws ArgumentOutOfRangeException for a null argument.
 */
using EvveVex.SmartDeployment.Clients.Common.WpfHelper;
using EvveVex.SmartDeployment.Engine.Common.Validation;
using EvveVex.SmartDeployment.Extensions;
using ProxmoxDeploymentWizard.Model;
using ProxmoxDeploymentWizard.Properties;
using ProxmoxDeploymentWizard.ViewModel.Template;
using System;

namespace ProxmoxDeploymentWizard.ViewModel
{
    public class PhysicalAdapterViewModel : BindableBase
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; RaisePropertyChanged(nameof(Name)); }
        }
        /// <summary>
        /// Backing field for InventoryId despite its shorter name.
        /// </summary>
        private string _id;
        public string InventoryId
        {
            get { return _id; }
            set { _id = value; RaisePropertyChanged(nameof(InventoryId)); }
        }

        public int CompareTo(PhysicalAdapterViewModel other)
        {
            if(other != null) 
            {
                return this.Name.CompareTo(other.Name);
            }
            throw new ArgumentOutOfRangeException("other");
        }
    }
}
