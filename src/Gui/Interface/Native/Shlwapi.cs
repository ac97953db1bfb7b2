/*
 * Shortens a path to fit a character budget by calling PathCompactPathEx, and falls back to the
 * unchanged path when the call fails.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace Autodesk.Pelvotor.Gui.Interface.Native
{
  public class Shlwapi
  {
    [DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
    private static extern bool PathCompactPathEx(
      [Out] StringBuilder pszOut,
      string szPath,
      int cchMax,
      int dwFlags);
    
    public static string PathCompactPathEx(string szPath, int cchMax, int dwFlags)
    {
      // The buffer capacity matches cchMax, which is the most the native call may write, counting
      // the terminating null.
      StringBuilder pszOut = new StringBuilder(cchMax);
      bool success = PathCompactPathEx(pszOut, szPath, cchMax, dwFlags);
      if (!success)
      {
        return szPath;
      }
      return pszOut.ToString();
    }
  }
}
