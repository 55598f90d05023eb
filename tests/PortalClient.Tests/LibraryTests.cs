/*
 * Tests the shared library pieces: the settings file of PortalSettingsFile and FileBase, IniFile,
 * Crypting, GZip progress events, IsolatedFileSystem and Logging. Each is written and read back,
 * with edge cases such as a missing key, a missing file and a failed save. Some tests change
 * static GZip members or write pudebug.log beside the assembly, and the assembly attribute runs
 * all tests one at a time so these don't collide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace cydavia.PortalClient.Tests
{
	public class LibraryTests
	{
		[Fact]
		public void SettingsFile_RoundTripsThroughFileBase_WithThePasswordEncrypted()
		{
			PortalSettingsFile dat = new PortalSettingsFile();
			dat.Settings.Add(new PortalSettings { Name = "Rechnungen", ServerName = "localhost:8080", User = "demo", Password = "geheim", Threads = 3, Enabled = false });
			string file = Path.GetTempFileName();
			dat.Save(file);

			// GetObject gives the stored bytes of the entry. Read as UTF-8 text, they must hold
			// the DES-encrypted password and not the plain one.
			string soap = Encoding.UTF8.GetString((byte[])dat.Settings[0].GetObject());
			Assert.DoesNotContain("geheim", soap);
			Assert.Contains(Crypting.DESEncrypt("geheim", "<ENCRYPTION_KEY_PLACEHOLDER>"), soap);

			PortalSettingsFile loaded = (PortalSettingsFile)FileBase.Load(file);
			PortalSettings settings = loaded.GetSettingsByName("Rechnungen");
			Assert.True(settings.Equals(dat.Settings[0]));
			Assert.Equal("geheim", settings.Password);
			Assert.Null(loaded.GetSettingsByName("Andere"));

			// Eine Datei mit einem anderen Typ als den Einstellungen wird nicht geladen
			string foreign = Path.GetTempFileName();
			// A Version object, SOAP-serialized and packed with GZip.Compress, becomes the file's
			// content, and Load must reject it with SerializationException.
			using (MemoryStream ms = new MemoryStream())
			{
				new SoapFormatter().Serialize(ms, new Version(1, 2));
				using (FileStream fs = File.Create(foreign))
					GZip.Compress(fs, ms.ToArray());
			}
			Assert.Throws<SerializationException>(() => FileBase.Load(foreign));

			// Scheitert das Speichern, bleibt die alte Datei erhalten
			dat.Settings.Add(null);
			Assert.ThrowsAny<Exception>(() => dat.Save(file));
			Assert.Equal("geheim", ((PortalSettingsFile)FileBase.Load(file)).GetSettingsByName("Rechnungen").Password);
		}

		[Fact]
		public void IniFile_KeysIgnoreCase_EmptyValuesRemove_AndSurviveSaveLoad()
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "SMTPServer=localhost\r\nohne Gleichheitszeichen\nURL=http://x/?a=b\n");
			IniFile ini = new IniFile(file, true);
			Assert.Equal("localhost", ini["smtpserver"]);
			Assert.Equal("http://x/?a=b", ini["URL"]);
			Assert.Equal("", ini["fehlt"]);

			// Writing with another case updates the existing SMTPServer entry and keeps its
			// spelling. An empty value removes URL and a new key is appended, so the reloaded keys
			// are SMTPServer, then neu.
			ini["SMTPSERVER"] = "mail";
			ini["URL"] = "";
			ini["neu"] = "1";
			Assert.True(ini.Save());
			IniFile reloaded = new IniFile(file, true);
			Assert.Equal(new[] { "SMTPServer", "neu" }, reloaded.Data.AllKeys);
			Assert.Equal("mail", reloaded["SMTPServer"]);
			Assert.False(new IniFile().Load(file + ".fehlt"));
		}

		[Fact]
		public void Crypting_RoundTrips()
		{
			Assert.Equal("Hallo Welt", Crypting.Decrypt(Crypting.Encrypt("Hallo Welt", "schluessel"), "schluessel"));
			Assert.NotEqual(Crypting.String2base64("Hallo Welt"), Crypting.Encrypt("Hallo Welt", "schluessel"));
			string des = Crypting.DESEncrypt("Passwört", "schluessel");
			Assert.Equal("Passwört", Crypting.DESDecrypt(des, "schluessel"));
			Assert.Equal("äöü", Crypting.base642String(Crypting.String2base64("äöü")));
		}

		[Fact]
		public void GZip_ReportsProgress_WhenFireEventsIsSet()
		{
			byte[] data = new byte[300000];
			new Random(1).NextBytes(data);
			List<int> progress = new List<int>();
			GZip.StatusEvent handler = (total, current, percent) => progress.Add(percent);
			GZip.Status += handler;
			GZip.FireEvents = true;
			try
			{
				byte[] packed = null;
				GZip.Compress(data, ref packed);
				// UncompressedLength must read the original size back out of the packed bytes, and
				// compression must report rising percentages that end at 100.
				Assert.Equal(data.Length, GZip.UncompressedLength(packed));
				Assert.Equal(100, progress.Last());
				Assert.True(progress.SequenceEqual(progress.OrderBy(p => p)));
				progress.Clear();
				Assert.Equal(data, GZip.Decompress(packed));
				Assert.NotEmpty(progress);
			}
			finally
			{
				// The static GZip state is restored even when an assertion fails, so later tests
				// don't fire events into this handler.
				GZip.FireEvents = false;
				GZip.Status -= handler;
			}
		}

		[Fact]
		public void IsolatedStorageFiles_AndLogging()
		{
			using (StreamWriter writer = new StreamWriter(IsolatedFileSystem.CreateFile("test.txt", true)))
				writer.Write("Inhalt");
			Assert.True(IsolatedFileSystem.FileExists("test.txt", true));
			using (StreamReader reader = new StreamReader(IsolatedFileSystem.ReadFile("test.txt", true, false)))
				Assert.Equal("Inhalt", reader.ReadToEnd());
			Assert.True(IsolatedFileSystem.DeleteFile("test.txt", true));
			Assert.False(IsolatedFileSystem.DeleteFile("test.txt", true));
			Assert.Null(IsolatedFileSystem.ReadFile("test.txt", true, false));

			string debug = Path.Combine(IsolatedFileSystem.AssemblyPath, "pudebug.log");
			// Logging.Write only writes when pudebug.log already exists. With the file deleted,
			// nothing is created; once the file exists, the message is appended after a tab and
			// ends with a newline.
			File.Delete(debug);
			Logging.Write("ohne Datei");
			Assert.False(File.Exists(debug));
			File.WriteAllText(debug, "");
			Logging.Write("mit Datei");
			string log = Path.GetTempFileName();
			Logging.Log("Eintrag", "Test", log);
			Assert.EndsWith("\tmit Datei" + Environment.NewLine, File.ReadAllText(debug));
			Assert.Contains("\tTest\t", File.ReadAllText(log));
			File.Delete(debug);
		}
	}
}
