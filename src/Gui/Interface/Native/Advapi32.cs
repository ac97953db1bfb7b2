/*
 * Declares P/Invoke bindings to the Windows registry functions in advapi32.dll that open a key,
 * read a value into a StringBuilder and close the key, along with enums for their result codes and
 * access masks.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Autodesk.Pelvotor.Gui.Interface.Native
{
  public class Advapi32  
  {
    /// <summary>
    /// Values other than None are Win32 error codes as returned by the Reg* calls; None (-1) is not
    /// one of them.
    /// </summary>
    public enum ErrorType : int
    {
      None        = -1,
      Success     = 0,
      FileNotFound = 2,
      AccessDenied = 5,
      /// <summary>
      /// RegQueryValueEx returns this when the buffer is too small, and it sets lpcbData to the
      /// size that is needed.
      /// </summary>
      MoreData    = 234,
      NoMoreItems = 259,
    }

    [CLSCompliant(false)]
    public enum KeyAccess : uint
    {
      QueryValue  = 1u,
      EnumSubKeys = 8u,
      /// <summary>
      /// Selects the 64-bit registry view when combined with the other flags, e.g. QueryValue |
      /// WOW64Key = 257.
      /// </summary>
      WOW64Key    = 256u
    }

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
    public static extern int RegOpenKeyEx(UIntPtr hkey, String lpSubKey,
                                               Int32 ulOptions, Int32 samDesired, out UIntPtr phkResult);
    [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
    public static extern int RegQueryValueEx(UIntPtr hkey, string lpValueName,
                                              int lpReserved, out uint lpType, StringBuilder lpData, ref uint lpcbData);
    [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
    public static extern int RegCloseKey(UIntPtr hkey);
  }
}
