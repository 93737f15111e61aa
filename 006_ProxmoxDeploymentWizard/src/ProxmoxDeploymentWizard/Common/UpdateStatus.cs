using EvveVex.SmartDeployment.Clients.Common.WpfHelper;

namespace ProxmoxDeploymentWizard.Common
{
    /// <summary>
    /// The progress of a deployment, or of one server in it, as the progress window shows it.
    /// </summary>
    public class UpdateStatus : BindableBase
    {
        private double _progressValue;
        private StepStatus _status;
        private string _currentTask;
        private string _details;
        private string _taskStartTime;

        public double ProgressValue
        {
            get => _progressValue;
            set { _progressValue = value; RaisePropertyChanged(); }
        }

        public StepStatus Status
        {
            get => _status;
            set { _status = value; RaisePropertyChanged(); }
        }

        public string CurrentTask
        {
            get => _currentTask;
            set { _currentTask = value; RaisePropertyChanged(); }
        }

        public string Details
        {
            get => _details;
            set { _details = value; RaisePropertyChanged(); }
        }

        public string TaskStartTime
        {
            get => _taskStartTime;
            set { _taskStartTime = value; RaisePropertyChanged(); }
        }
    }
}
