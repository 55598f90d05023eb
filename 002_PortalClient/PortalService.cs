/*
 * Windows service that runs one Worker per enabled entry in pu.dat beside the assembly and keeps
 * that set matched to the file. OnStart loads PortalUploader.ini, starts a ten-second timer and
 * calls LoadConfig; the timer and each worker's OnDone event call LoadConfig again. Changes to
 * Workers happen under THREADLOCK, and Reloading makes a second reload wait for the running one
 * and then return. While the timer is enabled, a finished worker is replaced by a new one built
 * from current settings; OnStop stops the timer, interrupts the workers and polls until all have
 * stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Diagnostics;
using System.ServiceProcess;

using System.IO;

using System.Threading;
using System.Timers;

using System.ComponentModel;

using System.ServiceProcess.Design;


namespace cydavia.PortalClient
{
	public class PortalService : System.ServiceProcess.ServiceBase
	{
		List<Worker> Workers = new List<Worker>();
		System.Timers.Timer ConfigTimer = new System.Timers.Timer();
		
		/// <summary>
		/// Held by OnStart, the timer handler and worker_OnDone around every reload.
		/// </summary>
		private object THREADLOCK = new object();
		
		bool Reloading;
		
		static EventLog LOG;
		static PortalSettingsFile DAT;
		static IniFile INI;
		
		private System.ComponentModel.IContainer components;
		
		
		
		public PortalService(EventLog log, PortalSettingsFile dat, IniFile ini)
		{
			INI = ini;
			DAT = dat;
			LOG = log;
			Logging.Log("Starting a new service instance", "Service");
			
			InitializeComponent();
			
			// Replaces the passed-in log with the service's own EventLog once InitializeComponent
			// has set the service name.
			LOG = EventLog;
			
			ConfigTimer.Interval = 10000;
			ConfigTimer.Elapsed += new ElapsedEventHandler(ConfigTimer_Elapsed);
		}
		
		//Die Service_Start event-handler-methode
		protected override void OnStart(string[] args)
		{
			Logging.Log("Starting service", "Service");
			
			//Einstellungen holen
			INI = new IniFile(System.IO.Path.Combine(IsolatedFileSystem.AssemblyPath, "PortalUploader.ini"), true);
			ProxySettings.INI = INI;
			
			// An empty list makes LoadConfig treat every setting as new.
			Workers.Clear();
			
			ConfigTimer.Start();
			
			lock(THREADLOCK)
			{
				LoadConfig();
			}
		}
		
		protected override void OnStop()
		{
			Logging.Log("Stopping service", "Service");
			
			ConfigTimer.Stop();
			
			Worker[] workers;
			// The list is copied under the lock and the wait runs outside it, so worker_OnDone,
			// which takes the lock, is not blocked during shutdown.
			lock(THREADLOCK)
			{
				workers = Workers.ToArray();
			}
			
			foreach(Worker worker in workers)
			{
				if(!worker.Interrupt)
				{
					Logging.Log("Interrupting " + worker.Config.Name, "Service");
					worker.Interrupt = true;
				}
			}
			
			foreach(Worker worker in workers)
			{
				if(worker.Running)
				{
					Logging.Log("Waiting for " + worker.Config.Name + " to finish", "Service");
					while(worker.Running || worker.ThreadsRunning > 0)
					{
						Thread.Sleep(100);
					}
				}
			}
			
			Logging.Log("Service stopped", "Service");
		}
		
		void worker_OnDone(Worker worker)
		{
			lock(THREADLOCK)
			{
				Logging.Log("Worker " + worker.Config.Name + " has been finished", "Service");
				
				// Once OnStop has stopped the timer, finished workers are neither reloaded nor
				// restarted.
				if(ConfigTimer.Enabled)
				{
					LoadConfig();
					
					//Hat LoadConfig den Worker schon entfernt, ist er ersetzt oder abgeschaltet
					bool removed = Workers.Remove(worker);
					// A restart happens only if the worker was still listed, i.e. LoadConfig kept
					// it because its settings were unchanged, and its settings still exist and are
					// enabled.
					PortalSettings newsettings = DAT.GetSettingsByName(worker.Config.Name);
					if(removed && newsettings != null && newsettings.Enabled)
					{
						worker = new Worker(newsettings, this, LOG, DAT);
						
						Logging.Log("Running " + worker.Config.Name + " again", "Service");
						
						Workers.Add(worker);
						worker.OnDone += new Worker.DoneDelegate(worker_OnDone);
						worker.Work();
					}
				}
			}
		}
		
		void ConfigTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// Stopping the timer keeps a slow reload, which may wait for workers, from overlapping
			// the next elapsed event.
			ConfigTimer.Stop();
			
			lock(THREADLOCK)
			{
				LoadConfig();
			}
			
			ConfigTimer.Start();
		}
		
		void LoadConfig()
		{
			if(Reloading)
			{
				while(Reloading)
				{
					Thread.Sleep(100);
				}
				return;
			}
			Reloading = true;
			
			try
			{
				try
				{
					if(System.IO.File.Exists(System.IO.Path.Combine(IsolatedFileSystem.AssemblyPath, "pu.dat")))
					{
						DAT = (PortalSettingsFile)FileBase.Load(System.IO.Path.Combine(IsolatedFileSystem.AssemblyPath, "pu.dat"));
						
						bool worknew;
						foreach(PortalSettings newsettings in DAT.Settings)
						{
							worknew = true;
							foreach(Worker worker in Workers)
							{
								if(worker.Config.Name == newsettings.Name)
								{
									// Equal settings keep the running worker; changed ones are
									// interrupted, awaited, removed, and replaced below if
									// enabled.
									worknew = !worker.Config.Equals(newsettings);
									
									if(!worknew)
										break;
									
									if(worker.Running || worker.ThreadsRunning > 0)
									{
										if(worker.Running)
										{
											Logging.Log("Interrupting " + worker.Config.Name, "Service");
											worker.Interrupt = true;
										}
										// This wait holds THREADLOCK, so OnDone handlers of other
										// workers block until it ends.
										while(worker.Running || worker.ThreadsRunning > 0)
										{
											Thread.Sleep(100);
										}
									}
									
									// The break right after stops the enumeration over the changed
									// list.
									Workers.Remove(worker);
									
									break;
								}
							}
							
							// A setting with no matching worker, or changed settings, starts a
							// worker only when enabled.
							if(worknew && newsettings.Enabled)
							{
								Worker worker = new Worker(newsettings, this, LOG, DAT);
								
								Logging.Log("Adding " + worker.Config.Name, "Service");
								
								Workers.Add(worker);
								worker.OnDone += new Worker.DoneDelegate(worker_OnDone);
								
								worker.Work();
							}
						}
					}
					else
					{
						// A missing pu.dat stops every worker: all are interrupted first, then
						// awaited one by one, so they wind down in parallel.
						if(Workers.Count > 0)
						{
							foreach(Worker worker in Workers)
							{
								if(worker.Running)
								{
									Logging.Log("Interrupting " + worker.Config.Name, "Service");
									worker.Interrupt = true;
								}
							}
							foreach(Worker worker in Workers)
							{
								if(worker.Running || worker.ThreadsRunning > 0)
								{
									Logging.Log("Waiting for " + worker.Config.Name + " to finish", "Service");
									while(worker.Running || worker.ThreadsRunning > 0)
									{
										Thread.Sleep(100);
									}
								}
							}
							
							Workers.Clear();
						}
					}
				}
				catch(Exception ex)
				{
					// The error is logged, mailed when enabled and written to the event log; the
					// finally still clears Reloading.
					Logging.Log("Error loading configuration: " + ex.Message, "Service");
					Logging.Write(ex.ToString());
					MailError(ex.ToString());
					EventLog.WriteEntry("Loading configuration from \"" + System.IO.Path.Combine(IsolatedFileSystem.AssemblyPath, "pu.dat") + "\" failed: " + ex.ToString(), EventLogEntryType.FailureAudit);
				}
			}
			finally
			{
				Reloading = false;
			}
		}
		
		public static void MailError(string error)
		{
			// The indexer returns "" for a missing key, so without ErrorMail=1 nothing is mailed.
			// A failed send is logged as a warning, and errors there are ignored.
			if(INI != null && INI["ErrorMail"] == "1")
			{
				if(!MailTools.SendMail(INI["SMTPSender"], INI["SMTPRecipient"], INI["SMTPSubject"], error))
				{
					try
					{
						LOG.WriteEntry("Could not send error per mail: " + error, EventLogEntryType.Warning);
					}
					catch
					{
					}
				}
			}
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		private void InitializeComponent() {
			this.ServiceName = "PortalUploaderService";
		}
	}
}
