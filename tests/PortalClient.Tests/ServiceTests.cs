/*
 * Helpers run PortalService through its non-public OnStart and OnStop by reflection, and the tests
 * read pu.log for what the service did. Start clears the old log, writes PortalUploader.ini and
 * pu.dat and only then calls OnStart, so the service finds fresh files. Stop calls OnStop, deletes
 * pu.dat and returns the log. The tests cover which configurations get workers, a pu.dat rewritten
 * while the service runs, and FlushMemory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace cydavia.PortalClient.Tests
{
	/// <summary>
	/// Startet den PortalService so, wie mono-service ihn startet: OnStart und OnStop.
	/// pu.dat, PortalUploader.ini und pu.log liegen neben der PortalClient.dll.
	/// </summary>
	public static class Service
	{
		/// <summary>
		/// This method hides System.IO.File inside the class, which is why the other helpers spell
		/// System.IO.File out in full.
		/// </summary>
		public static string File(string name) { return Path.Combine(IsolatedFileSystem.AssemblyPath, name); }

		public static string NewFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		public static PortalService Start(string ini, params PortalSettings[] settings)
		{
			System.IO.File.Delete(File("pu.log"));
			System.IO.File.WriteAllText(File("PortalUploader.ini"), ini);
			PortalSettingsFile dat = new PortalSettingsFile();
			dat.Settings.AddRange(settings);
			dat.Save(File("pu.dat"));
			PortalService service = new PortalService(null, null, null);
			Call(service, "OnStart", new object[] { new string[0] });
			return service;
		}

		public static string Stop(PortalService service)
		{
			Call(service, "OnStop", new object[0]);
			System.IO.File.Delete(File("pu.dat"));
			return System.IO.File.ReadAllText(File("pu.log"));
		}

		/// <summary>
		/// Polls every 100 ms for up to 30 seconds. The final assertion checks once more, so a
		/// timeout fails the test instead of passing silently.
		/// </summary>
		public static void WaitFor(Func<bool> condition)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!condition() && watch.Elapsed.TotalSeconds < 30)
				Thread.Sleep(100);
			Assert.True(condition());
		}

		public static string Log() { return System.IO.File.Exists(File("pu.log")) ? System.IO.File.ReadAllText(File("pu.log")) : ""; }

		static void Call(PortalService service, string method, object[] args)
		{
			typeof(PortalService).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, args);
		}
	}

	public class ServiceTests
	{
		[Fact]
		public void Service_StartsAWorkerPerEnabledConfiguration_AndStops()
		{
			string source = Service.NewFolder();
			PortalService service = Service.Start("",
				new PortalSettings { Name = "Aktiv", SourceFolder = source, Interval = 60 },
				new PortalSettings { Name = "Inaktiv", SourceFolder = source, Enabled = false });
			Service.WaitFor(() => Service.Log().Contains("Worker Aktiv"));
			string log = Service.Stop(service);

			Assert.Contains("Starting service", log);
			Assert.Contains("Adding Aktiv", log);
			Assert.DoesNotContain("Adding Inaktiv", log);
			Assert.Contains("Interrupting Aktiv", log);
			Assert.Contains("Service stopped", log);
		}

		[Fact]
		public void Reload_StopsADisabledWorker_AndReplacesAnEditedOne_Once()
		{
			string source = Service.NewFolder();
			PortalService service = Service.Start("",
				new PortalSettings { Name = "Abschalten", SourceFolder = source, Interval = 60 },
				new PortalSettings { Name = "Aendern", SourceFolder = source, Interval = 1 });
			// Once Aendern has run twice, pu.dat is rewritten while the service keeps running:
			// Abschalten is disabled and Aendern's interval goes from 1 to 2.
			Service.WaitFor(() => Service.Log().Contains("Running Aendern again"));
			PortalSettingsFile dat = new PortalSettingsFile();
			dat.Settings.Add(new PortalSettings { Name = "Abschalten", SourceFolder = source, Interval = 60, Enabled = false });
			dat.Settings.Add(new PortalSettings { Name = "Aendern", SourceFolder = source, Interval = 2 });
			dat.Save(Service.File("pu.dat"));
			Service.WaitFor(() => Service.Log().Contains("Interrupting Abschalten"));
			// After the disabled worker is interrupted, a further 2.5 s pass. The workers left
			// must then be exactly one Aendern with interval 2, so the old one is gone and no
			// second copy was added.
			Thread.Sleep(2500);

			Worker[] workers;
			// Workers is copied while holding the service's own THREADLOCK object, so the copy
			// isn't taken in the middle of a change made under that lock.
			lock (typeof(PortalService).GetField("THREADLOCK", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(service))
				workers = ((List<Worker>)typeof(PortalService).GetField("Workers", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(service)).ToArray();
			Service.Stop(service);
			Assert.Equal(new[] { "Aendern 2" }, workers.Select(w => w.Config.Name + " " + w.Config.Interval));
		}

		[Fact]
		public void FlushMemory_CollectsWhatNothingHolds()
		{
			WeakReference garbage = null;
			// The 1 MiB array is made on another thread, so no variable of this method keeps it
			// reachable. After FlushMemory the weak reference must be dead.
			Thread thread = new Thread(() => garbage = new WeakReference(new byte[1 << 20]));
			thread.Start();
			thread.Join();
			Cosmetics.MemoryManagement.FlushMemory();
			Assert.False(garbage.IsAlive);
		}
	}
}
