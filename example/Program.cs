/*
 * Runs the navigator loader from a console. The main thread drains a blocking queue of the actions
 * the loader hands over, so those actions run on it as they would on a UI thread. A second thread
 * waits for Enter and then queues the unload.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows.Input;
using System.Windows.Interop;

namespace Autodesk.Pelvotor.Navigator.Example
{
    /// <summary>
    /// Plays the host: its main thread is the UI thread that runs the actions the loader queues.
    /// </summary>
    class Program : INavigatorHost
    {
        static void Main()
        {
            BlockingCollection<NavigatorProcessLoader.ThreadAction> ui_queue = new BlockingCollection<NavigatorProcessLoader.ThreadAction>();
            NavigatorProcessLoader navigator = new NavigatorProcessLoader(ui_queue.Add, (loader, handle) =>
            {
                Console.WriteLine("attached window " + handle);
                return new Program();
            }, () => Console.WriteLine("detached"));

            Console.WriteLine("Load: " + navigator.Load() + ", IsLoaded: " + navigator.IsLoaded + "; Enter unloads");
            new Thread(() =>
            {
                Console.ReadLine();
                // Unload runs on the main thread like every other queued action. CompleteAdding
                // after it ends the foreach below, so Main prints the final state and returns.
                ui_queue.Add(() => { navigator.Unload(); ui_queue.CompleteAdding(); });
            }).Start();
            foreach (NavigatorProcessLoader.ThreadAction action in ui_queue.GetConsumingEnumerable())
            {
                action();
            }
            Console.WriteLine("IsLoaded: " + navigator.IsLoaded);
        }

        public bool OnNoMoreTabStops(TraversalRequest tr)
        {
            Console.WriteLine("tab out " + tr.FocusNavigationDirection);
            return true;
        }

        public bool TranslateAccelerators(ref MSG msg)
        {
            // No key is claimed, so every message is reported unhandled.
            return false;
        }
    }
}
