/*
 * Watches a process from a background thread and calls a callback only when that process exits,
 * not when the watch is cancelled. Start resets the cancel event and launches the thread,
 * TerminateWatchdog signals that event, and Join waits for the thread to end.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Diagnostics;
using System.Threading;

namespace Autodesk.Pelvotor.Navigator
{
    class ProcessWatchdogThread
    {
        public delegate void ThreadAction();

        private readonly ThreadAction m_real_work;


        /// <summary>
        /// It is manual-reset, so it stays signalled until the next Start resets it.
        /// </summary>
        private ManualResetEvent m_terminateWatchdogEvent;
        private Thread m_thread;

        internal ProcessWatchdogThread(ThreadAction real_work)
        {
            m_real_work = real_work;
            m_terminateWatchdogEvent = new ManualResetEvent(false);
        }


        public void TerminateWatchdog()
        {
            m_terminateWatchdogEvent.Set();
        }

        public bool IsRunning
        {
            get
            {
                return m_thread != null && m_thread.IsAlive;
            }
        }

        public void Start(int process_id)
        {
            // Without this reset, a cancel from an earlier run would end the new thread at once.
            m_terminateWatchdogEvent.Reset();

            // start the watchdog thread
            m_thread = new Thread(WaitForProcessExit);
            // As a background thread, it does not keep the application alive at shutdown.
            m_thread.IsBackground = true;
            m_thread.Start(process_id);
        }

        public void Join()
        {
            // m_thread is null before the first Start.
            if (m_thread != null)
            {
                m_thread.Join();
            }
        }

        private void WaitForProcessExit(object proc_id)
        {
            // wait for the process and a termination event to be set
            Process p;
            try
            {
                p = Process.GetProcessById((int)proc_id);
            }
            catch (ArgumentException)
            {
                // The process is already gone: an exit, unless a termination was asked first.
                if (!m_terminateWatchdogEvent.WaitOne(0))
                {
                    m_real_work();
                }
                return;
            }
            ManualResetEvent process_exit_mre = new ManualResetEvent(false);
            // Wraps the process handle without taking ownership, so the event becomes signalled
            // when the process exits; p still owns and closes the handle.
            process_exit_mre.SafeWaitHandle = new SafeWaitHandle(p.Handle, false);
            // WaitAny returns the lowest signalled index: 0 for cancel, 1 for exit. If both are
            // signalled, cancel wins.
            int wait_res = WaitHandle.WaitAny(new WaitHandle[] { m_terminateWatchdogEvent, process_exit_mre });
            process_exit_mre.Dispose();
            // The wrapper does not own the handle, so only disposing p closes it.
            p.Dispose();
            // trigger response if the process exits
            if (wait_res == 1)
            {
                m_real_work();
            }
        }
    }
}
