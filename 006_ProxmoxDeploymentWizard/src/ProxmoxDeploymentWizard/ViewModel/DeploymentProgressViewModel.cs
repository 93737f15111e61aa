/*
 * Drives the deployment progress screen. StartDeployment hooks progress, task and name-lookup
 * events from the shared Cluster singleton, then awaits its Deploy call. It maps success or
 * failure onto UpdateStatus, the cluster's DeploymentState and a message box. While the run is
 * active, each progress or task event rebuilds the Servers array from the controller's parallel
 * tasks, so the per-server rows follow the engine. IsDeployProgress, ShowAbortButton and
 * AbortRequested together set the exit button's caption and enabled state.
 */
using EvveVex.SmartDeployment.Engine.Model;
using EvveVex.SmartDeployment.Extensions.Controllers;
using ProxmoxDeploymentWizard.Common;
using ProxmoxDeploymentWizard.Helper;
using ProxmoxDeploymentWizard.Model;
using ProxmoxDeploymentWizard.Properties;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Markup;

namespace ProxmoxDeploymentWizard.ViewModel
{
    public class DeploymentProgressViewModel : EvveVex.SmartDeployment.Clients.Common.WpfHelper.BindableBase
    {
        /// <summary>
        /// Must be set by the owner before StartDeployment runs or an NslookupFailure event fires,
        /// because both call Show on it.
        /// </summary>
        public ProxmoxDeploymentWizard.Helper.IMessageBoxService MessageBoxService { get; set; }

        /// <summary>
        /// Runs Initialize, so UpdateStatus is non-null, Pending and at progress 0 before any
        /// binding reads it.
        /// </summary>
        public DeploymentProgressViewModel()
        {
            Initialize();
        }

        public System.Action CloseAction { get; set; }

        public ProxmoxServer SelectedServer { get; set; }

        public ProxmoxDeploymentWizard.Common.UpdateStatus UpdateStatus { get; set; }

        private ProxmoxServer[] _servers;

        public ProxmoxServer[] Servers
        {
            get
            {
                return _servers;
            }
            set
            {
                _servers = value;
                // Only replacing the whole array notifies the view; changing an element inside the
                // array raises nothing.
                RaisePropertyChanged("Servers");
            }
        }

        /// <summary>
        /// Starts as true, but SetValues resets it to false from the constructor, so a new instance
        /// reports no deployment in progress.
        /// </summary>
        private bool _isDeployProgress = true;

        public bool IsDeployProgress
        {
            get
            {
                return _isDeployProgress;
            }
            set
            {
                // Also notifies ExitButtonCaption and ExitButtonEnabled because both are computed
                // from this flag; ShowAbortButton and AbortRequested raise no notification of
                // their own.
                _isDeployProgress = value;
                RaisePropertyChanged("IsDeployProgress");
                RaisePropertyChanged("ExitButtonCaption");
                RaisePropertyChanged("ExitButtonEnabled");
            }
        }

        /// <summary>
        /// When true, the exit button is disabled during a run and the failure dialog is not shown.
        /// </summary>
        public bool AbortRequested { get; set; }

        public bool ShowAbortButton { get; set; }

        public string ExitButtonCaption
        {
            get
            {
                // The Abort caption appears only while deploying with the abort option shown; for
                // example, deploying with ShowAbortButton false still shows Close.
                if (IsDeployProgress == true && ShowAbortButton == true)
                {
                    return ProxmoxDeploymentWizard.Properties.Resources.OptionAbort;
                }
                else
                {
                    return ProxmoxDeploymentWizard.Properties.Resources.OptionClose;
                }
            }
        }

