/*
 * Declares kernel32 entry points for attaching to a parent console, loading a DLL by
 * wide-character path, resolving an export from it and reading the native thread id.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace Autodesk.Pelvotor.Gui.Interface.Native
{
  public class Kernel32
  {    
    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool AttachConsole(UInt32 dwProcessId);

    [DllImport("kernel32", SetLastError = true)]
    public static extern IntPtr LoadLibraryW([MarshalAs(UnmanagedType.LPWStr)] string lpFileName);

    /// <summary>
    /// Export names are ANSI strings, and ExactSpelling stops the marshaller from searching for A
    /// or W suffixed names.
    /// </summary>
    [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true)]
    public static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

    [DllImport("kernel32.dll")]
    public static extern uint GetCurrentThreadId();
  }
}
