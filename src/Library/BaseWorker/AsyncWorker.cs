using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using PELDEBEX.Library.FormLibrary.Dialog;

namespace PELDEBEX.Library.BaseWorker
{
    /// <summary>
    /// Runs _Run on a background thread, then _RunAfter, either reporting through the worker's
    /// events (BeginRun) or behind a progress dialog, rethrowing a failure (Run).
    /// </summary>
    public abstract class AsyncWorker<TParam, TResult>
    {
        public delegate void WorkerCompletedDelegate(object sender, bool ifSuccessful, TResult ret);
        public delegate void WorkerExceptionDelegate(object sender, Exception ex);
        public delegate void WorkerProgressDelegate(object sender, long current, long total, string message);

        /// <summary>
        /// Whether the run reports its progress.
        /// </summary>
        protected bool m_ifRaiseProgress;
        /// <summary>
        /// The UI the run shows its dialogs on: Run's progress dialog, or BeginRun's owner.
        /// </summary>
        protected Control m_owner;
        private frmProgress m_progress;
        private volatile bool m_cancelled;
        private int m_running;
        private int m_generation;

        public event WorkerCompletedDelegate WorkerCompleted;
        public event WorkerExceptionDelegate WorkerException;
        public event WorkerProgressDelegate WorkerProgress;

        public bool InProgress
        {
            get { return m_running > 0; }
        }

        protected bool IsCancelled
        {
            get { return m_cancelled; }
        }

        protected abstract TResult _Run(TParam param);

        /// <summary>
        /// Runs after _Run, on the owner's thread when there is an owner.
        /// </summary>
        protected virtual TResult _RunAfter(TResult result)
        {
            return result;
        }

        protected virtual void OnCancel()
        {
        }

        public void Cancel()
        {
            m_cancelled = true;
            OnCancel();
        }

        public void BeginRun(TParam param, bool ifRaiseProgress, bool ifCanCancel)
        {
            BeginRun(param, ifRaiseProgress, ifCanCancel, null);
        }

        /// <summary>
        /// Runs in the background. A run started again before it ends supersedes it: the earlier
        /// run's _RunAfter and completion are dropped. ifCanCancel only matters to Run's dialog.
        /// </summary>
        public void BeginRun(TParam param, bool ifRaiseProgress, bool ifCanCancel, Control owner)
        {
            int generation = Start(ifRaiseProgress, owner);
            ThreadPool.QueueUserWorkItem(delegate
            {
                TResult result = default(TResult);
                bool ifSuccessful = false, ifCurrent = true;
                try
                {
                    result = _Run(param);
                    OnUI(() =>
                    {
                        ifCurrent = generation == m_generation;
                        if (ifCurrent) result = _RunAfter(result);
                        return result;
                    });
                    ifSuccessful = !m_cancelled;
                }
                catch (Exception ex)
                {
                    if (WorkerException != null) WorkerException(this, ex);
                }
                finally
                {
                    Interlocked.Decrement(ref m_running);
                }
                if (ifCurrent && WorkerCompleted != null) WorkerCompleted(this, ifSuccessful, result);
            });
        }

        /// <summary>
        /// Runs in the background while a progress dialog on the owner shows the progress, then
        /// runs _RunAfter on the UI thread. A failure is rethrown; a cancelled run ends quietly.
        /// </summary>
        public void Run(TParam param, bool ifRaiseProgress, bool ifCanCancel, Control owner)
        {
            TResult result = default(TResult);
            Exception error = null;
            using (frmProgress dialog = new frmProgress(ifCanCancel))
            {
                Start(ifRaiseProgress, dialog);
                m_progress = dialog;
                dialog.CancelClicked += delegate { Cancel(); };
                dialog.Shown += delegate
                {
                    ThreadPool.QueueUserWorkItem(delegate
                    {
                        try
                        {
                            result = _Run(param);
                        }
                        catch (Exception ex)
                        {
                            error = ex;
                        }
                        finally
                        {
                            Interlocked.Decrement(ref m_running);
                        }
                        dialog.BeginInvoke(new MethodInvoker(dialog.Close));
                    });
                };
                dialog.ShowDialog(owner);
                m_progress = null;
            }
            if (m_cancelled) return;
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
            _RunAfter(result);
        }

        protected void OnWorkerProgress(long current, long total, string message)
        {
            if (WorkerProgress != null) WorkerProgress(this, current, total, message);
            frmProgress progress = m_progress;
            if (progress != null) progress.SetProgress(current, total, message);
        }

        /// <summary>
        /// Calls the function on the owner's thread.
        /// </summary>
        protected TValue OnUI<TValue>(Func<TValue> function)
        {
            if (m_owner != null && m_owner.InvokeRequired)
                return (TValue)m_owner.Invoke(function);
            return function();
        }

        private int Start(bool ifRaiseProgress, Control owner)
        {
            m_ifRaiseProgress = ifRaiseProgress;
            m_owner = owner;
            m_cancelled = false;
            Interlocked.Increment(ref m_running);
            return Interlocked.Increment(ref m_generation);
        }
    }
}
