/*
 * Keeps one shared Cluster object that carries a Proxmox guest OS deployment through the wizard.
 * Initialize must run first: it discovers the templates, selects the deployment template, and
 * creates the template controller and the progress controller that the other members read.
 * ConnectAndQueryData then stores the connection and loads the hosts. LoadXmlConfiguration and
 * Deploy run steps on the template controller, and both can ask the UI through events before they
 * retry. Status text from the template steps and from engine actions is forwarded through
 * ProgressChanged. Only the Deploy scenario is handled; any other scenario throws
 * ArgumentException.
 */
using System;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading.Tasks;
using EvveVex.SmartDeployment.Actions.GuestOs;
using EvveVex.SmartDeployment.Engine.Model;
using EvveVex.SmartDeployment.Engine.Model.Config;
using EvveVex.SmartDeployment.Engine.Model.Depot;
using EvveVex.SmartDeployment.Extensions.Controllers;
using EvveVex.SmartDeployment.Templates.Config;
using EvveVex.SmartDeployment.Templates.ProxmoxGuestOS;
using EvveVex.SmartDeployment.Templates.ProxmoxGuestOS.XmlTemplate;
using ProxmoxDeploymentWizard.Properties;
using Resources = ProxmoxDeploymentWizard.Properties.Resources;

namespace ProxmoxDeploymentWizard.Model
{
    public class Cluster
    {
        /// <summary>
        /// Carries status text from three sources: fixed messages in Deploy, engine action captions
        /// while the deployment runs, and task names while QueryData runs.
        /// </summary>
        public event ClusterProgressChangedEventHandler ProgressChanged;

        public event DeploymentStateChangedEventHandler DeploymentStateChanged;

        /// <summary>
        /// The handler's return value decides whether nslookup validation is skipped and the
        /// workflow build is retried; with no subscriber the answer counts as false.
        /// </summary>
        public event NslookupFailureHandler NslookupFailure;

        /// <summary>
        /// Raised only when the wizard type is DefaultUI; the handler's answer becomes
        /// LoadExpertPoolConfigEnabled.
        /// </summary>
        public event LoadExpertPoolConfigHandler LoadExpertPoolConfig;

        /// <summary>
        /// Chooses which controller type Initialize builds and which cast Configuration and
        /// CloneConfiguration use.
        /// </summary>
        public ProxmoxGuestOsConfigurationScenario Scenario { get; set; }

        public OperatingSystemType WinType { get; set; }
        public KnownWindowsVersion WindowsVersion { get; set; }


        /// <summary>
        /// Created lazily by GetInstance and replaced by ResetInstance.
        /// </summary>
        private static Cluster _cluster;
        private static readonly object LockThis = new object();
        private string _loggedInInfo;
        private DeploymentStateEnum _deploymentState;
        private IProxmoxGuestOsTemplateController _templateCtrl;
        private TemplateProgressController2 _templateProgress;
        private ProxmoxHostConfiguration[] _availableHosts;

        /// <summary>
        /// Throws until Initialize has assigned the controller.
        /// </summary>
        public IProxmoxGuestOsTemplateController TemplateCtrl
        {
            get
            {
                if (_templateCtrl == null)
                    throw new NullReferenceException();
                return _templateCtrl;
            }
        }

        /// <summary>
        /// Casts the controller to the deployment controller, so it is valid only after Initialize
        /// and only in the Deploy scenario.
        /// </summary>
        public IProxmoxGuestOsConfiguration Configuration
        {
            get
            {
                switch (Scenario)
                {
                    case ProxmoxGuestOsConfigurationScenario.Deploy:
                        return ((ProxmoxGuestOsDeploymentTemplateController)_templateCtrl).Configuration;
                    default:
                        throw new ArgumentException();
                }
            }
        }

