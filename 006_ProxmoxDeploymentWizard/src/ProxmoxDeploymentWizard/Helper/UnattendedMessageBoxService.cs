/*
 * Replaces interactive message boxes: each message is written to the log and the process then
 * exits. The two-argument Show exits with code -1 and the four-argument Show with code 0. Yes/No
 * questions are answered Yes without exiting when SuppressQuestion is set.
 */
using System;

namespace ProxmoxDeploymentWizard.Helper
{
    using System.Windows;
    using EvveVex.SmartDeployment.Engine.Common;

    public class UnattendedMessageBoxService : IMessageBoxService
    {
        public UnattendedMessageBoxService(bool suppressQuestion)
        {
            this.SuppressQuestion = suppressQuestion;
        }

        public bool SuppressQuestion { get; private set; }

        public MessageBoxResult Show(string message, string caption)
        {
            Log.Write($"{caption}: {message}");
            Environment.Exit(-1);
            return MessageBoxResult.OK;
        }

        public MessageBoxResult Show(string message, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            // Other button sets, such as OK or OKCancel, still log and exit even when
            // SuppressQuestion is true.
            if ((button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel) && this.SuppressQuestion)
            {
                return MessageBoxResult.Yes;
            }

            Log.Write($"{caption}: {message}");

            Environment.Exit(0);
            return MessageBoxResult.OK;
        }
    }
}
