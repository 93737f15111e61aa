/*
 * Builds one view model per available Proxmox host from the shared cluster configuration. Each
 * host view model lists that host's VM and ISO storages, and the user picks at most one VM target
 * and one ISO target per host through the add and remove methods. SetValues fills Hosts, and the
 * add and remove methods change a host's targets and then raise change notifications for the
 * filtered VMtargetHosts and ISOtargetHosts lists. SaveConfiguration maps hosts that have both
 * targets back onto hypervisor objects in the configuration, and SetParameters turns each
 * configured hypervisor that has both targets into one storage parameter.
 */
using System;
using System.Collections.Generic;
using EvveVex.Integrations.Common.Models.Infrastructure;
using EvveVex.SmartDeployment.Engine.Common.Validation;
using EvveVex.SmartDeployment.Templates.ProxmoxGuestOS;
using ProxmoxDeploymentWizard.Model;
using ProxmoxDeploymentWizard.Properties;
using ProxmoxDeploymentWizard.ViewModel.Template;
using System.Linq;
using EvveVex.SmartDeployment.Templates.ProxmoxGuestOS.XmlTemplate;
using EvveVex.SmartDeployment.Extensions;

namespace ProxmoxDeploymentWizard.ViewModel
{
    public class HostConfigurationSectionViewModel : ConfigurationSectionViewModel
    {
        public HostConfigurationSectionViewModel()
            : base(WizardPage.HostConfigurationWindow, Resources.HostConfigDisplayName)
        {
            InitializeBase();
        }

        /// <summary>
        /// Stays null until SetValues runs, so the two filtered properties below return null before
        /// then.
        /// </summary>
        public HostViewModel[] Hosts { get; private set; }
        /// <summary>
        /// Recomputed on every read, so a bound view only sees a change when the add or remove
        /// methods raise a notification for this name.
        /// </summary>
        public HostViewModel[] VMtargetHosts
        {
            get
            {
                return this.Hosts?.Where(h => h.TargetVMStorageDevice != null).ToArray();
            }
        }

        public HostViewModel[] ISOtargetHosts
        {
            get
            {
                return this.Hosts?.Where(h => h.TargetISOStorageDevice != null).ToArray();
            }
        }
        
        public StorageDeviceViewModel SelectedVMStorage { get; set; }
        public StorageDeviceViewModel SelectedISOStorage { get; set; }

        public HostViewModel SelectedTargetVMStorage { get; set; }
        public HostViewModel SelectedTargetISOStorage { get; set; }

        /// <summary>
        /// Clears the target of the host selected in the target list; the host stays in Hosts and
        /// only drops out of the filtered list.
        /// </summary>
        public void VMStorageRemove()
        {
            if(SelectedTargetVMStorage != null)
            {
                SelectedTargetVMStorage.TargetVMStorageDevice = null;
                RaisePropertyChanged("VMtargetHosts");
            }
        }

        /// <summary>
        /// Each storage view model knows its owning host, so the target lands on the right host. If
        /// that host already has a VM target, the call does nothing, and the old target must be
        /// removed first.
        /// </summary>
        public void VMStorageAdd()
        {
            if(SelectedVMStorage != null) 
            {
                var Host = SelectedVMStorage.Host;
                if (Host.TargetVMStorageDevice == null) 
                {
                    Host.TargetVMStorageDevice = SelectedVMStorage;
                    RaisePropertyChanged("VMtargetHosts");
                }
            }
        }

        public void ISOStorageRemove()
        {
            if(SelectedTargetISOStorage != null)
            {
                SelectedTargetISOStorage.TargetISOStorageDevice = null;
                RaisePropertyChanged("ISOtargetHosts");
            }
        }

        /// <summary>
        /// Works like VMStorageAdd but for the ISO target, and it also does nothing if the host
        /// already has one.
        /// </summary>
        public void ISOStorageAdd()
        {
            if(SelectedISOStorage != null) 
            {
                var Host = SelectedISOStorage.Host;
                if (Host.TargetISOStorageDevice == null) 
                {        
                    Host.TargetISOStorageDevice = SelectedISOStorage;
                    RaisePropertyChanged("ISOtargetHosts");
                }
            }
        }
        