        /// <summary>
        /// Works like Configuration but returns the result of Clone() as a ConfigurationBase.
        /// </summary>
        public ConfigurationBase CloneConfiguration()
        {
            switch (Scenario)
            {
                case ProxmoxGuestOsConfigurationScenario.Deploy:
                    return ((ProxmoxGuestOsDeploymentTemplateController)_templateCtrl).Configuration.Clone();
                default:
                    throw new ArgumentException();
            }
        }

        public TemplateProgressController2 TemplateProgress
        {
            get
            {
                if (_templateProgress == null)
                    throw new NullReferenceException();
                return _templateProgress;
            }
        }

        public string LoggedInInfo => _loggedInInfo;

        public ProxmoxHostConfiguration[] AvailableHosts => _availableHosts;

        /// <summary>
        /// Creates the instance only when the field is null; later calls return the same object
        /// until ResetInstance replaces it.
        /// </summary>
        public static Cluster GetInstance()
        {
            if (_cluster == null)
            {
                lock (LockThis)
                {
                    _cluster = new Cluster();
                }
            }
            return _cluster;
        }

        /// <summary>
        /// Every assignment raises DeploymentStateChanged, even when the value does not change.
        /// </summary>
        public DeploymentStateEnum DeploymentState
        {
            get => _deploymentState;
            set
            {
                _deploymentState = value;
                DeploymentStateChanged?.Invoke(_deploymentState);
            }
        }

        /// <summary>
        /// Set by HandleNslookupFailure to true when the user declines to skip the nslookup check.
        /// </summary>
        public bool SkipErrorMessageOnce { get; set; }

