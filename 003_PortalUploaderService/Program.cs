/*
 * Installs or uninstalls the service by running InstallUtil on its own executable, or otherwise
 * runs the uploader service. With /i or /u it waits for InstallUtil and returns that tool's exit
 * code. Otherwise it starts a one-second timer that flushes memory, then hands control to
 * ServiceBase.Run, which blocks until the service stops.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Configuration.Install;

namespace cydavia.PortalClient {
 static class Program {

  private static List<string> Arg = new List<string>();
  public static System.Diagnostics.EventLog LOG = null;
  public static PortalSettingsFile DAT = null;
  public static IniFile INI = null;

  /// <summary> 
  /// Der Haupteinstiegspunkt für die Anwendung.
  /// </summary>
  static int Main(string[] args) {
   try {
    foreach (string s in args) Arg.Add(s);
    if (Arg.Contains("/i")) {
     Process T = new Process();
     T.StartInfo.FileName = "InstallUtil.exe";
     // The bare tool name is resolved from the framework runtime directory, where InstallUtil is
     // kept.
     T.StartInfo.WorkingDirectory = RuntimeEnvironment.GetRuntimeDirectory();
     T.StartInfo.Arguments = "\"" + Path.Combine(IsolatedFileSystem.AssemblyPath, "PortalUploaderService.exe") + "\"";
     T.StartInfo.CreateNoWindow = true;
     T.Start();
     T.WaitForExit();
     return T.ExitCode;
    } else if (Arg.Contains("/u")) {
     Process T = new Process();
     T.StartInfo.FileName = "InstallUtil.exe";
     T.StartInfo.WorkingDirectory = RuntimeEnvironment.GetRuntimeDirectory();
     T.StartInfo.Arguments = "/u \"" + Path.Combine(IsolatedFileSystem.AssemblyPath, "PortalUploaderService.exe") + "\"";
     T.StartInfo.CreateNoWindow = true;
     T.Start();
     T.WaitForExit();
     return T.ExitCode;
    }
    Program.CosmeticsTimer = new System.Timers.Timer();
    Program.CosmeticsTimer.Interval = 1000;
    Program.CosmeticsTimer.Elapsed += new System.Timers.ElapsedEventHandler(CosmeticsTimer_Elapsed);
    Program.CosmeticsTimer.Start();
    ServiceBase[] ServicesToRun =
     new ServiceBase[]
     { new PortalService(LOG, DAT, INI) };
    ServiceBase.Run(ServicesToRun);
   } catch (Exception e) {
    // An exception with an empty message is not logged, and the method returns 0.
    if (e.Message != "") {
     Logging.Write(e.ToString());
     if (Arg.Count == 0) PortalService.MailError(e.ToString());
     return 1;
    }
   }
   return 0;
  }
  private static System.Timers.Timer CosmeticsTimer = new System.Timers.Timer();
  /// <summary>
  /// The timer is stopped during the flush so that a slow flush cannot overlap the next tick.
  /// </summary>
  private static void CosmeticsTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
   Program.CosmeticsTimer.Stop();
   Cosmetics.MemoryManagement.FlushMemory();
   Program.CosmeticsTimer.Start();
  }
 }
}
