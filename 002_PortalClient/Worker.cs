/*
 * Polls a source folder for .ini control files and turns each one into a zipped upload sent to a
 * portal server. For every control file, WorkFile asks the server for customer data and writes a
 * .cfg and an upload .ini to the temp folder. When the control file names no XML or CSV file, it
 * also generates those there. It then starts a background UploadThread, which zips the files,
 * posts them and either deletes the sources or moves them to the error folder. THREADLOCK guards
 * the running-upload counter and the interrupt flag. WorkFile caps uploads at Config.Threads, and
 * DoAction waits for all uploads to finish before raising OnDone.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Threading;

namespace cydavia.PortalClient
{
	/// <summary>
	/// Arbeitsthread der die Dateiübernahme durchführt
	/// </summary>
	public class Worker
	{
		#region Private Variablen
		//Config Daten
		private PortalSettings _Config;
		/// <summary>
		/// Lock object for _ThreadsRunning, _Interrupt and the locked property getters; WorkFile
		/// and UploadThread also take it to change the upload counter from several threads.
		/// </summary>
		private object THREADLOCK=new object();
		/// <summary>
		/// Set to true while DoAction is processing and back to false when it returns or drains its
		/// uploads; read from outside through the Running property.
		/// </summary>
		private bool _Running;
		/// <summary>
		/// Set from outside through Interrupt; DoAction, its interval wait and WorkFile's wait for
		/// a free slot poll it to stop early.
		/// </summary>
		private bool _Interrupt;
		//Verbindungen
		private PortalService PortalService;
		/// <summary>
		/// Windows event log for error entries; every WriteEntry call sits in an empty catch, so a
		/// failing event log never stops file processing.
		/// </summary>
		private EventLog LOG;
		private PortalSettingsFile DAT;
		//Anzahl Threads
		private int _ThreadsRunning;

		#endregion

		#region public Events
		/// <summary>
		/// Event das bei Beendigung der Arbeit ausgelöst wird
		/// </summary>
		public delegate void DoneDelegate(Worker worker); //Delegate für Events
		/// <summary>
		/// Backing delegate of OnDone; the add and remove accessors are synchronized on the
		/// instance, and DoAction invokes it in its outermost finally.
		/// </summary>
		private DoneDelegate _OnDone; //delegate Event
        public event DoneDelegate OnDone { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] add { _OnDone += value; } [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] remove { _OnDone -= value; } } //Event
		#endregion

		#region Public Function
		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="config">Konfigurationsdaten</param>
		public Worker(PortalSettings config, PortalService portalService, EventLog log, PortalSettingsFile dat)
		{
			//Verbindungen aufbauen
			DAT=dat;
			LOG=log;
			PortalService=portalService;
			_Config=config;
			Log("Instance created");
		}

		/// <summary>
		/// Laufende Threads
		/// </summary>
		public int ThreadsRunning
		{
			get
			{
				// The count is changed by several upload threads, so it is read under the same
				// lock that guards the increments and decrements.
				lock(THREADLOCK)
				{
					return _ThreadsRunning;
				}
			}
		}
		/// <summary>
		/// Konfiguration
		/// </summary>
		public PortalSettings Config
		{
			get
			{
				lock(THREADLOCK)
				{
					return _Config;
				}
			}
		}
		/// <summary>
		/// Prüft ob der Prozess noch läuft
		/// </summary>
		public bool Running
		{
			get
			{
				lock(THREADLOCK)
				{
					return _Running;
				}
			}
		}
		/// <summary>
		/// Fordert die Unterbrechung des Prozesses an bzw. prüft sie
		/// </summary>
		public bool Interrupt
		{
			get
			{
				lock(THREADLOCK)
				{
					return _Interrupt;
				}
			}
			set
			{
				lock(THREADLOCK)
				{
					_Interrupt=value;
				}
			}
		}

		/// <summary>
		/// Request URL
		/// </summary>
		public string RequestURL
		{
			get
			{
				string url="http";
				if(Config.UseSSL)
					url+="s";
				url+="://"+Config.ServerName+"/";
				return url;
			}
		}
		/// <summary>
		/// Request Parameter
		/// </summary>
		public NameValueCollection RequestParam
		{
			get
			{
				NameValueCollection param=new NameValueCollection();
				param["name"]=Config.User;
				//PWD muß SHA1 haben
				StringBuilder sb=new StringBuilder();
				// The password is sent as the uppercase hex SHA1 of its bytes in the system
				// default encoding; the 20 hash bytes become 40 hex characters.
				foreach(byte b in SHA1.Create().ComputeHash(Encoding.Default.GetBytes(Config.Password)))
				{
					sb.Append(string.Format("{0:X2}", b));
				}
				param["pwd"]=sb.ToString();
				// A new collection is built on each read, so callers can add their own keys (kdnr,
				// itemId, type) without affecting other requests.
				param["uploader"]="1";
				param["pid"]=Config.PortalName;
				return param;
			}
		}

		/// <summary>
		/// Arbeitsthread starten
		/// </summary>
		public void Work()
		{
			Log("Start to work");
			//Worker in einem eigenen Thread ausführen
			new Thread(new ThreadStart(delegate(){
				DoAction();
			})).Start();
		}
		/// <summary>
		/// Die Arbeit erledigen
		/// </summary>
		public void DoAction()
		{
			try
			{
				// An interrupt requested before start returns here, but the outer finally still
				// raises OnDone, so listeners are notified either way.
				if(Interrupt)
				{
					Log("Interrupted");
					return;
				}
				Log("Doing actions");
				_Running=true;
				try
				{
					try
					{
						//Dateien abarbeiten
						string[] files=Directory.GetFiles(Config.SourceFolder, "*.ini");
						// WorkFile returns as soon as it has started the upload thread for a file,
						// so this loop does not wait for uploads; they are drained in the finally
						// below.
						for(int i=0;i<files.Length;i++)
						{
							// Stops before the next control file; uploads already started keep
							// running, and the finally still waits for them.
							if(Interrupt)
							{
								Log("Interrupted");
								_Running=false;
								return;
							}
							Log("Working file "+(i+1)+"/"+files.Length+": \""+files[i]+"\"");
							WorkFile(files[i]);
						}
						//Aufwarten fürs Interval
						for(int i=0;i<Config.Interval*4;i++)
						{
							// Waits Config.Interval seconds in 250 ms steps so an interrupt is
							// noticed within a quarter second, e.g. Interval 60 gives 240 sleeps.
							Thread.Sleep(250);
							if(Interrupt)
								break;
						}
					}
				    catch (Exception ex)
				    {
						// A failure here (e.g. an unreadable source folder) is logged, mailed and
						// written to the event log, and the run then ends normally through the
						// finally blocks.
						Log("Error: "+ex.Message);
				        Logging.Write(ex.ToString());
				        PortalService.MailError(ex.ToString());
						try
						{
							LOG.WriteEntry(Config.Name+": Error doing action: "+ex.ToString(),EventLogEntryType.Error);
						}
						catch
						{
						}
					}
				}
				finally
				{
					// Blocks until every UploadThread has decremented the counter, so "Actions
					// done", _Running=false and OnDone only happen after all uploads have finished
					// or failed.
					while(ThreadsRunning>0)
					{
						Thread.Sleep(100);
					}
					Log("Actions done");
					_Running=false;
				}
			}
			finally
			{
				//Done-Event auslösen
				if(_OnDone!=null)
					_OnDone(this);
			}
		}
		/// <summary>
		/// Delegate für WorkFile
		/// </summary>
		/// <param name="f"></param>
		private delegate void WorkFileDelegate(string f);
		/// <summary>
		/// Eine Datei bearbeiten
		/// </summary>
		/// <param name="f"></param>
		private void WorkFile(string f)
		{
			//Steuerdatei
			IniFile currentFile=null;
			try
			{
				Log("Loading configuration from \""+f+"\"");
				// Loads the control file; the keys read below (kdnr, typ, firma, datum, pos…,
				// header…) all come from it.
				currentFile=new IniFile(f,true);

				NameValueCollection param=RequestParam;
				// Asks get_infos.php for the customer record and its settings, identified by
				// customer number and voucher type.
				param["kdnr"]=currentFile["kdnr"];
				param["itemId"]=currentFile["typ"];
				param["type"]="2";
				// WebRequest returns null after an error, so GetString then throws and the file
				// goes to the catch below and into the error folder.
				string data=Encoding.UTF8.GetString(WebRequest(RequestURL+"get_infos.php",param));
				// Server answer parsed into "section.key" entries; customer["sign"] and the
				// account.* values in CreateXML are read from it.
				IniFile customer=CreateIni(data);

				//cfg-Datei schreiben
				IniFile newCust=new IniFile();
				// Customer master data is copied field by field from the control file into a .cfg
				// file in temp that is named after the control file.
				newCust["login"]=currentFile["kdnr"];
				newCust["firm"]=currentFile["firma"];
				newCust["name"]=currentFile["name"];
				newCust["surname"]=currentFile["vorname"];
				newCust["street"]=currentFile["str"];
				newCust["zip"]=currentFile["plz"];
				newCust["city"]=currentFile["ort"];
				newCust["email"]=currentFile["email"];
				newCust["phone"]=currentFile["tel"];
				newCust["ustID"]=currentFile["ustid"];
				newCust["hrb"]=currentFile["hrb"];
				//Datei schreiben
				newCust.Save(Path.Combine(Path.GetTempPath(),Path.GetFileNameWithoutExtension(currentFile.FileName)+".cfg"));

				//Upload Datei schreiben
				IniFile upload=new IniFile();
				// The upload .ini gets the control file's base name but lives in the temp folder,
				// so it does not overwrite the control file in the source folder.
				upload["WEBUSER"]=currentFile["kdnr"];
				upload["_BELEGE.BELEGDATUM"]=currentFile["datum"];
				upload["_BELEGE.BRUTTOBETRAG"]=currentFile["brutto"];
				upload["_BELEGE.BELEGNUMMER"]=currentFile["beleg"];
				upload["_BELEGE.BELEGART"]=currentFile["typ"];
				// Only the exact server value "true" enables signing; any other or missing value
				// becomes "false".
				upload["SIGN"]=(customer["sign"]=="true")?"true":"false";
				upload.Save(Path.Combine(Path.GetTempPath(),Path.GetFileNameWithoutExtension(currentFile.FileName)+".ini"));

				// With no XML named by the control file, CreateXML builds one from the template
				// and stores its full temp path in currentFile["xmlfile"].
				if(currentFile["xmlfile"]=="")
				{
					Log("Need to create a XML file for \""+f+"\"");
					CreateXML(currentFile, customer, upload);
				}
				if(currentFile["csvfile"]=="")
				{
					Log("Need to create an empty CSV file for \""+f+"\"");
					IniFile csv=new IniFile();
					// The empty CSV goes to temp under the control file's base name; storing the
					// full path in currentFile lets UploadThread add it and DeleteSource remove it
					// later.
					string file=Path.Combine(Path.GetTempPath(),Path.GetFileNameWithoutExtension(currentFile.FileName)+".csv");
					if(File.Exists(file))
					{
						Log("Deleting existing file \""+file+"\"");
						File.Delete(file);
					}
					currentFile["csvfile"]=file;
					csv.Save(file);
				}


				//Daten zusammenführen, verpacken und übertragen
				Log("Ready to create upload \""+f+"\"...");
				// Waits while the upload limit is reached, e.g. with Threads = 3 and three uploads
				// running it polls every 250 ms; waitmsg keeps the log message to a single line.
				bool waitmsg=false;
				//Warten bis Threads frei werden
				while(ThreadsRunning>=Config.Threads)
				{
					if(!waitmsg)
					{
						Log("Waiting for free thread...");
						waitmsg=true;
					}
					Thread.Sleep(250);
					// On interrupt only the temp copies are removed and the function returns
					// without starting an upload, so the control file and its sources stay in the
					// source folder for the next run.
					if(Interrupt)
					{
						//Löschen der in der currentFile genannten Dateien aus Temp, die Quellen bleiben für den nächsten Lauf
						DeleteSource(Path.Combine(Path.GetTempPath(),currentFile["pdffile"]));
						DeleteSource(Path.Combine(Path.GetTempPath(),currentFile["tifffile"]));
						DeleteSource(Path.Combine(Path.GetTempPath(),currentFile["xmlfile"]));
						DeleteSource(Path.Combine(Path.GetTempPath(),currentFile["csvfile"]));
						DeleteSource(Path.Combine(Path.GetTempPath(),currentFile["zipfile"]));
						return;
					}
				}
				Log("Running upload thread...");
				// The counter is raised before the thread starts, so the next file's wait loop and
				// DoAction's drain already count this upload; UploadThread lowers it on both of
				// its exits.
				lock(THREADLOCK)
				{
					_ThreadsRunning++;
				}
				// Background thread, so a running upload does not keep the process alive on its
				// own.
				new Thread(new ThreadStart(delegate(){
					UploadThread(f,currentFile,upload,newCust);
				})){IsBackground=true}.Start();
				Log("File done.");
			}
		    catch (Exception ex)
		    {
				Log("Prepare file error: "+ex.Message);
		        Logging.Write(ex.ToString());
		        PortalService.MailError(ex.ToString());
				try
				{
					LOG.WriteEntry(Config.Name+": Prepare file \""+f+"\" error: "+ex.ToString(),EventLogEntryType.Error);
				}
				catch
				{
				}
				// Preparation failed: every file named by the control file and the control file
				// itself are moved to the error folder, from the source or the temp folder.
				if(currentFile!=null)
				{
					Move2Error(currentFile["pdffile"]);
					Move2Error(currentFile["tifffile"]);
					Move2Error(currentFile["xmlfile"]);
					Move2Error(currentFile["csvfile"]);
					Move2Error(currentFile["zipfile"]);
					Move2Error(Path.GetFileName(f));
				}
			}
		}

		/// <summary>
		/// Führt den Upload in einem Thread aus
		/// </summary>
		/// <param name="f"></param>
		/// <param name="currentFile"></param>
		/// <param name="upload"></param>
		private void UploadThread(string f, IniFile currentFile, IniFile upload, IniFile newCust)
		{
			// The zip goes to the temp folder under the upload .ini's base name and is rebuilt
			// from scratch on each attempt.
			string zip=Path.Combine(Path.GetTempPath(),Path.GetFileNameWithoutExtension(upload.FileName)+".zip");
			try
			{
				Log("File \""+f+"\" is Thread "+System.Threading.Thread.CurrentThread.ManagedThreadId+" (#"+ThreadsRunning+")");
				Log("Creating upload for \""+f+"\"...");
				int trys=0;
				// Building the zip is retried, since a file may still be locked; the loop ends
				// with break on success or by rethrowing after the fifth failure.
				while(true)
				{
					try
					{
						//Zip-Datei erstellen
						if(File.Exists(zip))
							File.Delete(zip);
						using(Ionic.Zip.ZipFile zip_file = new Ionic.Zip.ZipFile())
						{
							//Alle für den Upload benötigten Dateien hinzufügen
							if(currentFile["pdffile"]!="")
							{
								Log("Adding PDF \""+currentFile["pdffile"]+"\"...");
								// Names from the control file are combined with the source folder;
								// full temp paths set by WorkFile or CreateXML are rooted, and
								// Path.Combine then returns them unchanged.
								zip_file.AddFile(Path.Combine(Config.SourceFolder,currentFile["pdffile"]),"");
							}
							if(currentFile["tifffile"]!="")
							{
								Log("Adding TIFF \""+currentFile["tifffile"]+"\"...");
								zip_file.AddFile(Path.Combine(Config.SourceFolder,currentFile["tifffile"]),"");
							}
							Log("Adding XML \""+currentFile["xmlfile"]+"\"...");
							// XML and CSV are always added, because WorkFile makes sure both keys
							// are set, either from the control file or to the generated temp
							// files.
							zip_file.AddFile(Path.Combine(Config.SourceFolder,currentFile["xmlfile"]),"");
							Log("Adding CSV \""+currentFile["csvfile"]+"\"...");
							zip_file.AddFile(Path.Combine(Config.SourceFolder,currentFile["csvfile"]),"");
							if(currentFile["zipfile"]!="")
							{
								Log("Adding ZIP \""+currentFile["zipfile"]+"\"...");
								zip_file.AddFile(Path.Combine(Config.SourceFolder,currentFile["zipfile"]),"");
							}
							// The second argument "" puts each entry at the root of the archive,
							// without its folder path.
							zip_file.AddFile(upload.FileName,"");
							if(newCust.FileName!="")
							{
								Log("Adding CFG \""+newCust.FileName+"\"...");
								zip_file.AddFile(newCust.FileName,"");
							}
							Log("Zipping \""+zip+"\"...");
							zip_file.Save(zip);
						}
						Log("Deleting sources \""+upload.FileName+"\"...");
						// The temp .ini and .cfg are only needed inside the zip, so they are
						// removed once it is saved.
						File.Delete(upload.FileName);
						if(newCust.FileName!="")
							File.Delete(newCust.FileName);
						//alles erledigt
						break;
					}
					catch(Exception exx)
					{
						// After the fifth failed attempt the exception goes to the outer catch;
						// before that, a partial zip is removed and the loop waits 100 ms.
						trys++;
						if(trys>=5)
						{
							throw exx;
						}
						if(File.Exists(zip))
							File.Delete(zip);
						Log("Retrying to create upload for \""+f+"\" (try "+trys+")");
						Thread.Sleep(100);
					}
				}

				// The zip is posted to belegupload.php with the login parameters and the customer
				// number in the query string.
				NameValueCollection param=RequestParam;
				param["kdnr"]=currentFile["kdnr"];
				string retv=UploadFiles(RequestURL+"intern/belegupload.php",zip,param);

				IniFile ret=CreateIni(retv);
				// The answer is parsed with CreateIni, so "[state]" with "result=true" becomes
				// state.result; any other result counts as a failure and state.description becomes
				// the exception message.
				if(ret["state.result"]!="true")
				{
					Logging.Write(retv);
					throw new Exception(ret["state.description"]);
				}
				// After a successful upload every file named by the control file, and the control
				// file itself, is deleted from wherever DeleteSource finds it.
				DeleteSource(currentFile["pdffile"]);
				DeleteSource(currentFile["tifffile"]);
				DeleteSource(currentFile["xmlfile"]);
				DeleteSource(currentFile["csvfile"]);
				DeleteSource(currentFile["zipfile"]);
				DeleteSource(Path.GetFileName(f));
				Log("Thread "+System.Threading.Thread.CurrentThread.ManagedThreadId+" #"+ThreadsRunning+" done.");
				// Decrement on the success path; the catch has its own decrement, so each thread
				// lowers the counter exactly once.
				lock(THREADLOCK)
				{
					_ThreadsRunning--;
				}
			}
			catch (Exception ex)
			{
				Log("Upload error: "+ex.Message);
				Logging.Write(ex.ToString());
				PortalService.MailError(ex.ToString());
				try
				{
					LOG.WriteEntry(Config.Name+": Upload \""+f+"\" error: "+ex.ToString(),EventLogEntryType.Error);
				}
				catch
				{
				}
				// On failure the files go to the error folder instead, and the temp zip is removed
				// with errors ignored.
				if(currentFile!=null)
				{
					Move2Error(currentFile["pdffile"]);
					Move2Error(currentFile["tifffile"]);
					Move2Error(currentFile["xmlfile"]);
					Move2Error(currentFile["csvfile"]);
					Move2Error(currentFile["zipfile"]);
					Move2Error(Path.GetFileName(f));
					try
					{
						File.Delete(zip);
					}
					catch
					{
					}
				}
				// Frees the upload slot even after a failure, so WorkFile's wait loop and
				// DoAction's drain can continue.
				lock(THREADLOCK)
				{
					_ThreadsRunning--;
				}
			}
		}

		/// <summary>
		/// Schreibt die Daten von der Datei in die XML
		/// </summary>
		/// <param name="currentFile">Steuerdatei</param>
		/// <param name="customer">Kundendaten</param>
		/// <param name="upload">Information zum Upload</param>
		private void CreateXML(IniFile currentFile, IniFile customer, IniFile upload)
		{
			StringBuilder sb=new StringBuilder();
			// Builds the voucher XML as text by copying tags out of the Config.XMLSchema template
			// with regular expressions and filling in values from the control file and the server
			// data.
			sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n");
			//Config-Datei laden
			string templ="";
			// The template is read whole with encoding detection; all later regexes work on this
			// single string.
			using(StreamReader reader=new StreamReader(Config.XMLSchema,true))
			{
				templ=reader.ReadToEnd();
				reader.Close();
			}

			sb.Append("<DataDefinition domain=\"");
			// With Singleline the greedy ".*" before the group makes it catch the last
			// DataDefinition opening tag in the template; the attribute regexes that follow then
			// read from that tag alone.
			string itl=new Regex("^.*(<DataDefinition[^>]+>).*$",RegexOptions.Singleline).Replace(templ,"$1");
			sb.Append(new Regex("^.*domain=\"([^\"]*)\".*$").Replace(itl,"$1")+"\" itemId=\"");
			sb.Append(new Regex("^.*itemId=\"([^\"]*)\".*$").Replace(itl,"$1")+"\" displayName=\"");
			sb.Append(new Regex("^.*displayName=\"([^\"]*)\".*$").Replace(itl,"$1")+"\" required=\"false\" changeable=\"True\">\r\n");

			sb.Append("<DataItemGroup domain=\"");
			itl=new Regex("^.*(<DataItemGroup[^>]+>).*$",RegexOptions.Singleline).Replace(templ,"$1");
			sb.Append(new Regex("^.*domain=\"([^\"]*)\".*$").Replace(itl,"$1")+"\" itemId=\"");
			sb.Append(new Regex("^.*itemId=\"([^\"]*)\".*$").Replace(itl,"$1")+"\" displayName=\"");
			sb.Append(new Regex("^.*displayName=\"([^\"]*)\".*$").Replace(itl,"$1")+"\" required=\"False\" changeable=\"True\">\r\n");

			//Items der Gruppe
			itl=new Regex("^.*<DataItemGroup[^>]+>(.*)<DataItemCollection[^>]+>.*$",RegexOptions.Singleline).Replace(templ,"$1");
			// Walks every tag between the DataItemGroup opening tag and the DataItemCollection
			// opening tag in template order, copying or rebuilding each one.
			foreach(Match m in new Regex("<[^>]+>",RegexOptions.Singleline).Matches(itl))
			{
				// List items and all tags not starting with "<Data", including closing tags like
				// "</DataItemString>", are copied unchanged, which keeps the template's nesting.
				if(m.Value.StartsWith("<DataListItem")||!m.Value.StartsWith("<Data"))
				{
					sb.Append(m.Value+"\r\n");
				}
				else
				{
					string ll=new Regex("^<([^\\s]+).*$").Replace(m.Value,"$1");
					if(ll=="DataItemString"||ll=="DataItemDate"||ll=="DataItemNumeric"||ll=="DataItemChoice")
					{
						sb.Append("<"+ll+" itemId=\"");
						string n=new Regex("^.*itemId=\"([^\"]*)\".*$").Replace(m.Value,"$1");
						sb.Append(n+"\" displayName=\"");
						// An absent or empty description is written empty, because the regex
						// Replace would otherwise return the whole tag unchanged.
						sb.Append(new Regex("^.*displayName=\"([^\"]*)\".*$").Replace(m.Value,"$1")+"\" description=\"");
						//Description kann leer sein
						if(m.Value.Contains("description=\"\"")||!m.Value.Contains("description=\""))
						{
							sb.Append("\" required=\"");
						}
						else
						{
							sb.Append(new Regex("^.*description=\"([^\"]*)\".*$").Replace(m.Value,"$1")+"\" required=\"");
						}
						sb.Append(new Regex("^.*required=\"([^\"]*)\".*$").Replace(m.Value,"$1")+"\" changeable=\"");
						sb.Append(new Regex("^.*changeable=\"([^\"]*)\".*$").Replace(m.Value,"$1")+"\" value=\"");
						// Value precedence: a "header.<itemId>" key in the control file wins, then
						// the four fixed voucher fields, then the template's value, then its
						// default, otherwise empty.
						if(currentFile.ContainsKey("header."+n))
						{
							sb.Append(SecurityElement.Escape(currentFile["header."+n]));
						}
						else
						{
							switch(n)
							{
								case "VOUCHER_ID":
									sb.Append(SecurityElement.Escape(upload["_BELEGE.BELEGNUMMER"]));
									break;
								case "VOUCHER_DATE":
									sb.Append(SecurityElement.Escape(upload["_BELEGE.BELEGDATUM"]));
									break;
								case "TOTAL_AMOUNT":
									sb.Append(SecurityElement.Escape(upload["_BELEGE.BRUTTOBETRAG"]));
									break;
								case "RECIPIENT_ID":
									sb.Append(SecurityElement.Escape(currentFile["kdnr"]));
									break;
								// Template values and defaults are copied as they stand, without
								// further escaping.
								default:
									//Value kann leer sein, dann den Defaultwert nehmen
									if(!m.Value.Contains("value=\"\"")&&m.Value.Contains("value=\""))
									{
										sb.Append(new Regex("^.*value=\"([^\"]*)\".*$").Replace(m.Value,"$1"));
									}
									else if(!m.Value.Contains("default=\"\"")&&m.Value.Contains("default=\""))
									{
										sb.Append(new Regex("^.*default=\"([^\"]*)\".*$").Replace(m.Value,"$1"));
									}
									break;
							}
						}
						sb.Append("\"");
						// Only choice items carry the strict attribute, copied from the template.
						if(ll=="DataItemChoice")
							sb.Append(" strict=\""+new Regex("^.*strict=\"([^\"]*)\".*$").Replace(m.Value,"$1")+"\"");
						sb.Append(">\r\n");
					}
					else
					{
						sb.Append(m.Value+"\r\n");
					}
				}
			}

			//Item-Collection
			sb.Append("<DataItemCollection itemId=\"");
			string itc=new Regex("^.*(<DataItemCollection[^>]+>).*$",RegexOptions.Singleline).Replace(templ,"$1");
			sb.Append(new Regex("^.*itemId=\"([^\"]*)\".*$").Replace(itc,"$1")+"\" displayName=\"");
			sb.Append(new Regex("^.*displayName=\"([^\"]*)\".*$").Replace(itc,"$1")+"\" required=\"False\" changeable=\"True\">\r\n");

			//Vorlage für die Positionen speichern
			List<string> ids=new List<string>();
			List<string> defs=new List<string>();
			StringBuilder rec=new StringBuilder();
			// The text between the last <DataItem> and the last </DataItem> becomes the
			// per-position record template, with an @@itemId@@ placeholder in each value.
			itc=new Regex("^.*<DataItem>(.*)</DataItem>.*$",RegexOptions.Singleline).Replace(templ,"$1");
			foreach(Match m in new Regex("<[^>]+>",RegexOptions.Singleline).Matches(itc))
			{
				if(!m.Value.StartsWith("<Data"))
				{
					rec.Append(m.Value+"\r\n");
				}
				else
				{
					string itn=new Regex("^<([^\\s]+).*$").Replace(m.Value,"$1");
					rec.Append("<"+itn+" itemId=\"");
					string id=new Regex("^.*itemId=\"([^\"]*)\".*$").Replace(m.Value,"$1");
					ids.Add(id);
					// defs is kept index-aligned with ids, holding "" where the template gives no
					// default, so defs[j] belongs to ids[j].
					if(!m.Value.Contains("default=\"\"")&&m.Value.Contains("default=\""))
					{
						defs.Add(new Regex("^.*default=\"([^\"]*)\".*$").Replace(m.Value,"$1"));
					}
					else
					{
						defs.Add("");
					}
					rec.Append(id+"\" displayName=\"");
					rec.Append(new Regex("^.*displayName=\"([^\"]*)\".*$").Replace(m.Value,"$1")+"\" description=\"");
					//Description kann leer sein
					if(m.Value.Contains("description=\"\"")||!m.Value.Contains("description=\""))
					{
						rec.Append("\" required=\"");
					}
					else
					{
						rec.Append(new Regex("^.*description=\"([^\"]*)\".*$").Replace(m.Value,"$1")+"\" required=\"");
					}
					rec.Append(new Regex("^.*required=\"([^\"]*)\".*$").Replace(m.Value,"$1")+"\" changeable=\"");
					// Each placeholder is replaced per position later; a placeholder whose itemId
					// is absent from ids would stay in the output.
					rec.Append(new Regex("^.*changeable=\"([^\"]*)\".*$").Replace(m.Value,"$1")+"\" value=\"@@"+id+"@@\"");
					if(itn=="DataItemChoice")
						rec.Append(" strict=\""+new Regex("^.*strict=\"([^\"]*)\".*$").Replace(m.Value,"$1")+"\"");
					rec.Append(">\r\n");
				}
			}
			//Positionen setzen
			int i,j;
			// Positions are numbered from 1 and counted by the first item id, e.g. pos1.X and
			// pos2.X without pos3.X give two DataItem blocks; ids must hold at least one entry.
			for(i=1;currentFile.ContainsKey("pos"+i+"."+ids[0]);i++)
			{
				string s=rec.ToString();
				// Missing fields of a position get the template default; given values are
				// XML-escaped.
				for(j=0;j<ids.Count;j++)
				{
					//Wenn der Wert nicht gesetzt ist dann den entsprechenden Defaultvalue nehmen
					if(!currentFile.ContainsKey("pos"+i+"."+ids[j]))
					{
						s=s.Replace("@@"+ids[j]+"@@",defs[j]);
					}
					else
					{
						s=s.Replace("@@"+ids[j]+"@@",SecurityElement.Escape(currentFile["pos"+i+"."+ids[j]]));
					}
				}
				sb.Append("<DataItem>\r\n");
				sb.Append(s);
				sb.Append("</DataItem>\r\n");
			}

			sb.Append("</DataItemCollection>\r\n");
			sb.Append("</DataItemGroup>\r\n");
			//Aussteller
			sb.Append("<VOUCHER_ORIGINATOR>\r\n");
			// Originator data comes from the server's [account] section, read as "account.<key>"
			// entries.
			sb.Append("<COMPANY>"+SecurityElement.Escape(customer["account.firm"])+"</COMPANY>\r\n");
			sb.Append("<STREET>"+SecurityElement.Escape(customer["account.street"])+"</STREET>\r\n");
			sb.Append("<CITY>"+SecurityElement.Escape(customer["account.city"])+"</CITY>\r\n");
			sb.Append("<ZIP>"+SecurityElement.Escape(customer["account.zip"])+"</ZIP>\r\n");
			sb.Append("<PHONE>"+SecurityElement.Escape(customer["account.phone"])+"</PHONE>\r\n");
			sb.Append("<EMAIL>"+SecurityElement.Escape(customer["account.email"])+"</EMAIL>\r\n");
			sb.Append("<TRADE_ID alt_deu=\"Umsatzsteuernummer\">"+SecurityElement.Escape(customer["account.ustid"])+"</TRADE_ID>\r\n");
			sb.Append("<TAX_NUMBER alt_deu=\"Steuernummer\">"+SecurityElement.Escape(customer["account.stnr"])+"</TAX_NUMBER>\r\n");
			sb.Append("<BUSINESS_REGISTRATION_NUMBER alt_deu=\"Handelsregisternummer\">"+SecurityElement.Escape(customer["account.hrb"])+"</BUSINESS_REGISTRATION_NUMBER>\r\n");
			sb.Append("<PORTAL_BILLER_ID>"+SecurityElement.Escape(customer["account.portalid"])+"</PORTAL_BILLER_ID>\r\n");
			sb.Append("<PORTAL_URL>"+Config.ServerName+"/"+Config.PortalName+"</PORTAL_URL>\r\n");
			sb.Append("</VOUCHER_ORIGINATOR>\r\n");
			//Empfänger
			sb.Append("<VOUCHER_RECIPIENT>\r\n");
			// Recipient data comes straight from the control file.
			sb.Append("<COMPANY>"+SecurityElement.Escape(currentFile["firma"])+"</COMPANY>\r\n");
			sb.Append("<STREET>"+SecurityElement.Escape(currentFile["str"])+"</STREET>\r\n");
			sb.Append("<CITY>"+SecurityElement.Escape(currentFile["ort"])+"</CITY>\r\n");
			sb.Append("<ZIP>"+SecurityElement.Escape(currentFile["plz"])+"</ZIP>\r\n");
			sb.Append("<PHONE>"+SecurityElement.Escape(currentFile["tel"])+"</PHONE>\r\n");
			sb.Append("<EMAIL>"+SecurityElement.Escape(currentFile["email"])+"</EMAIL>\r\n");
			sb.Append("<TRADE_ID alt_deu=\"Umsatzsteuernummer\">"+SecurityElement.Escape(currentFile["ustid"])+"</TRADE_ID>\r\n");
			sb.Append("<BUSINESS_REGISTRATION_NUMBER alt_deu=\"Handelsregisternummer\">"+SecurityElement.Escape(currentFile["hrb"])+"</BUSINESS_REGISTRATION_NUMBER>\r\n");
			sb.Append("</VOUCHER_RECIPIENT>\r\n");
			//DataTransformation
			if(templ.Contains("<DataTransformation"))
			{
				// The transformation's CDATA content is copied only when it is non-blank;
				// otherwise an empty element is written, and nothing at all when the template has
				// no DataTransformation.
				if(!templ.Contains("<DataTransformation><![CDATA[")||templ.Contains("<DataTransformation><![CDATA[]]></DataTransformation>"))
				{
					sb.Append("<DataTransformation/>\r\n");
				}
				else
				{
					itc=new Regex("^.*<DataTransformation><!\\[CDATA\\[(.*)\\]\\]><\\/DataTransformation>.*$",RegexOptions.Singleline).Replace(templ,"$1");
					if(itc.Trim()!="")
					{
						sb.Append("<DataTransformation><![CDATA["+itc+"]]></DataTransformation>\r\n");
					}
					else
					{
						sb.Append("<DataTransformation/>\r\n");
					}
				}
			}

			sb.Append("</DataDefinition>\r\n");

			//xml-Datei schreiben
			string file=Path.Combine(Path.GetTempPath(),Path.GetFileNameWithoutExtension(currentFile.FileName)+".xml");
			// The full temp path is stored before writing, so UploadThread and the cleanup paths
			// find the generated XML through currentFile.
			currentFile["xmlfile"]=file;
			if(File.Exists(file))
			{
				Log("Deleting existing file \""+file+"\"");
				File.Delete(file);
			}
			using(StreamWriter writer=new StreamWriter(file,false,Encoding.UTF8))
			{
				writer.Write(sb.ToString());
				writer.Close();
			}
		}

		/// <summary>
		/// Datei von Source nach Error verschieben
		/// </summary>
		/// <param name="f"></param>
		private void Move2Error(string f)
		{
			try
			{
				//aus SourceFolder
				if(File.Exists(Path.Combine(Config.SourceFolder,f)))
				{
					// The file is looked up first in the source folder and then in temp; an
					// existing file with the same name in the error folder is deleted first so
					// File.Move cannot fail on it.
					if(File.Exists(Path.Combine(Config.ErrorFolder,Path.GetFileName(f))))
					{
						Log("Deleting existing file \""+Path.Combine(Config.ErrorFolder,Path.GetFileName(f))+"\"");
						File.Delete(Path.Combine(Config.ErrorFolder,Path.GetFileName(f)));
					}
					File.Move(Path.Combine(Config.SourceFolder,f),Path.Combine(Config.ErrorFolder,Path.GetFileName(f)));
				}
				//aus Temp
				if(File.Exists(Path.Combine(Path.GetTempPath(),f)))
				{
					if(File.Exists(Path.Combine(Config.ErrorFolder,Path.GetFileName(f))))
					{
						Log("Deleting existing file \""+Path.Combine(Config.ErrorFolder,Path.GetFileName(f))+"\"");
						File.Delete(Path.Combine(Config.ErrorFolder,Path.GetFileName(f)));
					}
					File.Move(Path.Combine(Path.GetTempPath(),f),Path.Combine(Config.ErrorFolder,Path.GetFileName(f)));
				}
			}
			catch (Exception e)
			{
				Log("Error: "+e.Message);
				Logging.Write(e.ToString());
				PortalService.MailError(e.ToString());
				try
				{
					LOG.WriteEntry(Config.Name+": Error moving file \""+f+"\" to error directory: "+e.ToString(),EventLogEntryType.Error);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Löscht die SourceDatei aus dem Source- oder Temp-Folder
		/// </summary>
		/// <param name="f"></param>
		private void DeleteSource(string f)
		{
			// Deletes the name as given, then under temp, then under the source folder; for a
			// rooted name the combined paths are that same file, so only the first existing match
			// is deleted.
			try
			{
				//direkter Pfad
				if(File.Exists(f))
					File.Delete(f);
				//aus Temp
				if(File.Exists(Path.Combine(Path.GetTempPath(),f)))
					File.Delete(Path.Combine(Path.GetTempPath(),f));
				//aus SourceFolder
				if(File.Exists(Path.Combine(Config.SourceFolder,f)))
					File.Delete(Path.Combine(Config.SourceFolder,f));
			}
			catch (Exception e)
			{
				Log("Error: "+e.Message);
				Logging.Write(e.ToString());
				PortalService.MailError(e.ToString());
				try
				{
					LOG.WriteEntry(Config.Name+": Error deleting source file \""+f+"\": "+e.ToString(),EventLogEntryType.Error);
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Erstellt eine IniFile aus einem String
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		private IniFile CreateIni(string data)
		{
			IniFile ret=new IniFile();
			string sec="";
			// Parses "key=value" lines into "section.key" entries, e.g. "[state]\r\nresult=true"
			// gives state.result = "true"; keys before any section header have no prefix, and
			// lines without "=" or "[" are ignored.
			foreach(string str in data.Split("\n".ToCharArray()))
			{
				if(str.Contains("="))
				{
					string[] sp=str.Trim().Split("=".ToCharArray(),2);
					if(sp.Length==2)
					{
						ret[sec+sp[0]]=sp[1];
					}
				}
				else if(str.StartsWith("["))
				{
					// Trim drops a trailing "\r", so "[account]\r" yields "account."; a line that
					// also contains "=" is taken as a key instead.
					sec=str.Substring(1,str.Trim().Length-2)+".";
				}
			}
			return ret;
		}

		#endregion

		#region Communicate with Server Function
		/// <summary>
		/// Webrequest mit Parametern senden und empfangen
		/// </summary>
		/// <param name="url">URL zu der die Parameter gesendet werden sollen</param>
		/// <param name="param">Die zu sendenden Parameter</param>
		/// <returns>Den Response Stream des Webrequests</returns>
		public byte[] WebRequest(string url,NameValueCollection param)
		{
			byte[] retv=null;
			try
			{
				//Parameter formen
				string rParam="";
				// Every parameter is URL-encoded into the query string and the trailing "&"
				// removed, e.g. name=a and pwd=B give "name=a&pwd=B".
				foreach(string name in param.AllKeys)
				{
					rParam+=HttpUtility.UrlEncode(name)+"="+HttpUtility.UrlEncode(param[name])+"&";
				}
				//Letztes & entfernen
				if(rParam!="")
				{
					rParam=rParam.Substring(0,rParam.Length-1);
				}

				//Webrequest erstellen und ausführen
				WebRequest webRequest = System.Net.WebRequest.Create(url+"?"+rParam);
				// Requests use the proxy configured in ProxySettings.
				webRequest.Proxy=ProxySettings.HttpProxy;
				WebResponse webResponse = webRequest.GetResponse();

				//Response auslesen
				using(Stream stream = webResponse.GetResponseStream())
				{
					// Reads the response in 256-byte chunks until Read returns 0 and collects the
					// bytes into a single array.
					List<byte> ret=new List<byte>();
					int buffsize = 256;
					byte[] buffer;
					int read;
					do
					{
						buffer=new byte[buffsize];
						read = stream.Read(buffer, 0, buffer.Length);
						for(int i=0;i<read;i++)
							ret.Add(buffer[i]);
					}
					while (read > 0);
					retv=ret.ToArray();
				}
			}
			catch (Exception ex)
			{
				// On any error the failure is logged, mailed and recorded, and null is returned
				// instead of throwing.
				Log("http Request to \""+url+"\" error: "+ex.Message);
				Logging.Write(ex.ToString());
				PortalService.MailError(ex.ToString());
				try
				{
					LOG.WriteEntry(Config.Name+": Server connection to \""+url+"\" error: "+ex.ToString(),EventLogEntryType.FailureAudit);
				}
				catch
				{
				}
			}
			return retv;
		}
		/// <summary>
		/// Dateien hochladen
		/// </summary>
		/// <param name="url">URL an die, die Dateien gehen sollen</param>
		/// <param name="param">Die Parameter für den Request</param>
		/// <param name="file">Die Datei die gesendet werden soll</param>
		/// <returns>Die Antwort vom Server</returns>
		private string UploadFiles(string url,string file,NameValueCollection param)
		{
			//Parameter formen
			string rParam="";
			foreach(string name in param.AllKeys)
			{
				rParam+=HttpUtility.UrlEncode(name)+"="+HttpUtility.UrlEncode(param[name])+"&";
			}
			//Letztes & entfernen
			if(rParam!="")
			{
				rParam=rParam.Substring(0,rParam.Length-1);
			}

			//Multipart-Boundary und Konstanen für den Request
			string bound="----------------------------"+DateTime.Now.Ticks.ToString("x");
			// Sends the zip as multipart/form-data POST, with the login parameters in the query
			// string and a boundary built from the current ticks; unlike WebRequest, errors are
			// thrown to the caller.
			HttpWebRequest request=(HttpWebRequest)System.Net.WebRequest.Create(url+"?"+rParam);
			request.Proxy=ProxySettings.HttpProxy;
			request.ContentType="multipart/form-data; boundary="+bound;
			request.Method="POST";
			request.KeepAlive=true;

			// Opening boundary: CRLF, "--", the boundary, CRLF.
			byte[] bPack=Encoding.ASCII.GetBytes("\r\n--"+bound+"\r\n");
			string sHeader="Content-Disposition: form-data; name=\"{0}\";filename=\"{1}\"\r\n Content-Type: application/octet-stream\r\n\r\n";
			string sPackMulti=String.Format(sHeader,"zip",file);
			// ContentLength is file + part header + opening boundary twice + 2, because the
			// closing boundary equals the opening one plus two extra dashes.
			byte[] bPackMulti=Encoding.UTF8.GetBytes(sPackMulti);

			//ContentLength setzen
			request.ContentLength=new FileInfo(file).Length+bPackMulti.Length+bPack.Length*2+2;

			//Stream holen
			Stream stream=request.GetRequestStream();
			stream.Write(bPack,0,bPack.Length);
			stream.Write(bPackMulti,0,bPackMulti.Length);

			//Datei als Stream öffnen
			FileStream fs=new FileStream(file,FileMode.Open,FileAccess.Read);
			byte[] byteArray=new byte[4096];
			int sizeRead=0;
			while((sizeRead=fs.Read(byteArray,0,byteArray.Length))!=0)
			{
				stream.Write(byteArray,0,sizeRead);
				stream.Flush();
			}

			// Closing boundary carries the trailing "--" that ends the multipart body.
			bPack=Encoding.ASCII.GetBytes("\r\n--"+bound+"--\r\n");
			stream.Write(bPack,0,bPack.Length);
			stream.Close();
			fs.Close();

			//Request ausführen
			WebResponse response=request.GetResponse();
			// The whole response body is read as text and returned for CreateIni to parse.
			Stream s=response.GetResponseStream();
			StreamReader sr=new StreamReader(s);
			string strResponse=sr.ReadToEnd();
			response.Close();

			return strResponse;
		}
		#endregion

		#region Debugging
		/// <summary>
		/// Daten in eine Log-Datei schreiben
		/// </summary>
		/// <param name="text"></param>
		private void Log(string text)
		{
			// Writes only when logging is enabled, to Config.LogFile if set and otherwise to the
			// logger's default target.
			if(Config.EnableLogging)
			{
				if(Config.LogFile!="")
				{
					Logging.Log(text,"Worker "+Config.Name,Config.LogFile);
				}
				else
				{
					Logging.Log(text,"Worker "+Config.Name);
				}
			}
		}
		#endregion
	}
}
