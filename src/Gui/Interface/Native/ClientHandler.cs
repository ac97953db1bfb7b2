/*
 * Starts the navigation server as a child process and exchanges space-separated text lines with it
 * over its redirected standard input and output. A background thread reads each line. A window
 * reply is stored and signalled to GetWindowHandleServer; any other line is queued as a request,
 * and ProcessInThreadCmd is called so the host can run ProcessMessageQueue on its own thread.
 * ProcessMessageQueue answers each request with True or False. The methods that send lines need
 * Initialise to have started the server first.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Input;
using System.Windows.Interop;

namespace Autodesk.Pelvotor.Gui.Interface.Native
{
  /// <summary>
  /// Client side of the link to the navigation server, which runs beside this assembly and talks
  /// through its standard input and output, a line a message.
  /// </summary>
  public class ClientHandler
  {
    public delegate void ProcessInThreadDelegate();
    public delegate bool OnNoMoreTabStopsDelegate(TraversalRequest tr);
    public delegate bool TranslateAcceleratorsDelegate(ref MSG msg);

    public static readonly ClientHandler Instance = new ClientHandler();

    public ProcessInThreadDelegate ProcessInThreadCmd;
    public OnNoMoreTabStopsDelegate OnNoMoreTabStopsCmd;
    public TranslateAcceleratorsDelegate TranslateAcceleratorsCmd;

    private readonly ConcurrentQueue<string[]> m_requests = new ConcurrentQueue<string[]>();
    private readonly AutoResetEvent m_window_answered = new AutoResetEvent(false);
    private long m_window_handle;
    private Process m_server;

    /// <summary>
    /// Starts the server with the culture name and the flag on its command line; returns its
    /// process id, or 0 when it cannot be started.
    /// </summary>
    public int Initialise(string culture_name, bool flag)
    {
      // The command line is the quoted culture name followed by the flag as True or False, for
      // example "de-DE" True.
      ProcessStartInfo start_info = new ProcessStartInfo(
        Path.Combine(Path.GetDirectoryName(typeof(ClientHandler).Assembly.Location), "NavigationServer"),
        "\"" + culture_name + "\" " + flag);
      start_info.UseShellExecute = false;
      start_info.RedirectStandardInput = true;
      start_info.RedirectStandardOutput = true;
      try
      {
        m_server = Process.Start(start_info);
      }
      catch (Win32Exception)
      {
        return 0;
      }
      // Without AutoFlush a line could stay in the writer's buffer instead of reaching the server,
      // so a request or answer would stall.
      m_server.StandardInput.AutoFlush = true;
      Thread reader = new Thread(ReadServer);
      // Running in the background keeps the reader from holding the host process open. The loop
      // ends when the server closes its output.
      reader.IsBackground = true;
      reader.Start(m_server.StandardOutput);
      return m_server.Id;
    }

    public long GetWindowHandleServer()
    {
      // Cleared first, so that when no reply arrives within the 5000 ms wait the method returns 0.
      m_window_handle = 0;
      Send("window");
      m_window_answered.WaitOne(5000);
      return m_window_handle;
    }

    public bool IsAlive()
    {
      return m_server != null && !m_server.HasExited;
    }

    public void TerminateServer()
    {
      Send("exit");
      m_server.WaitForExit();
    }

    public void Terminate()
    {
      m_server.StandardInput.Close();
      m_server = null;
    }

    /// <summary>
    /// Answers the queued server requests in order.
    /// </summary>
    public void ProcessMessageQueue()
    {
      string[] request;
      while (m_requests.TryDequeue(out request))
      {
        bool handled;
        // A tab request looks like "tab Next", and the direction is parsed by its enum name. Any
        // other request carries the window, message, wParam and lParam as decimal numbers in words
        // 1 to 4.
        if (request[0] == "tab")
        {
          handled = OnNoMoreTabStopsCmd(new TraversalRequest(
            (FocusNavigationDirection)Enum.Parse(typeof(FocusNavigationDirection), request[1])));
        }
        else
        {
          MSG msg = new MSG();
          msg.hwnd = new IntPtr(long.Parse(request[1]));
          msg.message = int.Parse(request[2]);
          msg.wParam = new IntPtr(long.Parse(request[3]));
          msg.lParam = new IntPtr(long.Parse(request[4]));
          handled = TranslateAcceleratorsCmd(ref msg);
        }
        // One answer line goes back for each request, in the order the requests were dequeued.
        Send(handled.ToString());
      }
    }

    private void Send(string line)
    {
      m_server.StandardInput.WriteLine(line);
    }

    private void ReadServer(object server_output)
    {
      string line;
      while ((line = ((StreamReader)server_output).ReadLine()) != null)
      {
        string[] words = line.Split(' ');
        if (words[0] == "window")
        {
          m_window_handle = long.Parse(words[1]);
          m_window_answered.Set();
        }
        else
        {
          m_requests.Enqueue(words);
          ProcessInThreadCmd();
        }
      }
    }
  }
}
