using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Xunit;

namespace cydavia.PortalClient.Tests
{
	/// <summary>
	/// Der Upload-Job: Worker, wie PortalService ihn startet, gegen das Portal-Server-Stand-in auf loopback.
	/// </summary>
	public class WorkerTests : IDisposable
	{
		readonly string uploads = Service.NewFolder();
		readonly string source = Service.NewFolder();
		readonly string error = Service.NewFolder();
		readonly PortalServer.Server portal;
		readonly int port = FreePort();

		public WorkerTests()
		{
			portal = new PortalServer.Server(port, Service.File("portalserver.ini"), uploads);
			portal.Start();
		}

		public void Dispose() { portal.Stop(); }

		static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		PortalService StartWith(string voucher, string password, string ini)
		{
			File.WriteAllText(Path.Combine(source, voucher + ".pdf"), "%PDF-1.4");
			File.WriteAllText(Path.Combine(source, voucher + ".ini"), "kdnr=K100\ntyp=RECHNUNG\nfirma=Kunde AG\nstr=Weg 2\nplz=54321\nort=Kundendorf\n" +
				"beleg=" + voucher + "\ndatum=01.12.2026\nbrutto=119,00\npdffile=" + voucher + ".pdf\nheader.CURRENCY=EUR\npos1.POS_TEXT=Strom\npos1.POS_AMOUNT=119,00\n");
			return Service.Start(ini, new PortalSettings
			{
				Name = "Upload", ServerName = "localhost:" + port, UseSSL = false, PortalName = "demo", User = "demo", Password = password,
				SourceFolder = source, ErrorFolder = error, XMLSchema = Service.File("XMLSchema.xml"), Interval = 60
			});
		}

		[Fact]
		public void Upload_SendsTheVoucherZip_AndDeletesTheSources()
		{
			PortalService service = StartWith("R1001", "demo", "");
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
				Assert.Equal("Strom", xml.SelectSingleNode("//DataItem/*[@itemId='POS_TEXT']/@value").Value);
				Assert.Equal("4711", xml.SelectSingleNode("//VOUCHER_ORIGINATOR/PORTAL_BILLER_ID").InnerText);
				Assert.Contains("SIGN=true", new StreamReader(archive.GetEntry("R1001.ini").Open()).ReadToEnd());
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
					while (reader.ReadLine() != "") { }
					byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: 9\r\n\r\nsign=true");
					client.GetStream().Write(answer, 0, answer.Length);
				}
			}) { IsBackground = true };
			server.Start();
			ProxySettings.INI = new IniFile();
			ProxySettings.INI["ProxyServer"] = "localhost";
			ProxySettings.INI["ProxyPort"] = ((IPEndPoint)proxy.LocalEndpoint).Port.ToString();

			Worker worker = new Worker(new PortalSettings { Name = "Proxy", ServerName = "portal.example", UseSSL = false }, null, null, null);
			byte[] answerBody = worker.WebRequest(worker.RequestURL + "get_infos.php", worker.RequestParam);
			proxy.Stop();

			Assert.Equal("sign=true", Encoding.UTF8.GetString(answerBody));
			Assert.StartsWith("GET http://portal.example/get_infos.php?name=&pwd=DA39A3EE5E6B4B0D3255BFEF95601890AFD80709&uploader=1&pid= ", requestLine);
		}

		/// <summary>Ein SMTP-Empfänger für genau eine Mail; gibt das Protokoll des Gesprächs zurück.</summary>
		static string ReceiveMail(TcpListener listener)
		{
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