        /// <summary>
        /// Runs in a fixed order: discover options, pick the template ID, select it, and only then
        /// build the deployment controller. A faulted step throws with the text from
        /// ConstructMessage.
        /// </summary>
        public async Task Initialize()
        {
            var selectionCtrl = new ProxmoxTemplateSelectionController(WizardController.GetInstance().EngineController);

            var discoverResult = await selectionCtrl.DiscoverOptions();
            if (discoverResult.IsFaulted)
            {
                throw new Exception(ConstructMessage(discoverResult));
            }

            string templateId;
            switch (Scenario)
            {
                case ProxmoxGuestOsConfigurationScenario.Deploy:
                    var deploymentType = typeof(ProxmoxGuestOsDeploymentTemplate);
                    // Accepts the deployment template type or any subclass of it. First throws
                    // InvalidOperationException if no available template matches.
                    templateId = selectionCtrl.Configuration.AvailableTemplates
                        .First(m => m.Type.IsSubclassOf(deploymentType) || m.Type == deploymentType).Id;
                    break;
                default:
                    throw new ArgumentException();
            }

            // Select works on the ID stored in the selection configuration, so the ID must be set
            // before Select is called.
            selectionCtrl.Configuration.TemplateId = templateId;

            var selectResult = await selectionCtrl.Select();

            if (selectResult.IsFaulted)
            {
                throw new Exception(ConstructMessage(selectResult));
            }
            switch (Scenario)
            {
                case ProxmoxGuestOsConfigurationScenario.Deploy:
                    var templateController = new ProxmoxGuestOsDeploymentTemplateController(WizardController.GetInstance().EngineController);

                    _templateCtrl = templateController;
                    _templateProgress = new TemplateProgressController2(templateController);
                    break;

                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// The credential is null unless both username and password are given; for example, a
        /// username with a null password gives a connection with no credential.
        /// </summary>
        public async Task ConnectAndQueryData(string ssyAddress, SecureString ssyPassword, string address, string username = null, SecureString password = null)
        {
            var credential = username == null || password == null ? null : new NetworkCredential(username, password);

            var connectionData = new StorableConnectionData
            {
                Host = address,
                Credential = credential
            };

            // Reads Configuration, which requires Initialize to have run with the Deploy scenario.
            Configuration.ClusterConnection = connectionData;
            await QueryData();
            // Set only after QueryData succeeds, so a failed query leaves the previous text in
            // place.
            _loggedInInfo = string.Format(Resources.MainLoggedInInfo, username, address);
        }

        /// <summary>
        /// Subscribes before Reset so that every task name is forwarded. The finally block
        /// unsubscribes even on failure, so handlers do not pile up over repeated calls.
        /// </summary>
        private async Task QueryData()
        {
            TemplateProgress.TaskChanged += Cluster_TaskChanged;
            TemplateProgress.Reset();
            try
            {
                var queryDataResult = await _templateCtrl.QueryData();
                if (queryDataResult.IsFaulted)
                {
                    throw new Exception(ConstructMessage(queryDataResult));
                }
            }
            finally
            {
                TemplateProgress.TaskChanged -= Cluster_TaskChanged;
            }

            // Stays null when Hypervisors is null. Cast throws if any hypervisor is not a
            // ProxmoxHostConfiguration.
            _availableHosts = Configuration.Hypervisors?.Cast<ProxmoxHostConfiguration>().ToArray();
        }

        public async Task LoadXmlConfiguration(string fileName)
        {
            Configuration.XmlConfigurationPath = fileName;
            // Outside DefaultUI the flag starts true, so the loop makes one attempt and throws if
            // it fails.
            Configuration.ExpertPoolConfigPopupShown = Wizard.GetInstance().WizardType != WizardType.DefaultUI;

            // In DefaultUI, a first load that fails with only a BuildConfiguration failure asks
            // the user, sets the flag, and loads again. On that second pass the flag is true, so
            // another failure throws. Any other failure leaves the flag false and throws at once.
            while (true)
            {
                var loadXmlConfigurationResult = await _templateCtrl.LoadXmlConfiguration();

                if (Configuration.ExpertPoolConfigPopupShown)
                {
                    if (loadXmlConfigurationResult.IsFaulted)
                    {
                        throw new Exception(ConstructMessage(loadXmlConfigurationResult));
                    }

                    break;
                }

                if (!loadXmlConfigurationResult.IsFaulted)
                {
                    break;
                }

                HandleLoadExpertPoolConfig(loadXmlConfigurationResult);

                if (!Configuration.ExpertPoolConfigPopupShown)
                {
                    throw new Exception(ConstructMessage(loadXmlConfigurationResult));
                }
            }
        }

        /// <summary>
        /// First builds the workflow, retrying as long as the only failure is the nslookup check
        /// and the user chooses to skip it. It then runs the deployment with engine action events
        /// forwarded as progress.
        /// </summary>
        public async Task Deploy()
        {
            RaiseProgressChanged("Build deployment workflow.");

            bool handleNslookupFailure;

            do
            {
                handleNslookupFailure = false;

                // Reset CommandTaskController's execution history to avoid
                // a multiple-execution assertion.
                _templateProgress.Reset();

                var buildWorkflowResult = await GetInstance().TemplateCtrl.BuildWorkflow();

                if (buildWorkflowResult.IsFaulted)
                {
                    // A true result means SkipNslookupValidation is now set, so the next loop pass
                    // builds the workflow again without that check.
                    handleNslookupFailure = HandleNslookupFailure(buildWorkflowResult);

                    if (!handleNslookupFailure)
                    {
                        throw new Exception(ConstructMessage(buildWorkflowResult));
                    }
                }
            } while (handleNslookupFailure);

            RaiseProgressChanged("Deploying...");

            // Subscribes only for the duration of the deploy step; the finally block detaches both
            // handlers even when the deployment fails.
            WizardController.GetInstance().EngineController.ActionStarting += ClusterDeploy_ActionStarting;
            WizardController.GetInstance().EngineController.ActionCompleted += ClusterDeploy_ActionCompleted;

            // Reset CommandTaskController's execution history to avoid
            // a multiple-execution assertion.
            _templateProgress.Reset();

            try
            {
                var deployResult = await GetInstance().TemplateCtrl.Deploy();

                if (deployResult.IsFaulted)
                {
                    throw new Exception(ConstructMessage(deployResult));
                }
            }
            finally
            {
                WizardController.GetInstance().EngineController.ActionStarting -= ClusterDeploy_ActionStarting;
                WizardController.GetInstance().EngineController.ActionCompleted -= ClusterDeploy_ActionCompleted;
            }
        }

        private void ClusterDeploy_ActionCompleted(EvveVex.SmartDeployment.Engine.Common.Collections.NTree<EvveVex.SmartDeployment.Engine.Model.Action> action, OperationActionResult result)
        {
            // Sends an empty status so that the finished action's caption is cleared.
            RaiseProgressChanged("");
        }

        private void ClusterDeploy_ActionStarting(EvveVex.SmartDeployment.Engine.Common.Collections.NTree<EvveVex.SmartDeployment.Engine.Model.Action> action)
        {
            RaiseProgressChanged(action.Data.Caption);
        }

        private void Cluster_TaskChanged(string taskName)
        {
            RaiseProgressChanged(taskName);
        }

        protected virtual void RaiseProgressChanged(string status)
        {
            ProgressChanged?.Invoke(status);
        }

        /// <summary>
        /// Replaces the instance with a new one, so the scenario, controllers, data and event
        /// subscribers held by the old instance are not carried over.
        /// </summary>
        public static void ResetInstance()
        {
            lock (LockThis)
            {
                _cluster = new Cluster();
            }
        }


        /// <summary>
        /// Builds one bullet line per failed action, joined with newlines; when no action failed
        /// the result is an empty string.
        /// </summary>
        private string ConstructMessage(StepRunResult result)
        {
            var messages = result
                .Actions.Where(a => a.Result == OperationActionResult.Fail)
                .Select(a =>
                {
                    // Uses the detail text only when it is non-empty and of type Text; otherwise
                    // it uses the result name. Example: caption "Copy" with text "Disk full.."
                    // gives "• Copy: Disk full." because trailing dots are trimmed and one dot is
                    // added.
                    var m = !string.IsNullOrEmpty(a.Details?.Text) && a.Details.Type == ActionDetailsType.Text ? a.Details.Text : a.Result.ToString();
                    return "• " + a.Caption + ": " + m.TrimEnd('.') + ".";
                });

            return string.Join("\n", messages);
        }

        /// <summary>
        /// Returns true only when exactly one action failed, that action is named NslookupVmNames,
        /// and the handler answered true. Any other failure mix returns false, and the caller
        /// throws.
        /// </summary>
        private bool HandleNslookupFailure(StepRunResult result)
        {
            var failedActions = result.Actions.Where(a => a.Result == OperationActionResult.Fail).ToArray();

            // if it was not failing at NsLookupAction, it is some other problem
            if (failedActions.Length == 1 && "NslookupVmNames".Equals(failedActions[0].Name))
            {
                // ask user how to proceed
                var answer = NslookupFailure != null && NslookupFailure(failedActions[0]);
                // suppress nslookup test if user says so 
                Configuration.SkipNslookupValidation = answer;
                // inhibit error message on 'Next' button if user wants to retry with fixed dns
                SkipErrorMessageOnce = !answer;
                // try again
                return answer;
            }

            return false;
        }

        /// <summary>
        /// Acts only when exactly one action failed and it is named BuildConfiguration. In that
        /// case it marks the popup as shown, so the caller's loop retries at most once.
        /// </summary>
        private void HandleLoadExpertPoolConfig(StepRunResult result)
        {
            var failedActions = result.Actions.Where(a => a.Result == OperationActionResult.Fail).ToArray();

            // if it was not failing at BuildConfigurationAction, it is some other problem
            if (failedActions.Length == 1 && "BuildConfiguration".Equals(failedActions[0].Name))
            {
                if (Wizard.GetInstance().WizardType == WizardType.DefaultUI)
                {
                    // ask user how to proceed
                    var answer = LoadExpertPoolConfig != null && LoadExpertPoolConfig(failedActions[0]);

                    // set load  ExpertPoolConfigEnabled 
                    Configuration.LoadExpertPoolConfigEnabled = answer;
                }

                // set flag to avoid ask user again
                Configuration.ExpertPoolConfigPopupShown = true;
            }
        }
    }
}
