/*
 * Checks the native wrappers: path compaction, reading a value from a registry laid out as
 * directories on disk, thread ids and looking up an export in the platform's C library.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace Autodesk.Pelvotor.Gui.Interface.Native.Tests
{
  public class NativeTests
  {
    [Fact]
    public void PathIsCompactedOrGivenBackUncut()
    {
      string path = "/usr/share/doc/navigator/examples/settings.txt";
      string compact = Shlwapi.PathCompactPathEx(path, 30, 0);
      Assert.True(compact.Length < 30);
      Assert.EndsWith(".../settings.txt", compact);
      // With the last argument set to 1, the path comes back uncut even though it is longer than
      // 30 characters.
      Assert.Equal(path, Shlwapi.PathCompactPathEx(path, 30, 1));
    }

    [Fact]
    public void RegistryValueReadsBack()
    {
      string store = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
      // The key is laid out as nested directories under the store, starting with the root key's
      // name, and each value is a file holding its text. REGISTRY_STORE is set to the store before
      // the key is opened.
      string key_dir = Path.Combine(store, "HKEY_CURRENT_USER", "Software", "Navigator");
      Directory.CreateDirectory(key_dir);
      File.WriteAllText(Path.Combine(key_dir, "Language"), "de-DE");
      Environment.SetEnvironmentVariable("REGISTRY_STORE", store);

      UIntPtr key;
      Assert.Equal((int)Advapi32.ErrorType.Success, Advapi32.RegOpenKeyEx(
        new UIntPtr(0x80000001u), @"Software\Navigator", 0, (int)Advapi32.KeyAccess.QueryValue, out key));
      uint type, size = 64;
      StringBuilder data = new StringBuilder(32);
      Assert.Equal((int)Advapi32.ErrorType.Success, Advapi32.RegQueryValueEx(key, "Language", 0, out type, data, ref size));
      Assert.Equal("de-DE", data.ToString());
      Assert.Equal((int)Advapi32.ErrorType.FileNotFound, Advapi32.RegQueryValueEx(key, "Missing", 0, out type, data, ref size));
      Assert.Equal((int)Advapi32.ErrorType.Success, Advapi32.RegCloseKey(key));
      Directory.Delete(store, true);
    }

    [Fact]
    public void ExportAndThreadIdsAreFound()
    {
      uint other_id = 0;
      Thread other = new Thread(() => other_id = Kernel32.GetCurrentThreadId());
      other.Start();
      other.Join();
      Assert.NotEqual(0u, other_id);
      Assert.NotEqual(Kernel32.GetCurrentThreadId(), other_id);
      // libc.so.6 exports getpid, so a non-null address shows that both the load and the lookup
      // worked.
      Assert.NotEqual(IntPtr.Zero, Kernel32.GetProcAddress(Kernel32.LoadLibraryW("libc.so.6"), "getpid"));
    }
  }
}
