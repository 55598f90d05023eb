/*
 * Appends tab-separated, timestamped lines to log files in the assembly folder. Write only writes
 * when pudebug.log already exists, so creating that file switches debug output on. Log writes to
 * pu.log or a given file, creating it when needed; its failures are passed to Write, whose own
 * failures are swallowed, so neither throws to callers.
 */
using System;

using System.IO;

using System.Threading;

namespace cydavia.PortalClient
{
	public static class Logging
	{
		/// <summary>
		/// Writes a given debug log entry
		/// </summary>
		/// <param name="text">Text to log</param>
		public static void Write(string text)
		{
			try
			{
				//Wenn die Datei existiert, schreiben wir in die Datei
				if(File.Exists(System.IO.Path.Combine(IsolatedFileSystem.AssemblyPath, "pudebug.log")))
				{
					string filename = System.IO.Path.Combine(IsolatedFileSystem.AssemblyPath, "pudebug.log");
					// FileShare.ReadWrite lets other processes keep reading or writing the file
					// during the append.
					FileStream fsOut = new FileStream(filename, File.Exists(filename) ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
					using (StreamWriter writer = new StreamWriter(fsOut))
						writer.WriteLine(DateTime.Now.ToString() + "\t" + Thread.CurrentThread.ManagedThreadId.ToString() + "\t" + text);
				}
			}
			catch
			{
			}
		}
		
		public static void Log(string text, string identifier)
		{
			Log(text, identifier, System.IO.Path.Combine(IsolatedFileSystem.AssemblyPath, "pu.log"));
		}
		
		public static void Log(string text, string identifier, string logfile)
		{
				try
				{
					// Each call opens the file, appends one line of time, identifier, thread id
					// and text, and closes it.
					FileStream fsOut = new FileStream(logfile, File.Exists(logfile) ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
					using (StreamWriter writer = new StreamWriter(fsOut))
						writer.WriteLine(DateTime.Now.ToString() + "\t" + identifier + "\t" + Thread.CurrentThread.ManagedThreadId.ToString() + "\t" + text);
				}
				catch(Exception ex)
				{
					Write(ex.ToString());
				}
		}
	}
}