        public bool ExitButtonEnabled
        {
            get
            {
                // Deploying with abort shown and not yet requested gives true. Deploying with
                // abort hidden or already requested gives false. Any state with IsDeployProgress
                // false gives true, so Close is usable once the run ends.
                if (IsDeployProgress == true && ShowAbortButton == true && AbortRequested == false)
                {
                    return true;
                }
                else if (IsDeployProgress == true && (ShowAbortButton == false || AbortRequested == true))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        public TemplateProgressController2 TemplateProgress
        {
            get
            {
                // Read from the Cluster singleton on every access rather than cached in this
                // class.
                return Cluster.GetInstance().TemplateProgress;
            }
        }

        /// <summary>
        /// Because this is async void, exceptions from Deploy are handled inside and callers cannot
        /// await completion; they observe the outcome through IsDeployProgress and UpdateStatus.
        /// </summary>
        public async void StartDeployment()
        {
            // Handlers are attached before Reset and Deploy so early events are not missed, and
            // detached in finally so a repeated StartDeployment does not register them twice.
            TemplateProgress.TaskChanged += DeploymentCurrentTask_TaskChanged;

            TemplateProgress.ProgressChanged += DeploymentProgressValue_ProgressChanged;

            TemplateProgress.Reset();

            // Lets the engine ask the user whether to continue after a name lookup failure, using
            // the handler's boolean answer.
            Cluster.GetInstance().NslookupFailure += DeploymentProgressViewModel_NslookupFailure;

            IsDeployProgress = true;

            UpdateStatus.Status = StepStatus.Running;

            Cluster.GetInstance().DeploymentState = DeploymentStateEnum.InProgress;

            try
            {
                await Cluster.GetInstance().Deploy();

                UpdateStatus.Status = StepStatus.Passed;

                Cluster.GetInstance().DeploymentState = DeploymentStateEnum.Finished;

                MessageBoxService.Show(ProxmoxDeploymentWizard.Properties.Resources.DeploymentCompletedDescription, ProxmoxDeploymentWizard.Properties.Resources.DeploymentCompleted, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Set here as well as in finally so the button state changes before the error
                // dialog is shown and blocks.
                IsDeployProgress = false;

                UpdateStatus.Status = StepStatus.Failed;

                UpdateStatus.Details = ex.Message;

                // Clears the task text so the failed run's last task name is not left beside the
                // error.
                UpdateStatus.CurrentTask = string.Empty;

                // A failure after the user requested an abort is recorded in UpdateStatus but
                // shows no dialog.
                if (AbortRequested == false)
                {
                    // One-shot flag: it suppresses exactly one error dialog and resets itself, so
                    // the next failure is reported normally.
                    if (Cluster.GetInstance().SkipErrorMessageOnce == true)
                    {
                        Cluster.GetInstance().SkipErrorMessageOnce = false;
                    }
                    else
                    {
                        // The extra description, after a blank line, is appended only for the
                        // DefaultUI wizard type.
                        MessageBoxService.Show(ex.Message + System.Environment.NewLine + (Wizard.GetInstance().WizardType == WizardType.DefaultUI ? System.Environment.NewLine + ProxmoxDeploymentWizard.Properties.Resources.DeploymentErrorDescription : string.Empty), ProxmoxDeploymentWizard.Properties.Resources.DeploymentError, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            finally
            {
                // Also runs on success, which is what turns the button back to Close after a
                // completed deployment.
                IsDeployProgress = false;

                TemplateProgress.TaskChanged -= DeploymentCurrentTask_TaskChanged;

                TemplateProgress.ProgressChanged -= DeploymentProgressValue_ProgressChanged;

                Cluster.GetInstance().NslookupFailure -= DeploymentProgressViewModel_NslookupFailure;
            }
        }

        private void Initialize()
        {
            // bool.Parse accepts only True or False (case-insensitive, surrounding whitespace
            // allowed) and throws FormatException otherwise, which would fail construction.
            ShowAbortButton = bool.Parse(ProxmoxDeploymentWizard.Properties.Settings.Default.ShowAbortButton);

            SetValues();
        }

        private void SetValues()
        {
            // Writes the field, not the property, so no change notifications fire during
            // construction.
            _isDeployProgress = false;

            UpdateStatus = new ProxmoxDeploymentWizard.Common.UpdateStatus
            {
                ProgressValue = 0.0,
                Status = StepStatus.Pending
            };
        }

        internal static string MaskExceptionDetails(System.Exception ex)
        {
            return ex.GetType().FullName;
        }

        private void DeploymentProgressValue_ProgressChanged(double commandprogress)
        {
            // Each progress event updates the overall value and then rebuilds every server row.
            UpdateStatus.ProgressValue = commandprogress;

            UpdateServers();
        }

        private void DeploymentCurrentTask_TaskChanged(string taskName)
        {
            UpdateStatus.CurrentTask = taskName;

            UpdateServers();
        }

        /// <summary>
        /// Returns true only when the user answers Yes. Outside DefaultUI the question text is left
        /// out, but the Yes and No buttons remain.
        /// </summary>
        private bool DeploymentProgressViewModel_NslookupFailure(EvveVex.SmartDeployment.Engine.Model.OperationAction action)
        {
            return
                MessageBoxResult.Yes ==

                MessageBoxService.Show
                (
                    $"{action.Details}.\n\n{(Wizard.GetInstance().WizardType == WizardType.DefaultUI ? ProxmoxDeploymentWizard.Properties.Resources.NslookupFailureQuestion : string.Empty)}",
                    action.Caption,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning
                );
        }

        private void UpdateServers()
        {
            // Builds a new ProxmoxServer for each parallel task from its last running or first
            // failed action, sorted by name; for example, tasks node2 and node1 become rows node1,
            // node2. A null Started time gives an empty start time.
            Servers = TemplateProgress.ParallelTasks.Select((task) =>
            {
                return new ProxmoxServer
                {
                    Name = task.Name,
                    UpdateStatus = new UpdateStatus
                    {
                        ProgressValue = task.Progress,
                        Status = FromAction(task.LastRunningOrFirstFailedAction),
                        CurrentTask = task.LastRunningOrFirstFailedAction.Caption,
                        TaskStartTime = task.LastRunningOrFirstFailedAction.Started?.ToLocalTime().ToShortTimeString() ?? string.Empty,
                        Details = task.LastRunningOrFirstFailedAction.Details
                    },
                };
            }).OrderBy(h => h.Name).ToArray();
        }

        private StepStatus FromAction(OperationAction action)
        {
            // Running maps to Running; Complete maps to Failed only for a Failed result and to
            // Passed for any other result.
            switch (action.Status)
            {
                case OperationActionStatus.Running:
                    {
                        return StepStatus.Running;
                    }
                case OperationActionStatus.Complete:
                    {
                        if (action.Result == OperationActionResult.Failed)
                        {
                            return StepStatus.Failed;
                        }
                        else
                        {
                            return StepStatus.Passed;
                        }
                    }
                case OperationActionStatus.Pending:
                default:
                    {

                        // Pending or unrecognised statuses trip an assertion in debug builds;
                        // release builds return Pending.
                        Debug.Assert(false);

                        return StepStatus.Pending;
                    }
            }
        }
    }
}