        /// <summary>
        /// Each list only has to be non-empty, not cover the same host. For example, host A with
        /// only a VM target and host B with only an ISO target passes this check, yet
        /// SaveConfiguration writes neither host, because it keeps only hosts that have both.
        /// </summary>
        protected override bool ValidateFields(object obj)
        {
            return VMtargetHosts != null && ISOtargetHosts != null && VMtargetHosts.Length > 0 && ISOtargetHosts.Length > 0;
        }

        /// <summary>
        /// Keeps only the validation results named "Hypervisors" or "AvailableStorage", so problems
        /// in other sections don't block this page.
        /// </summary>
        protected override IEnumerable<ValidationResult> ValidateSection(IProxmoxGuestOsConfiguration config)
        {
            var TagsToMach = new[] { "Hypervisors", "AvailableStorage" };
            return config.Validate().Where(r => TagsToMach.Contains(r.Name));
        }

        protected override void ApplyChanges()
        {
            // The base step runs first; after it the application settings are persisted with
            // Settings.Default.Save.
            base.ApplyChanges();

            Settings.Default.Save();
        }

        protected override void SaveConfiguration(IProxmoxGuestOsConfiguration config)
        {

            var envconfig = Cluster.GetInstance().Configuration;
            var availableHosts = Cluster.GetInstance().AvailableHosts;

            // Hosts missing either target are skipped. Hosts with both are matched by their Name
            // against the hypervisor Id.
            var hosts = this.Hosts.Where(h => h.TargetISOStorageDevice != null && h.TargetVMStorageDevice != null).Select(target =>
            {
                // Looks first in the configured hypervisors and then in the available hosts,
                // comparing case-insensitively. If neither matches, the element returned for this
                // target is null.
                var host = envconfig.Hypervisors?.FirstOrDefault(h => h.Id.Equals(target.Name, StringComparison.OrdinalIgnoreCase)) ?? availableHosts?.FirstOrDefault(h => h.Id.Equals(target.Name, StringComparison.OrdinalIgnoreCase));

                if(host != null)
                {
                    //Add the VM Storage Device to the host
                    var StorageDevice = envconfig.VMStorages.FirstOrDefault(vm => vm.HypervisorId == target.Name && vm.Name == target.TargetVMStorageDevice?.Name);
                    // The storage lookup compares HypervisorId and Name exactly, with case, unlike
                    // the host lookup. A found storage is turned into a new drive object built
                    // from its size fields.
                    if(StorageDevice != null) 
                    {
                        host.TargetVMStorageDevice = new VMDiskStorageDrive(StorageDevice.HypervisorId, StorageDevice.Name)
                        {
                            Name = StorageDevice.Name,
                            AvailableSize = StorageDevice.AvailableSize,
                            TotalSize = StorageDevice.TotalSize,
                            UsedSize = StorageDevice.UsedSize
                        };
                    }
                    else
                    {
                        // Clears any earlier target on the hypervisor object when the selected
                        // name no longer matches a listed VM storage.
                        host.TargetVMStorageDevice = null;
                    }

                    //Add the ISO Storage Device to the host
                    var ISOStorageDevice = envconfig.ISOStorages.FirstOrDefault(iso => iso.HypervisorId == target.Name && iso.Name == target.TargetISOStorageDevice?.Name);
                    if(ISOStorageDevice != null) 
                    {
                        host.TargetISOStorageDevice = new ISODiskStorageDrive(ISOStorageDevice.HypervisorId, ISOStorageDevice.Name)
                        {
                            Name = ISOStorageDevice.Name,
                            AvailableSize = ISOStorageDevice.AvailableSize,
                            TotalSize = ISOStorageDevice.TotalSize,
                            UsedSize = ISOStorageDevice.UsedSize
                        };
                    }
                    else
                    {
                        // Same clearing rule for the ISO target.
                        host.TargetISOStorageDevice = null;
                    }
                }
                return host;
            }).ToArray();

            // Replaces the whole hypervisor list, so hypervisors not selected here are no longer
            // in config.Hypervisors.
            config.Hypervisors = hosts;
        }
        
