/*
 * Runs the voucher upload end to end against a PortalServer.Server on a free loopback port, with
 * accounts from portalserver.ini beside the assembly. xUnit makes a new instance per test, so each
 * test gets fresh upload, source and error folders and its own server, which Dispose stops. A test
 * writes voucher files, starts PortalService with one configuration and waits on the folders,
 * pu.log or a TcpListener acting as portal, mail server or proxy. It then checks the uploaded zip,
 * the error folder, the mail or the proxied request line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Xunit;

namespace cydavia.PortalClient.Tests
{
	/// <summary>
	/// Der Belegupload: Worker, wie PortalService ihn startet, gegen das Portal-Server-Stand-in auf loopback.
	/// </summary>
	public class WorkerTests : IDisposable
	{
		readonly string uploads = Service.NewFolder();
		readonly string source = Service.NewFolder();
		readonly string error = Service.NewFolder();
		readonly PortalServer.Server portal;
		/// <summary>
		/// Field initializers run before the constructor body, so the port is chosen before the
		/// server is built on it.
		/// </summary>
		readonly int port = FreePort();

		public WorkerTests()
		{
			portal = new PortalServer.Server(port, Service.File("portalserver.ini"), uploads);
			portal.Start();
		}

		public void Dispose() { portal.Stop(); }

		/// <summary>
		/// Binding port 0 lets the system pick a free port. The listener is stopped right away so
		/// the server can bind that number.
		/// </summary>
		static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// A voucher is a .pdf with a bare header and a key=value .ini naming customer K100, the
		/// recipient, totals and one position. The values with '&amp;' and 'ö' are checked later as
		/// they come back out of the XML, and any extra lines are appended at the end.
		/// </summary>
		void WriteVoucher(string voucher, string lines)
		{
			File.WriteAllText(Path.Combine(source, voucher + ".pdf"), "%PDF-1.4");
			File.WriteAllText(Path.Combine(source, voucher + ".ini"), "kdnr=K100\ntyp=RECHNUNG\nfirma=Kunde & Söhne AG\nstr=Weg 2\nplz=54321\nort=Kundendorf\n" +
				"beleg=" + voucher + "\ndatum=01.12.2026\nbrutto=119,00\npdffile=" + voucher + ".pdf\nheader.CURRENCY=EUR\npos1.POS_TEXT=Strom & Gas\npos1.POS_AMOUNT=119,00\n" + lines);
		}

		PortalService StartWith(string voucher, string password, string ini)
		{
			WriteVoucher(voucher, "");
			return Service.Start(ini, Settings(port, password));
		}

		/// <summary>
		/// UseSSL is off because the local server listens on plain http. ServerName carries host
		/// and port together.
		/// </summary>
		PortalSettings Settings(int serverPort, string password)
		{
			return new PortalSettings
			{
				Name = "Upload", ServerName = "localhost:" + serverPort, UseSSL = false, PortalName = "demo", User = "demo", Password = password,
				SourceFolder = source, ErrorFolder = error, XMLSchema = Service.File("XMLSchema.xml"), Interval = 60
			};
		}

		[Fact]
		public void Upload_SendsTheVoucherZip_AndDeletesTheSources()
		{
			WriteVoucher("R1001", "csvfile=R1001.csv\n");
			File.WriteAllText(Path.Combine(source, "R1001.csv"), "Menge;Preis");
			PortalService service = Service.Start("", Settings(port, "demo"));
			// An empty source folder shows the upload is done and the sources are deleted.
			Service.WaitFor(() => Directory.GetFiles(source).Length == 0);
			Service.Stop(service);

			string zip = Directory.GetFiles(uploads).Single();
			Assert.StartsWith("K100_", Path.GetFileName(zip));
			using (ZipArchive archive = ZipFile.OpenRead(zip))
			{
				Assert.Equal(new[] { "R1001.cfg", "R1001.csv", "R1001.ini", "R1001.pdf", "R1001.xml" }, archive.Entries.Select(e => e.Name).OrderBy(n => n));
				XmlDocument xml = new XmlDocument();
				xml.Load(archive.GetEntry("R1001.xml").Open());
				Assert.Contains("<xsl:copy-of select=\".\"/>", xml.SelectSingleNode("//DataTransformation").InnerText);
				Assert.Equal("R1001", xml.SelectSingleNode("//*[@itemId='VOUCHER_ID']/@value").Value);
				Assert.Equal("Strom & Gas", xml.SelectSingleNode("//DataItem/*[@itemId='POS_TEXT']/@value").Value);
				Assert.Equal("4711", xml.SelectSingleNode("//VOUCHER_ORIGINATOR/PORTAL_BILLER_ID").InnerText);
				Assert.Equal("Kunde & Söhne AG", xml.SelectSingleNode("//VOUCHER_RECIPIENT/COMPANY").InnerText);
				Assert.Equal("Kopf BELEGKOPF", xml.SelectSingleNode("//DataItemGroup/@domain").Value + " " + xml.SelectSingleNode("//DataItemGroup/@itemId").Value);
				string ini = new StreamReader(archive.GetEntry("R1001.ini").Open()).ReadToEnd();
				// This ini is not the source file: it carries SIGN=true and the voucher type under
				// _BELEGE.BELEGART.
				Assert.Contains("SIGN=true", ini);
				Assert.Contains("_BELEGE.BELEGART=RECHNUNG", ini);
				Assert.Equal("Menge;Preis", new StreamReader(archive.GetEntry("R1001.csv").Open()).ReadToEnd());
			}
		}

		[Fact]
		public void Stop_WhileAFileWaitsForAFreeThread_KeepsItsSources()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			ManualResetEvent release = new ManualResetEvent(false);
			new Thread(() => HoldingPortal(listener, release)) { IsBackground = true }.Start();
			// The worker's XML for each voucher is expected in the temp folder. Deleting it first
			// lets the count below show which voucher got that far.
			string[] xml = new[] { "R1003", "R1004" }.Select(v => Path.Combine(Path.GetTempPath(), v + ".xml")).ToArray();
			foreach (string file in xml)
			{
				File.Delete(file);
				WriteVoucher(Path.GetFileNameWithoutExtension(file), "");
			}
			PortalService service = Service.Start("", Settings(((IPEndPoint)listener.LocalEndpoint).Port, "demo"));
			// One voucher is held at the portal, so the other waits for a free thread, as the log
			// shows.
			Service.WaitFor(() => Service.Log().Contains("Waiting for free thread"));

			Thread stop = new Thread(() => Service.Stop(service));
			stop.Start();
			Service.WaitFor(() => xml.Count(File.Exists) == 1);
			// The voucher without an XML file is the one that was still waiting. After release,
			// only its ini and pdf may remain in the source folder.
			string waiting = Path.GetFileNameWithoutExtension(xml.Single(x => !File.Exists(x)));
			release.Set();
			stop.Join();
			listener.Stop();

			Assert.Equal(new[] { waiting + ".ini", waiting + ".pdf" }, Directory.GetFiles(source).Select(Path.GetFileName).OrderBy(n => n));
		}

		/// <summary>Ein Portal, das get_infos.php gleich beantwortet und jeden Upload hält, bis release gesetzt ist.</summary>
		static void HoldingPortal(TcpListener listener, ManualResetEvent release)
		{
			// Each connection gets its own background thread, so a held upload doesn't block other
			// requests. The loop ends when stopping the listener makes AcceptTcpClient throw.
			while (true)
			{
				TcpClient client;
				try { client = listener.AcceptTcpClient(); }
				catch (Exception) { return; }
				new Thread(() =>
				{
					using (client)
					{
						NetworkStream stream = client.GetStream();
						string head = "";
						int b;
						// Reads the request head byte by byte up to the blank line, then skips as
						// many body bytes as Content-Length gives, so the whole request is
						// consumed before answering.
						while (!head.EndsWith("\r\n\r\n") && (b = stream.ReadByte()) >= 0)
							head += (char)b;
						Match length = Regex.Match(head, "Content-Length: *(\\d+)", RegexOptions.IgnoreCase);
						for (int n = length.Success ? int.Parse(length.Groups[1].Value) : 0; n > 0 && stream.ReadByte() >= 0; n--) { }
						// WaitOne is reached only for upload requests and returns true once
						// release is set, which gives a success state. Any other request gets a
						// signed account answer at once.
						string body = head.Contains("belegupload") && release.WaitOne() ? "[state]\nresult=true\n" : "sign=true\n[account]\nfirm=Muster\n";
						byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + body.Length + "\r\n\r\n" + body);
						stream.Write(answer, 0, answer.Length);
					}
				}) { IsBackground = true }.Start();
			}
		}

		[Fact]
		public void RefusedLogin_MovesTheFilesToTheErrorFolder_AndMailsTheError()
		{
			TcpListener smtp = new TcpListener(IPAddress.Loopback, 0);
			smtp.Start();
			string mail = null;
			Thread server = new Thread(() => mail = ReceiveMail(smtp)) { IsBackground = true };
			server.Start();

			// The wrong password makes the server refuse the login. ErrorMail and the SMTP keys
			// point the error mail at the local receiver.
			PortalService service = StartWith("R1002", "falsch", "ErrorMail=1\nSMTPServer=localhost\nSMTPPort=" + ((IPEndPoint)smtp.LocalEndpoint).Port +
				"\nSMTPSender=uploader@localhost\nSMTPRecipient=admin@localhost\nSMTPSubject=Uploadfehler\n");
			Service.WaitFor(() => Directory.GetFiles(source).Length == 0 && !server.IsAlive);
			Service.Stop(service);
			smtp.Stop();

			Assert.Empty(Directory.GetFiles(uploads));
			Assert.Equal(new[] { "R1002.csv", "R1002.ini", "R1002.pdf", "R1002.xml" }, Directory.GetFiles(error).Select(Path.GetFileName).OrderBy(n => n));
			Assert.Contains("RCPT TO:<admin@localhost>", mail);
			Assert.Contains("Subject: Uploadfehler", mail);
			Assert.Contains("Anmeldung fehlgeschlagen", mail);
		}

		[Fact]
		public void WebRequests_GoThroughTheProxyOfPortalUploaderIni()
		{
			TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
			proxy.Start();
			string requestLine = null;
			Thread server = new Thread(() =>
			{
				using (TcpClient client = proxy.AcceptTcpClient())
				using (StreamReader reader = new StreamReader(client.GetStream()))
				{
					requestLine = reader.ReadLine();
					// Reads up to the blank line that ends the headers before answering.
					// Content-Length 9 is the length of sign=true.
					while (reader.ReadLine() != "") { }
					byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: 9\r\n\r\nsign=true");
					client.GetStream().Write(answer, 0, answer.Length);
				}
			}) { IsBackground = true };
			server.Start();
			// ProxySettings.INI is replaced with one naming the local listener, so HttpProxy
			// builds a WebProxy for it.
			ProxySettings.INI = new IniFile();
			ProxySettings.INI["ProxyServer"] = "localhost";
			ProxySettings.INI["ProxyPort"] = ((IPEndPoint)proxy.LocalEndpoint).Port.ToString();

			Worker worker = new Worker(new PortalSettings { Name = "Proxy", ServerName = "portal.example", UseSSL = false }, null, null, null);
			byte[] answerBody = worker.WebRequest(worker.RequestURL + "get_infos.php", worker.RequestParam);
			proxy.Stop();

			Assert.Equal("sign=true", Encoding.UTF8.GetString(answerBody));
			// A request sent through a proxy carries the absolute URL in its request line. This
			// line therefore shows that the call went to the listener and not to portal.example,
			// along with the query the worker built.
			Assert.StartsWith("GET http://portal.example/get_infos.php?name=&pwd=DA39A3EE5E6B4B0D3255BFEF95601890AFD80709&uploader=1&pid= ", requestLine);
		}

		/// <summary>Ein SMTP-Empfänger für genau eine Mail; gibt das Protokoll des Gesprächs zurück.</summary>
		static string ReceiveMail(TcpListener listener)
		{
			// Speaks just enough SMTP: 220 as greeting, 250 to each command, and 354 to DATA,
			// after which it logs message lines up to the lone dot. It replies 221 to QUIT, which
			// ends the conversation. AutoFlush sends every reply at once.
			StringBuilder log = new StringBuilder();
			using (TcpClient client = listener.AcceptTcpClient())
			using (StreamReader reader = new StreamReader(client.GetStream()))
			using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
			{
				writer.WriteLine("220 localhost");
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					log.AppendLine(line);
					if (line.StartsWith("DATA"))
					{
						writer.WriteLine("354 go ahead");
						while ((line = reader.ReadLine()) != null && line != ".")
							log.AppendLine(line);
						writer.WriteLine("250 ok");
					}
					else if (line.StartsWith("QUIT"))
					{
						writer.WriteLine("221 bye");
						break;
					}
					else
						writer.WriteLine("250 ok");
				}
			}
			return log.ToString();
		}
	}
}
