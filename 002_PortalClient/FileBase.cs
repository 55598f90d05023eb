/*
 * Saves objects to disk as SOAP-serialized data compressed with gzip, and loads them back. It also
 * relays GZip's static progress reports to subscribers of its own static event. Save serializes
 * the instance into memory, replaces the target file, and gzips the bytes into it. Load gunzips a
 * file and passes the raw bytes to FileClassBase.SetObject. The forwarder is attached to
 * GZip.Status only while each call runs. PortalSettingsFile writes its list under the "data" key
 * as an array of each entry's GetObject result, and rebuilds the list from that array when
 * deserialized.
 */
using System;

namespace cydavia.PortalClient
{
	#region FileBase

	[Serializable()]
    public class FileBase : System.Runtime.Serialization.ISerializable
    {
		#region Events

		public delegate void CompressingProgressChangedDelegate(int total, int current, int progress);
		/// <summary>
		/// Static backing delegate shared by FileBase and every subclass; a subscriber hears about
		/// every Load and Save until it unsubscribes.
		/// </summary>
		private static CompressingProgressChangedDelegate CompressingProgressChangedEvent;
		public static event CompressingProgressChangedDelegate CompressingProgressChanged
		{
			add { CompressingProgressChangedEvent += value; }
			remove { CompressingProgressChangedEvent -= value; }
		}
		/// <summary>
		/// Its signature matches GZip.StatusEvent so it can be attached to GZip.Status; it passes
		/// the three values through unchanged and does nothing when there are no subscribers.
		/// </summary>
		private static void CompressingProgressChangedEventHandler(int total, int current, int progress)
		{
			if (CompressingProgressChangedEvent != null)
				CompressingProgressChangedEvent(total, current, progress);
		}

		#endregion
		#region CTOR

		public FileBase()
		{ }

		#endregion

		#region Serializable

		// The special constructor is used to deserialize values. 
		protected FileBase(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{ }

		#endregion
		#region Static methods

		/// <summary>
		/// The finally block detaches the forwarder and closes the file even when Decompress
		/// throws. The result is typed object, so callers cast it to the type they expect.
		/// </summary>
		public static object Load(string fileName)
		{
			System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open);
			GZip.Status += CompressingProgressChangedEventHandler;
			byte[] data;
			try
			{
				data = GZip.Decompress(fs);
			}
			finally
			{
				GZip.Status -= CompressingProgressChangedEventHandler;
				fs.Close();
			}
			return FileClassBase.SetObject(data);
		}

		#endregion

		#region Members

		/// <summary>
		/// Serialization runs into memory first, so if it throws, an existing file is left
		/// untouched. The old file is deleted before writing because FileMode.CreateNew throws when
		/// the file already exists.
		/// </summary>
		public virtual void Save(string fileName)
		{
			using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
			{
				new System.Runtime.Serialization.Formatters.Soap.SoapFormatter().Serialize(ms, this);
				if (System.IO.File.Exists(fileName))
					System.IO.File.Delete(fileName);
				System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.CreateNew);
				GZip.Status += CompressingProgressChangedEventHandler;
				GZip.Compress(fs, ms.ToArray());
				GZip.Status -= CompressingProgressChangedEventHandler;
				fs.Close();
			}
		}

		#endregion

		#region ISerializable Member

		/// <summary>
		/// The base adds no values; overrides call it first and then add their own.
		/// </summary>
		public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
		}

		#endregion
    }

    #region PortalSettingsFile

    [Serializable()]
    public class PortalSettingsFile : FileBase, System.Runtime.Serialization.ISerializable
    {
		#region CTOR

		public PortalSettingsFile() : base()
        {
        }

		// The special constructor is used to deserialize values. 
		protected PortalSettingsFile(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context):base(info,context)
        {
            // The "data" key must match the one GetObjectData writes; an element that SetObject
            // does not turn into a PortalSettings throws InvalidCastException.
            object[] s = (object[])info.GetValue("data", typeof(object[]));
            foreach (object o in s)
                this.Settings.Add((PortalSettings)FileClassBase.SetObject(o));
        }

		#endregion

		#region Members

		/// <summary>
		/// Field initializers run before any constructor body, so the list already exists when the
		/// deserialization constructor adds to it.
		/// </summary>
		private System.Collections.Generic.List<PortalSettings> _Settings = new System.Collections.Generic.List<PortalSettings>();

		/// <summary>
		/// Only the reference is read-only; callers add and remove entries on the returned list
		/// directly.
		/// </summary>
		public System.Collections.Generic.List<PortalSettings> Settings { get { return this._Settings; } }

		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The array keeps list order, so a save and load round trip preserves the order of
            // entries.
            object[] o = new object[this.Settings.Count];
            for (int x = 0; x < this.Settings.Count; x++)
                o[x] = this.Settings[x].GetObject();
            info.AddValue("data", o);
        }

		/// <summary>
		/// Linear, case-sensitive ordinal comparison; with duplicate names the first entry wins,
		/// and null is returned when nothing matches.
		/// </summary>
		public PortalSettings GetSettingsByName(string name)
		{
			foreach (PortalSettings portal in this.Settings)
				if (portal.Name == name) return portal;
			return null;
		}
		#endregion
	}

	#endregion

	#endregion
}
