/*
 * Runs one AbstractCommand off the calling thread with a BackgroundWorker and signals its observer
 * when it ends. Callers set the command with SetCommand, then call handleAction, which returns 0
 * without waiting for the command to finish. RunThread executes the command on the worker and
 * passes the command's observer on as the result. OnThreadCompleted then reinitialises
 * WelletraSystem and calls notifyComplete on that observer through IProgress.
 */
using WelletraController;
using LibNotifier;
using System;
using System.ComponentModel;
using System.Diagnostics;
namespace WelletraController
{
    public class CController
    {
        AbstractCommand command = null;
        IProgress notifyProgress = null;

        public void SetCommand(AbstractCommand cmd)
        {
            command = cmd;
        }

        public void SetNotifyProgress(IProgress aProgress)
        {
            notifyProgress = aProgress;
        }

        public Int32 handleAction()
        {
            return ExecuteAsynchronousCommand();
        }

        /// <summary>
        /// Always returns 0, so the command's own result (0 or -1) never reaches the caller.
        /// </summary>
        private Int32 ExecuteAsynchronousCommand()
        {
            try
            {
                // Hook up the appropriate events.
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler(RunThread);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnThreadCompleted);
                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
            }
            return 0;
        }

        private void RunThread(object sender, DoWorkEventArgs e)
        {
            try
            {
                // With no command set, the result stays null and completion only reinitialises
                // WelletraSystem.
                if (command != null)
                {
                    // The observer is read before Execute, so completion goes to the observer the
                    // command held when it started.
                    IObserver observer = command.observer;
                    command.Execute();
                    e.Result = observer;
                }
            }
            catch (Exception error)
            {
                throw error;
            }
        }

        private void OnThreadCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Pick up all completed events
            Debug.WriteLine("Background thread completed event");
            // WelletraSystem is reinitialised after every command, whether it succeeded or not.
            WelletraSystem.Instance().Initialize();
            // Completion is signalled only when the worker raised no exception and produced an
            // observer, with notifyComplete given a null argument.
            if (e.Error == null && e.Result != null && e.Result is IObserver)
            {
                IObserver observer = (IObserver)e.Result;

                IProgress progress = observer as IProgress;
                progress.notifyComplete(null);
            }
        }
    }
}
