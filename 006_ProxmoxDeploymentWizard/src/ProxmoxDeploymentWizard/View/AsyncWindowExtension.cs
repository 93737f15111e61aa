using System;
using System.Threading.Tasks;
using System.Windows;

namespace ProxmoxDeploymentWizard
{
    public static class AsyncWindowExtension
    {
        /// <summary>
        /// Returns before the dialog is shown; the task completes with the ShowDialog result once
        /// the window closes.
        /// </summary>
        public static Task<bool?> ShowDialogAsync(this Window self)
        {
            if (self == null)
                throw new ArgumentNullException(nameof(self));
            //Prepare the TaskCompletionSource<bool?> that will allow notifying task completion
            var completion = new TaskCompletionSource<bool?>();
            //Shows the dialog window by BeginInvoke, so that 
            //after starting the async operation, the caller will be able to continue
            self.Dispatcher.BeginInvoke(new Action(delegate
            {
                // Runs later on the window's dispatcher thread, where ShowDialog blocks in a
                // nested message loop until the window closes.
                completion.SetResult(self.ShowDialog());
            }));
            //returns the task, that will be completed when the dialog is closed
            return completion.Task;
        }
    }
}
