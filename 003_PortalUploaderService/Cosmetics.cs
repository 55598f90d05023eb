/*
 * Forces a full garbage collection and waits for pending finalizers. On Windows NT it then calls
 * SetProcessWorkingSetSize with -1 for both sizes, which asks the system to trim the process
 * working set.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Cosmetics {
 /// <summary>
 /// Gibt nicht mehr benötigten Speicher frei
 /// </summary>
 public static class MemoryManagement {
  [DllImport("kernel32.dll")]
  private static extern bool SetProcessWorkingSetSize(IntPtr process, IntPtr minimumWorkingSetSize, IntPtr maximumWorkingSetSize);

  public static void FlushMemory() {
   GC.Collect();
   GC.WaitForPendingFinalizers();
   if (Environment.OSVersion.Platform == PlatformID.Win32NT)
    using (Process process = Process.GetCurrentProcess())
     SetProcessWorkingSetSize(process.Handle, (IntPtr)(-1), (IntPtr)(-1));
  }
 }
}