        /// <summary>
        /// Rebuilds Hosts from scratch on each call, so any unsaved choices made through the add
        /// and remove methods are lost.
        /// </summary>
        protected override void SetValues()
        {
            var viewModels = new List<HostViewModel>();

            var envconfig = Cluster.GetInstance().Configuration;
            var availableHosts = Cluster.GetInstance().AvailableHosts;

            if (availableHosts != null)
            {
                foreach (var hypervisor in availableHosts)
                {
                    // Matches configured hypervisors by Name, and with duplicates the first one
                    // wins.
                    var selectedhypervisor = envconfig.Hypervisors.FirstOrDefault(h => h.Name == hypervisor.Name);
                    var viewModel = new HostViewModel
                    {
                        Name = hypervisor.Name,
                    };

                    // A saved target is restored only when both the available host and the
                    // configured hypervisor have one. Otherwise the view model's target keeps the
                    // value it was constructed with.
                    if((hypervisor.TargetVMStorageDevice != null) && (selectedhypervisor != null))
                    {
                        if(selectedhypervisor.TargetVMStorageDevice != null)
                        {
                            viewModel.TargetVMStorageDevice = new StorageDeviceViewModel { Host = viewModel, Name = selectedhypervisor.TargetVMStorageDevice.Name };
                        }
                        else
                        {
                            viewModel.TargetVMStorageDevice = null;
                        }
                    }

                    if((hypervisor.TargetISOStorageDevice != null) && (selectedhypervisor != null))
                    {
                        if(selectedhypervisor.TargetISOStorageDevice != null)
                        {
                            viewModel.TargetISOStorageDevice = new StorageDeviceViewModel { Host = viewModel, Name = selectedhypervisor.TargetISOStorageDevice.Name };
                        }
                        else
                        {
                            viewModel.TargetISOStorageDevice = null;
                        }
                    }

                    // Each device list holds only the storages whose HypervisorId equals this
                    // host's name, sorted by name. Every entry points back to this view model,
                    // which the add methods rely on.
                    viewModel.VMStorageDevices = envconfig.VMStorages.Where(d => d.HypervisorId == hypervisor.Name).OrderBy(d => d.Name).Select(d => new StorageDeviceViewModel { Host = viewModel, Name = d.Name }).ToArray();
                    viewModel.ISOStorageDevices = envconfig.ISOStorages.Where(d => d.HypervisorId == hypervisor.Name).OrderBy(d => d.Name).Select(d => new StorageDeviceViewModel { Host = viewModel, Name = d.Name }).ToArray();

                    viewModels.Add(viewModel);
                }
            }
            // If AvailableHosts is null, Hosts becomes an empty array rather than null.
            Hosts = viewModels.OrderBy(h => h.Name).ToArray();
        }

        /// <summary>
        /// Reads the cluster configuration rather than the section's config argument. It emits one
        /// parameter per hypervisor that has both targets, formatted from a resource template with
        /// the host name, the VM storage name and the ISO storage name.
        /// </summary>
        protected override void SetParameters()
        {
            var parms = new List<ConfigParameter>();

            var envconfig = Cluster.GetInstance().Configuration;

            foreach (var hypervisor in envconfig.Hypervisors)
            {
                if((hypervisor.TargetISOStorageDevice != null) && (hypervisor.TargetVMStorageDevice != null)) 
                {
                    var _value = string.Format(Resources.StorageConfigParamValue, hypervisor.Name, hypervisor.TargetVMStorageDevice.Name, hypervisor.TargetISOStorageDevice.Name);

                    var parm = new ConfigParameter(Resources.StorageConfigParamName, _value);
                    parms.Add(parm);
                }
                
            }

            this.Parameters = parms.ToArray();
        }
    }
}
