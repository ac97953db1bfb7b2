/*
 * Starts an out-of-process navigator server through ClientHandler, attaches its window through a
 * caller-supplied callback and watches the server process. Load registers callbacks, initialises
 * the client, gets the server window, attaches it and starts the watchdog. When the server exits,
 * the watchdog callback posts Restart to the UI thread. Restart then unloads and loads again, and
 * m_restarting tells CleanupServer not to terminate a server that is already gone.
 */
using Autodesk.Pelvotor.Gui.Interface.Native;
using System;
using System.Threading;
using System.Windows.Input;
using System.Windows.Interop;

namespace Autodesk.Pelvotor.Navigator
{
    class NavigatorProcessLoader
    {
        internal delegate void ThreadAction();
        /// <summary>
        /// Receives the loader and the server window handle; the host it returns handles tab
        /// traversal and accelerators forwarded from the server.
        /// </summary>
        internal delegate INavigatorHost AttachFunc(NavigatorProcessLoader loader, long handle);

        private readonly Action<ThreadAction> m_ui_thread_begininvoke;
        private readonly AttachFunc m_attach;
        private readonly ThreadAction m_detach;

        /// <summary>
        /// Zero means no server is tracked. CleanupServer clears it first, so a second cleanup does
        /// nothing.
        /// </summary>
        private int m_current_server_process_id;
        /// <summary>
        /// Set only for the span of Restart.
        /// </summary>
        private bool m_restarting;
        private INavigatorHost m_host;
        private ProcessWatchdogThread m_watchdog;

        internal NavigatorProcessLoader(Action<ThreadAction> ui_thread_begininvoke,
                                        AttachFunc attach,
                                        ThreadAction detach)
        {
            m_restarting = false;
            m_ui_thread_begininvoke = ui_thread_begininvoke;
            m_attach = attach;
            m_detach = detach;

            // Create the watchdog instance for the server process
            m_watchdog = new ProcessWatchdogThread(delegate()
            {
                // The watchdog callback runs on the watchdog thread. Restart joins that thread, so
                // running it there would block forever, which is why it is posted to the UI thread
                // instead.
                m_ui_thread_begininvoke(delegate()
                {
                    Restart();
                });
            });
        }

        private void Restart()
        {
            m_restarting = true;
            try
            {
                // Waits until the watchdog thread that queued this call has finished.
                m_watchdog.Join();
                Unload();
                Load();
            }
            finally
            {
                // Runs even if Load throws, so a later Unload still terminates the server.
                m_restarting = false;
            }
        }


        public bool IsLoaded
        {
            get
            {
                // True only when the watchdog thread is alive and the client also reports the
                // server alive.
                return m_watchdog.IsRunning && ClientHandler.Instance.IsAlive();
            }
        }
  
        public bool Load()
        {
            
            // The delegates are reassigned on every Load, which replaces the ones from any earlier
            // load.
            ClientHandler.Instance.ProcessInThreadCmd = new ClientHandler.ProcessInThreadDelegate(CmdProcessInThread);
            ClientHandler.Instance.OnNoMoreTabStopsCmd = new ClientHandler.OnNoMoreTabStopsDelegate(CmdOnNoMoreTabStops);
            ClientHandler.Instance.TranslateAcceleratorsCmd = new ClientHandler.TranslateAcceleratorsDelegate(CmdTranslateAccelerators);
            m_current_server_process_id = ClientHandler.Instance.Initialise(Thread.CurrentThread.CurrentUICulture.Name, true);
            // Initialise returns the server process id; zero or less means it failed. If the
            // window handle is missing, the id stays set, so CleanupServer still tears the server
            // down.
            if (m_current_server_process_id > 0)
            {
                long return_window_hwnd = ClientHandler.Instance.GetWindowHandleServer();
                if (return_window_hwnd > 0)
                {
                    // m_host is assigned before the watchdog starts; the Cmd handlers below use
                    // it.
                    m_host = m_attach(this, return_window_hwnd);
                    m_watchdog.Start(m_current_server_process_id);
                    return true;
                }
            }

            return false;
        }

        
        public void Unload()
        {
            // Detaching the host happens before the server is shut down.
            m_detach();           
            CleanupServer();
        }

        internal void CleanupServer()
        {
            if (m_current_server_process_id > 0)
            {
                m_current_server_process_id = 0;
                // Setting the event makes the watchdog wake on index 0, so it returns without
                // calling the restart callback; Join then waits for it to finish.
                m_watchdog.TerminateWatchdog();               
                m_watchdog.Join();

                if (!m_restarting)
                {
                    ClientHandler.Instance.TerminateServer();
                }
                ClientHandler.Instance.Terminate();
            }            
        }        

        private void CmdProcessInThread()
        {
            ClientHandler.Instance.ProcessMessageQueue();
        }

        private bool CmdOnNoMoreTabStops(TraversalRequest tr)
        {
            // Depends on m_host having been set by a successful Load.
            return m_host.OnNoMoreTabStops(tr);
        }

        private bool CmdTranslateAccelerators(ref MSG msg)
        {
            return m_host.TranslateAccelerators(ref msg);
        }
    }
}
