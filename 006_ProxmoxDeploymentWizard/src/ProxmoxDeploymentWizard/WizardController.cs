/*
 * Holds one process-wide controller that builds and starts the deployment engine, and turns wizard
 * page identifiers into modal WPF windows. The constructor wires a ProxmoxTemplateDepot into a
 * WinEngine and wraps that in an EngineController, which it starts at once; App startup calls
 * GetInstance early, so engine start-up runs before any page is shown. ShowPage and ShowPageAsync
 * both go through SelectWindow, which builds a new window on every call and sets its owner and
 * data context. The two methods differ only in whether the caller blocks or awaits until the
 * dialog closes.
 */
using EvveVex.SmartDeployment.Engine.Model.Depot;
using EvveVex.SmartDeployment.Engine.Workflow;
using EvveVex.SmartDeployment.Extensions.Controllers;
using EvveVex.SmartDeployment.Extensions.Depot;
using ProxmoxDeploymentWizard.View;
using ProxmoxDeploymentWizard.View.Template;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace ProxmoxDeploymentWizard
{
    public class WizardController
    {
        /// <summary>
        /// Creates the controller on the first call and returns that stored instance on later
        /// calls, until ResetInstance replaces it.
        /// </summary>
        public static WizardController GetInstance()
        {
            if (_wizard == null)
            {
                lock (LockThis)
                {
                    _wizard = new WizardController();
                }
            }
            return _wizard;
        }

        /// <summary>
        /// Creates a new instance of WizardController. This is for testing purposes only.
        /// </summary>
        public static void ResetInstance()
        {
            // Builds a new instance under the lock, so it constructs and starts its own
            // EngineController.
            lock (LockThis)
            {
                _wizard = new WizardController();
            }
        }

        /// <summary>
        /// Private, so instances come only from GetInstance or ResetInstance. Each object depends
        /// on the one before it, so the depot, engine and controller must be created in this order.
        /// </summary>
        private WizardController()
        {
            var templateDepot = new ProxmoxTemplateDepot();
            var winEngine = new WinEngine(templateDepot);
            _engineController = new EngineController(winEngine);
            // Because Start runs during construction, any exception it throws escapes GetInstance;
            // App's startup handler catches it, logs it and exits with -1.
            _engineController.Start();
        }

        public EngineController EngineController => _engineController;

        /// <summary>
        /// Blocks until the dialog closes and returns its DialogResult: true, false, or null.
        /// </summary>
        public bool? ShowPage(Window owner, WizardPage page, object dataContext = null)
        {
            return SelectWindow(owner, page, dataContext).ShowDialog();
        }

        /// <summary>
        /// ShowDialogAsync queues ShowDialog on the window's dispatcher, so this method returns to
        /// its caller before the dialog opens and resumes once it closes.
        /// </summary>
        public async Task<bool?> ShowPageAsync(Window owner, WizardPage page, object dataContext = null)
        {
            return await SelectWindow(owner, page, dataContext).ShowDialogAsync();
        }

        /// <summary>
        /// Login, About, Deployment and Download windows ignore dataContext; every other page binds
        /// to a model and requires one.
        /// </summary>
        private static Window SelectWindow(Window owner, WizardPage page, object dataContext)
        {
            Window window;
            switch (page)
            {
                case WizardPage.LoginWindow:
                    window = new LoginWindow();
                    break;
                case WizardPage.AboutWindow:
                    window = new AboutWindow();
                    break;
                case WizardPage.VmConfigurationWindow:
                    // The null check runs before any window is created, so a missing model throws
                    // without leaving a half-built dialog.
                    if (dataContext == null)
                        throw new ArgumentNullException(nameof(dataContext));
                    window = new VmConfigurationWindow { DataContext = dataContext };
                    break;
                case WizardPage.HostConfigurationWindow:
                    if (dataContext == null)
                        throw new ArgumentNullException(nameof(dataContext));
                    window = new HostConfigurationWindow { DataContext = dataContext };
                    break;
                case WizardPage.NetworkConfigurationWindow:
                    if (dataContext == null)
                        throw new ArgumentNullException(nameof(dataContext));
                    window = new NetworkConfigurationWindow { DataContext = dataContext };
                    break;
                case WizardPage.PoolConfigurationWindow:
                    if (dataContext == null)
                        throw new ArgumentNullException(nameof(dataContext));
                    window = new PoolConfigurationWindow { DataContext = dataContext };
                    break;
                case WizardPage.DeploymentWindow:
                    window = new DeploymentProgressWindow();
                    break;
                case WizardPage.SelectionWindow:
                    if (dataContext == null)
                        throw new ArgumentNullException(nameof(dataContext));
                    window = new SelectionWindow { DataContext = dataContext };
                    break;
                case WizardPage.SelectWinVersionWindow:
                    if (dataContext == null)
                        throw new ArgumentNullException(nameof(dataContext));
                    window = new SelectWinVersionWindow { DataContext = dataContext };
                    break;
                case WizardPage.DownloadWindow:
                    window = new DownloadWindow();
                    break;
                default:
                    // Any WizardPage value not listed above throws here, so a new page also needs
                    // its own case.
                    throw new ArgumentOutOfRangeException(nameof(page), page, null);
            }
            // Assigning Owner ties the dialog to the calling window; a null owner leaves it
            // unowned.
            window.Owner = owner;
            return window;
        }

        /// <summary>
        /// Guards the assignments to _wizard in GetInstance and ResetInstance.
        /// </summary>
        private static readonly object LockThis = new object();
        private static WizardController _wizard;
        
        /// <summary>
        /// Assigned once in the constructor and exposed read-only through EngineController.
        /// </summary>
        private readonly EngineController _engineController;
    }
}
