/*
 * Reads and writes files in .NET isolated storage. Each call picks the assembly's user-scoped or
 * machine-scoped store through the userStore flag. Both stores are opened once, in static
 * initializers, and shared. CreateFile deletes before creating, and ReadFile can create an empty
 * file first; all of these build on FileExists. AssemblyPath gives the executing assembly's
 * directory.
 */
using System;

namespace cydavia.PortalClient
{
	#region IsolatedFileSystem

	public static class IsolatedFileSystem
	{
		#region AssemblyPath

		public static string AssemblyPath
		{
			// Location passes through Uri.LocalPath, which yields a plain local path before the
			// directory is taken and made absolute.
			get { return System.IO.Path.GetFullPath(System.IO.Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().Location).LocalPath)); }
		}

		#endregion

		#region Members

		/// <summary>
		/// Obtained on first use of the class; if this fails, the type initializer throws and every
		/// member becomes unusable.
		/// </summary>
		private static System.IO.IsolatedStorage.IsolatedStorageFile _ISFM = System.IO.IsolatedStorage.IsolatedStorageFile.GetMachineStoreForAssembly();
		public static System.IO.IsolatedStorage.IsolatedStorageFile ISFM { get { return _ISFM; } }
		private static System.IO.IsolatedStorage.IsolatedStorageFile _ISFU = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForAssembly();
		public static System.IO.IsolatedStorage.IsolatedStorageFile ISFU { get { return _ISFU; } }

		/// <summary>
		/// A missing file returns false quietly; a failed delete shows an error dialog and also
		/// returns false.
		/// </summary>
		public static bool DeleteFile(string file, bool userStore)
		{
			if (!FileExists(file,userStore)) return false;
			try
			{
				if (userStore) ISFU.DeleteFile(file);
				else ISFM.DeleteFile(file);
				return true;
			}
			catch (Exception e)
			{
				System.Windows.Forms.MessageBox.Show(e.ToString(), "Exception", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
				return false;
			}
		}

		/// <summary>
		/// The existing file is removed first because FileMode.CreateNew throws if it exists; the
		/// caller owns the returned stream and must close it.
		/// </summary>
		public static System.IO.Stream CreateFile(string file, bool userStore)
		{
			DeleteFile(file,userStore);
		    return (new System.IO.IsolatedStorage.IsolatedStorageFileStream(file, System.IO.FileMode.CreateNew, userStore ? ISFU : ISFM));
		}

		/// <summary>
		/// Every failure returns null instead of throwing, including a missing file when
		/// createMissing is false.
		/// </summary>
		public static System.IO.Stream ReadFile(string file, bool userStore, bool createMissing)
		{
			try
			{
				if (createMissing && !FileExists(file, userStore))
					CreateFile(file, userStore).Close();
				return new System.IO.IsolatedStorage.IsolatedStorageFileStream(file, System.IO.FileMode.Open, userStore ? ISFU : ISFM);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// GetFileNames takes a search pattern, so a wildcard argument returns true if any file
		/// matches it.
		/// </summary>
		public static bool FileExists(string file,bool userStore)
		{
		    if (userStore)
                return ISFU.GetFileNames(file).Length > 0;
		    else
                return ISFM.GetFileNames(file).Length > 0;
		}

        /// <summary>
        /// Removes the whole chosen store, not a single file; any exception results in false.
        /// </summary>
        public static bool RemoveStore(bool userStore)
        {
            try
            {
                if (userStore) ISFU.Remove();
                else ISFM.Remove();
                return true;
            }
            catch { return false; }
        }

		#endregion
	}

	#endregion
}
