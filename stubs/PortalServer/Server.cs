// Stand-in for the cydavia PORTAL server, which can't be had here: a small HttpListener server on a
// loopback port doing the real work of the two calls that cydavia.PortalClient.Worker makes,
// get_infos.php and intern/belegupload.php, with the accounts of a plain INI-style data file.
// Start: mono PortalServer.exe PORT [DATAFILE] [UPLOADFOLDER]
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace PortalServer
{
	public class Server
	{
		static readonly string[] AccountKeys = { "firm", "street", "city", "zip", "phone", "email", "ustid", "stnr", "hrb", "portalid" };
		static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

		readonly HttpListener listener = new HttpListener();
		readonly List<Dictionary<string, string>> accounts = new List<Dictionary<string, string>>();
		readonly string uploadFolder;

		public Server(int port, string dataFile, string uploadFolder)
		{
			this.uploadFolder = uploadFolder;
			Dictionary<string, string> account = null;
			foreach (string line in File.ReadAllLines(dataFile).Select(l => l.Trim()))
			{
				if (line.StartsWith("["))
					accounts.Add(account = new Dictionary<string, string>());
				else if (account != null && line.Contains("=") && !line.StartsWith(";"))
					account[line.Split('=')[0]] = line.Substring(line.IndexOf('=') + 1);
			}
			listener.Prefixes.Add("http://localhost:" + port + "/");
		}

		public void Start()
		{
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			listener.Close();
		}

		void Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); }
				catch (Exception) { return; }
				try { Handle(context); }
				catch (Exception e) { Console.Error.WriteLine(e); }
			}
		}

		void Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			Dictionary<string, string> account = Login(request.QueryString["name"], request.QueryString["pwd"], request.QueryString["pid"]);
			string answer;
			switch (request.Url.AbsolutePath)
			{
				case "/get_infos.php":
					answer = Infos(account);
					break;
				case "/intern/belegupload.php":
					answer = Upload(account, request);
					break;
				default:
					context.Response.StatusCode = 404;
					answer = "";
					break;
			}
			Console.WriteLine(request.HttpMethod + " " + request.Url.AbsolutePath + ": " + answer.Replace("\n", " "));
			byte[] bytes = Encoding.UTF8.GetBytes(answer);
			context.Response.ContentType = "text/plain; charset=utf-8";
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		/// <summary>The account whose user, portal and SHA1 of the password (upper-case hex) match, or null.</summary>
		Dictionary<string, string> Login(string user, string pwd, string portal)
		{
			return accounts.FirstOrDefault(a => Value(a, "user") == user && Value(a, "portal") == portal && Sha1(Value(a, "password")) == pwd);
		}

		static string Value(Dictionary<string, string> account, string key)
		{
			string value;
			return account.TryGetValue(key, out value) ? value : "";
		}

		static string Sha1(string text)
		{
			using (SHA1 sha = SHA1.Create())
				return string.Concat(sha.ComputeHash(Encoding.Default.GetBytes(text)).Select(b => b.ToString("X2")));
		}

		static string Infos(Dictionary<string, string> account)
		{
			if (account == null)
				return "sign=false\n";
			StringBuilder answer = new StringBuilder("sign=" + (Value(account, "sign") == "true" ? "true" : "false") + "\n[account]\n");
			foreach (string key in AccountKeys)
				answer.Append(key + "=" + Value(account, key) + "\n");
			return answer.ToString();
		}

		string Upload(Dictionary<string, string> account, HttpListenerRequest request)
		{
			if (account == null)
				return State(false, "Anmeldung fehlgeschlagen");
			byte[] zip = Part(request, "zip");
			if (zip == null)
				return State(false, "Keine ZIP-Datei gesendet");
			try
			{
				using (ZipArchive archive = new ZipArchive(new MemoryStream(zip)))
					if (!archive.Entries.Any(e => e.Name.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)))
						return State(false, "Keine XML-Datei in der ZIP-Datei");
			}
			catch (InvalidDataException)
			{
				return State(false, "Keine gültige ZIP-Datei");
			}
			Directory.CreateDirectory(uploadFolder);
			File.WriteAllBytes(Path.Combine(uploadFolder, request.QueryString["kdnr"] + "_" + DateTime.Now.Ticks + ".zip"), zip);
			return State(true, "");
		}

		static string State(bool result, string description)
		{
			return "[state]\nresult=" + (result ? "true" : "false") + "\n" + (result ? "" : "description=" + description + "\n");
		}

		/// <summary>The content of the multipart/form-data part with the given name, or null.</summary>
		static byte[] Part(HttpListenerRequest request, string name)
		{
			string type = request.ContentType ?? "";
			int at = type.IndexOf("boundary=");
			if (at < 0)
				return null;
			byte[] body;
			using (MemoryStream memory = new MemoryStream())
			{
				request.InputStream.CopyTo(memory);
				body = memory.ToArray();
			}
			string text = Latin1.GetString(body);
			int part = text.IndexOf("name=\"" + name + "\"");
			int start = part < 0 ? -1 : text.IndexOf("\r\n\r\n", part);
			int end = start < 0 ? -1 : text.IndexOf("\r\n--" + type.Substring(at + 9), start + 4);
			if (end < 0)
				return null;
			return body.Skip(start + 4).Take(end - start - 4).ToArray();
		}
	}

	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: mono PortalServer.exe PORT [DATAFILE] [UPLOADFOLDER]");
				return 1;
			}
			string folder = AppDomain.CurrentDomain.BaseDirectory;
			Server server = new Server(int.Parse(args[0]),
				args.Length > 1 ? args[1] : Path.Combine(folder, "portalserver.ini"),
				args.Length > 2 ? args[2] : Path.Combine(folder, "uploads"));
			server.Start();
			Console.WriteLine("Portal server stand-in on http://localhost:" + args[0] + "/");
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
