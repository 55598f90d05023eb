/*
 * Keeps settings as key/value pairs in a NameValueCollection and reads or writes them as lines of
 * the form key=value. Keys are matched without regard to case through GetKey, which maps a
 * requested key to the spelling already stored, so the indexer, Load and Save share one spelling
 * per key. Setting a key to null or empty removes it, and reading a missing key yields an empty
 * string. Load replaces the whole collection before reading, Save deletes and rewrites the file,
 * and both return false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Collections.Specialized;
using System.IO;

namespace cydavia.PortalClient
{
	/// <summary>
	/// Class IniFile
	/// </summary>
	public class IniFile
	{
		public NameValueCollection Data { get { return _Data; } }
		/// <summary>
		/// Null is stored as an empty string.
		/// </summary>
		public string FileName { get { return _FileName; } set { _FileName = value != null ? value : ""; } }

		private NameValueCollection _Data = new NameValueCollection();
		private string _FileName = "";

		/// <summary>
		/// Constructor for Ini
		/// </summary>		
		public IniFile()
		{
		}

		/// <summary>
		/// Constructor for Ini
		/// </summary>
		/// <param name="fileName">Filename</param>
		/// <param name="load">Load the file right away</param>
		public IniFile(string fileName, bool load)
		{
			// When loading, Load sets FileName itself; otherwise only the name is kept and Data
			// stays empty.
			if (load)
			{
				Load(fileName);
			}
			else
			{
				this.FileName = fileName;
			}
		}
		
		/// <summary>
		/// Gets the value of a config setting
		/// </summary>
		/// <param name="key">Value name</param>
		/// <returns>Value</returns>
		public string this[string key]
		{
			get
			{
				// Resolves to the stored spelling, e.g. "Proxy" finds an existing "proxy", so a
				// set never adds a second entry that differs only in case.
				key = this.GetKey(key);
				if (!ContainsKey(key)) { return ""; }
				return Data[key];
			}
			set
			{
				key = this.GetKey(key);
				// An empty value deletes the entry, so Save never writes "key=" lines.
				if (value == null || value == "")
				{
					if (ContainsKey(key))
					{
						Data.Remove(key);
					}
				}
				else
				{
					Data[key] = value;
				}
			}
		}

		/// <summary>
		/// Loads the ini
		/// </summary>
		public bool Load()
		{
			return Load(this.FileName);
		}
		/// <summary>
		/// Loads the ini
		/// </summary>
		/// <param name="fileName">Filename</param>
		public bool Load(string fileName)
		{
			try
			{
				this.FileName = fileName;
				// Old data is dropped even when the file is missing, so that case leaves an empty
				// collection.
				_Data = new NameValueCollection();
				if (!File.Exists(this.FileName)) { return false; }

				StreamReader inifile = new StreamReader(FileName);
				// Removing carriage returns lets both CRLF and LF files split into clean lines.
				string[] lines = (inifile.ReadToEnd()).Replace("\r", "").Split("\n".ToCharArray());
				string[] values;

				foreach (string line in lines)
				{
					if (line.Contains("="))
					{
						// At most two parts, so the value may contain '=': "url=a=b" gives key
						// "url" and value "a=b". Lines without '=' are skipped, and spaces around
						// keys are kept.
						values = line.Split("=".ToCharArray(), 2);
						if (values.Length == 2)
						{
							// Going through the indexer, a later line whose key differs only in
							// case overwrites the earlier one.
							this[values[0]] = values[1];
						}
					}
				}
				inifile.Close();
				return true;
			}
			catch
			{
				return false;
			}

		}

		/// <summary>
		/// Saves the ini
		/// </summary>
		public bool Save()
		{
			return Save(this.FileName);
		}

		/// <summary>
		/// Saves the ini
		/// </summary>
		/// <param name="fileName">Filename</param>
		public bool Save(string fileName)
		{
			try
			{
				this.FileName = fileName;
				if (File.Exists(this.FileName))
				{
					System.IO.File.Delete(this.FileName);
				}

				using (StreamWriter inifile = new StreamWriter(FileName, false))
				{
					foreach (string key in this.Data.Keys)
					{
						inifile.WriteLine(key + "=" + this[key]);
					}
				}
				return true;
			}
			catch
			{
				return false;
			}

		}

		public string GetKey(string key)
		{
			// Linear scan over all keys; with no match the key comes back unchanged.
			string lowercasekey = key.ToLower();
			foreach (string searchkey in this.Data.Keys)
			{
				if (searchkey.ToLower() == lowercasekey)
				{
					return searchkey;
				}
			}
			return key;
		}

		/// <summary>
		/// Exact, case-sensitive comparison, so callers pass the GetKey result.
		/// </summary>
		public bool ContainsKey(string key)
		{
			foreach (string searchkey in this.Data.Keys)
			{
				if (searchkey == key)
				{
					return true;
				}
			}
			return false;
		}
	}
}
