/*
 * Defines the base for workflow commands: Execute starts the work and returns, and progress, step
 * changes and failures come back through the StepChanged and Error events, which InstallerManager
 * subscribes before calling Execute.
 */
using System;
using System.Threading.Tasks;
using Zenleren.BraraRio.Installer.Library.Core;
using Zenleren.BraraRio.Installer.Library.Support;

namespace Zenleren.BraraRio.Installer.Library.Commands
{
    public class WorkFlowStepEventArgs : EventArgs
    {
        public WorkFlowStepEventArgs(WorkFlowStep step, object data)
        {
            Step = step;
            Data = data;
        }

        public WorkFlowStep Step { get; private set; }

        /// <summary>
        /// DownloadCommand puts its long[] progress triple here; InstallerManager treats any long[]
        /// as progress rather than a step change.
        /// </summary>
        public object Data { get; private set; }
    }

    public class InstallerErrorEventArgs : EventArgs
    {
        public InstallerErrorEventArgs(InstallerError error)
        {
            Error = error;
        }

        public InstallerError Error { get; private set; }
    }

    /// <summary>
    /// A step of the workflow that runs on its own task and reports through events.
    /// </summary>
    internal abstract class AbstractCommand
    {
        protected Logger logger = Logger.GetInstance();

        protected InstallerConfiguration configuration;

        protected Task asyncTask;

        public event EventHandler<WorkFlowStepEventArgs> StepChanged;

        public event EventHandler<InstallerErrorEventArgs> Error;

        protected AbstractCommand(InstallerConfiguration installerConfiguration)
        {
            configuration = installerConfiguration;
        }

        public abstract bool Execute();

        public abstract void Cancel();

        protected void OnStepChangedHandler(WorkFlowStepEventArgs e)
        {
            // With no subscribers nothing is called; handlers run on the thread raising the event,
            // such as the command's task.
            StepChanged?.Invoke(this, e);
        }

        protected void OnErrorHandler(InstallerErrorEventArgs e)
        {
            Error?.Invoke(this, e);
        }
    }
}
