/*
 * Drives NavigatorProcessLoader through loading, unloading and the death of the server, with the
 * test class acting as the host. Each action handed to it runs on the thread pool. The attach
 * callback records every handle in m_attached and the detach callback counts calls in m_detached,
 * so the tests wait on these to see what the loader did. xUnit creates a new instance, and so a
 * fresh loader, for each test.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Interop;
using Xunit;

namespace Autodesk.Pelvotor.Navigator.Tests
{
    /// <summary>
    /// Plays the host with the stand-in server; begin-invoke hands each action to another thread.
    /// </summary>
    public class NavigatorProcessLoaderTests : INavigatorHost
    {
        private readonly BlockingCollection<long> m_attached = new BlockingCollection<long>();
        private readonly BlockingCollection<FocusNavigationDirection> m_tab_outs = new BlockingCollection<FocusNavigationDirection>();
        private int m_detached;
        /// <summary>
        /// When set, the next attach kills the server before the callback returns and then clears
        /// the flag, so the replacement is left running.
        /// </summary>
        private bool m_kill_on_attach;
        private readonly NavigatorProcessLoader m_loader;

        public NavigatorProcessLoaderTests()
        {
            m_loader = new NavigatorProcessLoader(action => Task.Run(() => action()),
                                                  (loader, handle) =>
                                                  {
                                                      if (m_kill_on_attach)
                                                      {
                                                          m_kill_on_attach = false;
                                                          // The attach handle is taken to be the server's
                                                          // process id.
                                                          Process server = Process.GetProcessById((int)handle);
                                                          server.Kill();
                                                          server.WaitForExit();
                                                      }
                                                      m_attached.Add(handle);
                                                      return this;
                                                  },
                                                  () => m_detached++);
        }

        public bool OnNoMoreTabStops(TraversalRequest tr)
        {
            m_tab_outs.Add(tr.FocusNavigationDirection);
            return true;
        }

        public bool TranslateAccelerators(ref MSG msg)
        {
            return false;
        }

        [Fact]
        public void LoadAttachesAndUnloadEndsTheServer()
        {
            Assert.True(m_loader.Load());
            Process server = Process.GetProcessById((int)m_attached.Take());
            Assert.True(m_loader.IsLoaded);

            m_loader.Unload();
            Assert.Equal(1, m_detached);
            Assert.False(m_loader.IsLoaded);
            Assert.True(server.HasExited);
            // After a deliberate unload no new attach may follow. One arriving within 1000 ms
            // would mean the server had been started again.
            long restarted;
            Assert.False(m_attached.TryTake(out restarted, 1000));
        }

        [Fact]
        public void KilledServerIsReplaced()
        {
            Assert.True(m_loader.Load());
            long first = m_attached.Take();
            Process.GetProcessById((int)first).Kill();

            long second;
            // The loader gets up to 10 s to notice the death and attach a new server, whose id
            // must differ from the first. Only the first server's detach is counted.
            Assert.True(m_attached.TryTake(out second, 10000));
            Assert.NotEqual(first, second);
            Assert.Equal(1, m_detached);
            Assert.True(SpinWait.SpinUntil(() => m_loader.IsLoaded, 5000));
            m_loader.Unload();
        }

        [Fact]
        public void ServerDeadBeforeTheWatchdogStartsIsReplaced()
        {
            m_kill_on_attach = true;
            // The kill happens inside the first attach callback, and a different server must still
            // attach within 10 s.
            Assert.True(m_loader.Load());
            long first = m_attached.Take();
            long second;
            Assert.True(m_attached.TryTake(out second, 10000));
            Assert.NotEqual(first, second);
            m_loader.Unload();
        }

        [Fact]
        public void TabOutReachesTheHostAndItsAnswerTheServer()
        {
            // Set before Load so the server it starts inherits the key list, then cleared right
            // after so that servers started by later tests do not.
            System.Environment.SetEnvironmentVariable("NAVIGATION_SERVER_KEYS", "Tab Shift+Tab");
            Assert.True(m_loader.Load());
            System.Environment.SetEnvironmentVariable("NAVIGATION_SERVER_KEYS", null);
            Assert.Equal(FocusNavigationDirection.Next, m_tab_outs.Take());
            // The server presses Shift+Tab only once it has read the answer to Tab.
            Assert.Equal(FocusNavigationDirection.Previous, m_tab_outs.Take());
            m_loader.Unload();
        }
    }
}
