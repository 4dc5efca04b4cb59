/*
 * Runs a subclass's DoWork on its own background thread, one job per StartWork and FinishWork
 * pair. StartWork marks the object busy, calls OnWorkStart and signals the thread. FinishWork
 * blocks until the job ends, rethrows any exception DoWork raised, then calls OnWorkDone.
 * FinishWork waits for one done signal, so each StartWork should be paired with one FinishWork.
 */
using System;
using System.Threading;
namespace VoxelEngine.Threading
{
    public abstract class SyncedThread
    {
        private Thread th;
        private AutoResetEvent doneEvent;
        private AutoResetEvent startEvent;
        private Exception ex;
        private bool keepAlive;
        private bool m_isWorking;
        public SyncedThread()
        {
            startEvent = new AutoResetEvent(false);
            doneEvent = new AutoResetEvent(false);
            keepAlive = true;
            // The thread starts inside the base constructor, before any subclass constructor body
            // runs, and idles until StartWork signals it.
            th = new Thread(ThreadMain);
            th.Start();
        }
        public bool IsWorking { get { return m_isWorking; } }
        private void SetWorking(bool isWorking) { m_isWorking = isWorking; }
        public void StartWork()
        {
            SetWorking(true);
            OnWorkStart();
            // Clears a leftover done signal, so the next FinishWork waits for this job rather than
            // an earlier one.
            doneEvent.Reset();
            startEvent.Set();
        }
        public void FinishWork()
        {
            doneEvent.WaitOne();
            if (ex != null)
                throw ex;
            OnWorkDone();
        }
        protected virtual void OnWorkStart() { }

        protected virtual void OnWorkDone() { }

        public void Stop()
        {
            // An idle thread sees this within about 100 ms; a busy one sees it after its current
            // DoWork returns.
            keepAlive = false;
        }

        private void ThreadMain()
        {
            while (keepAlive)
            {
                // If Stop is seen while waiting, the thread ends without running DoWork.
                while (!startEvent.WaitOne(100))
                    if (!keepAlive) return;

                try
                {
                    // Cleared per job, so an exception from an earlier job is not thrown again.
                    ex = null;
                    DoWork();
                }
                catch (Exception ex)
                {
                    this.ex = ex;
                }
                finally
                {
                    SetWorking(false);
                    doneEvent.Set();
                }
            }
        }

        protected abstract void DoWork();
    }
}
