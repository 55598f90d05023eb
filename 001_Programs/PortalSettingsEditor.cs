/*
 * Edits one PortalSettings record in a tabbed dialog. The constructor copies the record's values
 * into the controls, or creates a fresh record when given null. SetButtons re-checks whether
 * saving is allowed after each relevant edit. iSave_Click writes the controls back into Data and
 * clears Cancel before closing. Data is the same object the caller passed in, so the caller should
 * read Cancel after the form closes to learn whether that object was changed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace cydavia.PortalClient {
	public class PortalSettingsEditor : Form {
		public PortalSettings Data;
		/// <summary>
		/// Only iSave_Click sets this to false, so closing with Abbrechen or the window's close box
		/// both leave it true.
		/// </summary>
		public bool Cancel = true;
		/// <summary>
		/// While true, SetButtons never enables Save, and the Load handler shows a warning.
		/// </summary>
		private bool ServiceRunning;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label Sekunden;
		private System.Windows.Forms.NumericUpDown iInterval;
		private System.Windows.Forms.TextBox iName;
		private System.Windows.Forms.CheckBox iEnabled;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox iSSL;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox iPwd;
		private System.Windows.Forms.TextBox iUser;
		private System.Windows.Forms.TextBox iPortal;
		private System.Windows.Forms.TextBox iServer;
		private System.Windows.Forms.Button iSave;
		private System.Windows.Forms.Button iCancel;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.Button bChoosefile;
		private System.Windows.Forms.TextBox iLogfile;
		private System.Windows.Forms.CheckBox iOtherlogfile;
		private System.Windows.Forms.CheckBox iEnablelogging;
		private System.Windows.Forms.SaveFileDialog sfd;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.TabPage tabPage3;
		private System.Windows.Forms.LinkLabel iImport;
		private System.Windows.Forms.OpenFileDialog ofd;
		private System.Windows.Forms.Button bChooseSource;
		private System.Windows.Forms.TextBox iError;
		private System.Windows.Forms.TextBox iSource;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.FolderBrowserDialog fbd;
		private System.Windows.Forms.Button bChooseError;
		private System.Windows.Forms.Button bChooseXml;
		private System.Windows.Forms.TextBox iXml;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.OpenFileDialog ofdxml;
		private System.Windows.Forms.NumericUpDown iThreads;
		private System.Windows.Forms.Label label10;

		public PortalSettingsEditor(PortalSettings data, bool running) {
			//
			// Required for Windows Form Designer support
			//
			this.InitializeComponent();
			// Must be set before any control text changes below, because each TextChanged handler
			// calls SetButtons, which reads this flag.
			ServiceRunning = running;

			if (data != null) {
				// Assigned before the controls are filled: setting iName.Text fires SetButtons,
				// whose duplicate-name check must find this record as Data itself and not flag it
				// red.
				Data = data;
				iName.Text = Data.Name;
				// NumericUpDown rejects values outside its range with ArgumentOutOfRangeException,
				// so Interval must lie in 1..99999 and Threads (below) in 1..20.
				iInterval.Value = Data.Interval;
				iEnabled.Checked = Data.Enabled;
				iServer.Text = Data.ServerName;
				iPortal.Text = Data.PortalName;
				iUser.Text = Data.User;
				iPwd.Text = Data.Password;
				iSSL.Checked = Data.UseSSL;
				iEnablelogging.Checked = Data.EnableLogging;
				// A non-empty LogFile ticks the separate-log-file box; an empty one leaves it
				// unticked, matching what iSave_Click stores.
				iOtherlogfile.Checked = Data.LogFile != "";
				iLogfile.Text = Data.LogFile;
				iSource.Text = Data.SourceFolder;
				iError.Text = Data.ErrorFolder;
				iXml.Text = Data.XMLSchema;
				iThreads.Value = Data.Threads;
			} else {
				Data = new PortalSettings();
			}
			// Needed on both paths: with null data no TextChanged handler has run yet, and the
			// designer hooks iServer's handler only after setting its default text.
			SetButtons();
		}

		#region Button enabling/disabling
		private void iName_TextChanged(object sender, EventArgs e) {
			SetButtons();
		}

		private void iServer_TextChanged(object sender, EventArgs e) {
			SetButtons();
		}

		private void iPortal_TextChanged(object sender, EventArgs e) {
			SetButtons();
		}

		private void iUser_TextChanged(object sender, EventArgs e) {
			SetButtons();
		}

		private void iPwd_TextChanged(object sender, EventArgs e) {
			SetButtons();
		}

		private void iOtherlogfile_CheckedChanged(object sender, EventArgs e) {
			SetButtons();
		}

		private void iEnablelogging_CheckedChanged(object sender, EventArgs e) {
			SetButtons();
		}

		private void iLogfile_TextChanged(object sender, EventArgs e) {
			SetButtons();
		}

		private void iSource_TextChanged(object sender, EventArgs e) {
			SetButtons();
		}

		private void iError_TextChanged(object sender, EventArgs e) {
			SetButtons();
		}

		private void iXml_TextChanged(object sender, EventArgs e) {
			SetButtons();
		}

		/// <summary>
		/// Save needs non-empty name, server, portal, user, password, source folder, error folder
		/// and XML schema, a log file path only when the separate-log-file box is ticked, and the
		/// service not running.
		/// </summary>
		private void SetButtons() {
			iSave.Enabled = ((iName.Text != "") && (iServer.Text != "") && (iPortal.Text != "") && (iUser.Text != "") && (iPwd.Text != "") && ((iLogfile.Text != "") || !iOtherlogfile.Checked) && (!ServiceRunning && (iSource.Text != "") && (iError.Text != "")) && (iXml.Text != ""));
			if (iName.Text != "") {
				// Name uniqueness is by reference: if the lookup returns a different record with
				// this name, Save is disabled and the box turns red. For example, typing "B" while
				// another record is named "B" blocks saving.
				PortalSettings data = Program.DAT.GetSettingsByName(iName.Text);
				if ((data != null) && (data != Data)) {
					iSave.Enabled = false;
					iName.BackColor = Color.Red;
				}
				else {
					iName.BackColor = Color.Empty;
				}
			}
			else {
				iName.BackColor = Color.Empty;
			}
			// The log-file choice is only usable with logging on, and the chooser button only when
			// both boxes are ticked.
			iOtherlogfile.Enabled = iEnablelogging.Checked;
			bChoosefile.Enabled = (iOtherlogfile.Enabled && iOtherlogfile.Checked);
		}
		#endregion

		private void iSave_Click(object sender, System.EventArgs e) {
			Data.Name = iName.Text;
			Data.Interval = (int)iInterval.Value;
			Data.Enabled = iEnabled.Checked;
			Data.ServerName = iServer.Text;
			Data.PortalName = iPortal.Text;
			Data.User = iUser.Text;
			Data.Password = iPwd.Text;
			Data.UseSSL = iSSL.Checked;
			// LogFile keeps a path only when logging and the separate log file are both ticked;
			// otherwise it is stored empty, even if a path was chosen.
			if (iEnablelogging.Checked) {
				Data.EnableLogging = true;
				if (iOtherlogfile.Checked) {
					Data.LogFile = iLogfile.Text;
				} else {
					Data.LogFile = "";
				}
			} else {
				Data.EnableLogging = false;
				Data.LogFile = "";
			}
			Data.SourceFolder = iSource.Text;
			Data.ErrorFolder = iError.Text;
			Data.XMLSchema = iXml.Text;
			Data.Threads = (int)iThreads.Value;
			// Cleared before Close so the caller, on seeing the form closed, knows Data now holds
			// the edits.
			this.Cancel = false;
			this.Close();
		}

		private void iCancel_Click(object sender, System.EventArgs e) {
			this.Close();
		}

		private void bChoosefile_Click(object sender, System.EventArgs e) {
			// Starts the dialog at the current path; sfd has OverwritePrompt off, so picking an
			// existing file raises no prompt.
			if (iLogfile.Text != "")
				sfd.FileName = iLogfile.Text;
			if (sfd.ShowDialog() != DialogResult.Cancel) {
				iLogfile.Text = sfd.FileName;
			}
		}

		/// <summary>
		/// Only warns; saving stays blocked by SetButtons for the whole session.
		/// </summary>
		private void PortalSettingsEditor_Load(object sender, EventArgs e) {
			if (ServiceRunning) {
				MessageBox.Show("Änderungen können nicht gespeichert werden, während der Dienst arbeitet.", "Speichern nicht möglich", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}

		private void iImport_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			if (ofd.ShowDialog() == DialogResult.Cancel)
				return;
			try {
				using (StreamReader sr = new StreamReader(ofd.FileName)) {
					// Trimming each line removes the trailing carriage return left by CRLF files,
					// since the split is only on '\n'.
					string[] lines = sr.ReadToEnd().Trim().Split("\n".ToCharArray());
					foreach (string line in lines) {
						if (line.Trim().IndexOf('=') > -1) {
							// The value is everything after the first '=', so "pwd=a=b" yields
							// password "a=b". Keys must match exactly: "server =x" or "Server=x"
							// is ignored, as are unknown keys.
							string[] values = line.Trim().Split("=".ToCharArray(), 2);
							if (values.Length == 2) {
								switch (values[0]) {
									case "server":
										iServer.Text = values[1];
										break;
									case "portal":
										iPortal.Text = values[1];
										break;
									case "user":
										iUser.Text = values[1];
										break;
									case "pwd":
										iPwd.Text = values[1];
										break;
								}
							}
						}
					}
					sr.Close();
				}
			} 
			catch (Exception ex) {
				// Fields already filled before a read error keep their imported values.
				MessageBox.Show(ex.Message, "Fehler beim Importieren der Konfiguration", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void bChooseSource_Click(object sender, System.EventArgs e) {
			if (fbd.ShowDialog() == DialogResult.Cancel)
				return;
			// Both folder buttons share fbd, so its SelectedPath carries over from the previous
			// pick.
			iSource.Text = fbd.SelectedPath;
		}

		private void bChooseError_Click(object sender, System.EventArgs e) {
			if (fbd.ShowDialog() == DialogResult.Cancel)
				return;
			iError.Text = fbd.SelectedPath;
		}

		private void bChooseXml_Click(object sender, System.EventArgs e) {
			if (ofdxml.ShowDialog() == DialogResult.Cancel)
				return;
			iXml.Text = ofdxml.FileName;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			// The designer container is disposed only on explicit disposal; the base Form then
			// releases its child controls.
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.Sekunden = new System.Windows.Forms.Label();
			this.iInterval = new System.Windows.Forms.NumericUpDown();
			this.iName = new System.Windows.Forms.TextBox();
			this.iEnabled = new System.Windows.Forms.CheckBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.iPwd = new System.Windows.Forms.TextBox();
			this.iUser = new System.Windows.Forms.TextBox();
			this.iPortal = new System.Windows.Forms.TextBox();
			this.iServer = new System.Windows.Forms.TextBox();
			this.iSSL = new System.Windows.Forms.CheckBox();
			this.label6 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.iSave = new System.Windows.Forms.Button();
			this.iCancel = new System.Windows.Forms.Button();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.bChoosefile = new System.Windows.Forms.Button();
			this.iLogfile = new System.Windows.Forms.TextBox();
			this.iOtherlogfile = new System.Windows.Forms.CheckBox();
			this.iEnablelogging = new System.Windows.Forms.CheckBox();
			this.sfd = new System.Windows.Forms.SaveFileDialog();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.iImport = new System.Windows.Forms.LinkLabel();
			this.tabPage3 = new System.Windows.Forms.TabPage();
			this.bChooseXml = new System.Windows.Forms.Button();
			this.iXml = new System.Windows.Forms.TextBox();
			this.label9 = new System.Windows.Forms.Label();
			this.bChooseError = new System.Windows.Forms.Button();
			this.bChooseSource = new System.Windows.Forms.Button();
			this.iError = new System.Windows.Forms.TextBox();
			this.iSource = new System.Windows.Forms.TextBox();
			this.label8 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.ofd = new System.Windows.Forms.OpenFileDialog();
			this.fbd = new System.Windows.Forms.FolderBrowserDialog();
			this.ofdxml = new System.Windows.Forms.OpenFileDialog();
			this.label10 = new System.Windows.Forms.Label();
			this.iThreads = new System.Windows.Forms.NumericUpDown();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.iInterval)).BeginInit();
			this.groupBox4.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.tabPage3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.iThreads)).BeginInit();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.Sekunden);
			this.groupBox1.Controls.Add(this.iInterval);
			this.groupBox1.Controls.Add(this.iName);
			this.groupBox1.Controls.Add(this.iEnabled);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Location = new System.Drawing.Point(3, 3);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(351, 96);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Service";
			// 
			// Sekunden
			// 
			this.Sekunden.AutoSize = true;
			this.Sekunden.Location = new System.Drawing.Point(257, 47);
			this.Sekunden.Name = "Sekunden";
			this.Sekunden.Size = new System.Drawing.Size(56, 13);
			this.Sekunden.TabIndex = 5;
			this.Sekunden.Text = "Sekunden";
			// 
			// iInterval
			// 
			this.iInterval.Increment = new decimal(new int[] {
																 60,
																 0,
																 0,
																 0});
			this.iInterval.Location = new System.Drawing.Point(131, 45);
			this.iInterval.Maximum = new decimal(new int[] {
															   99999,
															   0,
															   0,
															   0});
			this.iInterval.Minimum = new decimal(new int[] {
															   1,
															   0,
															   0,
															   0});
			this.iInterval.Name = "iInterval";
			this.iInterval.Size = new System.Drawing.Size(120, 20);
			this.iInterval.TabIndex = 4;
			this.iInterval.Value = new decimal(new int[] {
															 360,
															 0,
															 0,
															 0});
			// 
			// iName
			// 
			this.iName.Location = new System.Drawing.Point(131, 19);
			this.iName.MaxLength = 255;
			this.iName.Name = "iName";
			this.iName.Size = new System.Drawing.Size(214, 20);
			this.iName.TabIndex = 3;
			this.iName.TextChanged += new System.EventHandler(this.iName_TextChanged);
			// 
			// iEnabled
			// 
			this.iEnabled.AutoSize = true;
			this.iEnabled.Checked = true;
			this.iEnabled.CheckState = System.Windows.Forms.CheckState.Checked;
			this.iEnabled.Location = new System.Drawing.Point(131, 71);
			this.iEnabled.Name = "iEnabled";
			this.iEnabled.Size = new System.Drawing.Size(82, 17);
			this.iEnabled.TabIndex = 2;
			this.iEnabled.Text = "Dienst aktiv";
			this.iEnabled.UseVisualStyleBackColor = true;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(6, 47);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(114, 13);
			this.label2.TabIndex = 1;
			this.label2.Text = "Aktualisierungsintervall";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(6, 22);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(35, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Name";
			// 
			// iPwd
			// 
			this.iPwd.Location = new System.Drawing.Point(131, 87);
			this.iPwd.Name = "iPwd";
			this.iPwd.Size = new System.Drawing.Size(161, 20);
			this.iPwd.TabIndex = 11;
			this.iPwd.UseSystemPasswordChar = true;
			this.iPwd.TextChanged += new System.EventHandler(this.iPwd_TextChanged);
			// 
			// iUser
			// 
			this.iUser.Location = new System.Drawing.Point(131, 61);
			this.iUser.MaxLength = 255;
			this.iUser.Name = "iUser";
			this.iUser.Size = new System.Drawing.Size(223, 20);
			this.iUser.TabIndex = 10;
			this.iUser.TextChanged += new System.EventHandler(this.iUser_TextChanged);
			// 
			// iPortal
			// 
			this.iPortal.Location = new System.Drawing.Point(131, 35);
			this.iPortal.MaxLength = 255;
			this.iPortal.Name = "iPortal";
			this.iPortal.Size = new System.Drawing.Size(223, 20);
			this.iPortal.TabIndex = 9;
			this.iPortal.TextChanged += new System.EventHandler(this.iPortal_TextChanged);
			// 
			// iServer
			// 
			this.iServer.Location = new System.Drawing.Point(131, 9);
			this.iServer.MaxLength = 64;
			this.iServer.Name = "iServer";
			this.iServer.Size = new System.Drawing.Size(223, 20);
			this.iServer.TabIndex = 8;
			this.iServer.Text = "login3.portal.example";
			this.iServer.TextChanged += new System.EventHandler(this.iServer_TextChanged);
			// 
			// iSSL
			// 
			this.iSSL.AutoSize = true;
			this.iSSL.Checked = true;
			this.iSSL.CheckState = System.Windows.Forms.CheckState.Checked;
			this.iSSL.Location = new System.Drawing.Point(131, 137);
			this.iSSL.Name = "iSSL";
			this.iSSL.Size = new System.Drawing.Size(102, 17);
			this.iSSL.TabIndex = 4;
			this.iSSL.Text = "SSL verwenden";
			this.iSSL.UseVisualStyleBackColor = true;
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(6, 90);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(50, 13);
			this.label6.TabIndex = 3;
			this.label6.Text = "Passwort";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(6, 64);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(75, 13);
			this.label5.TabIndex = 2;
			this.label5.Text = "Benutzername";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(6, 38);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(60, 13);
			this.label4.TabIndex = 1;
			this.label4.Text = "Portalname";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(6, 12);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(64, 13);
			this.label3.TabIndex = 0;
			this.label3.Text = "Servername";
			// 
			// iSave
			// 
			this.iSave.Enabled = false;
			this.iSave.Location = new System.Drawing.Point(224, 225);
			this.iSave.Name = "iSave";
			this.iSave.Size = new System.Drawing.Size(75, 23);
			this.iSave.TabIndex = 3;
			this.iSave.Text = "Speichern";
			this.iSave.UseVisualStyleBackColor = true;
			this.iSave.Click += new System.EventHandler(this.iSave_Click);
			// 
			// iCancel
			// 
			this.iCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.iCancel.Location = new System.Drawing.Point(305, 225);
			this.iCancel.Name = "iCancel";
			this.iCancel.Size = new System.Drawing.Size(75, 23);
			this.iCancel.TabIndex = 4;
			this.iCancel.Text = "Abbrechen";
			this.iCancel.UseVisualStyleBackColor = true;
			this.iCancel.Click += new System.EventHandler(this.iCancel_Click);
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.bChoosefile);
			this.groupBox4.Controls.Add(this.iLogfile);
			this.groupBox4.Controls.Add(this.iOtherlogfile);
			this.groupBox4.Controls.Add(this.iEnablelogging);
			this.groupBox4.Location = new System.Drawing.Point(3, 105);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(351, 71);
			this.groupBox4.TabIndex = 5;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Protokoll";
			// 
			// bChoosefile
			// 
			this.bChoosefile.Image = global::cydavia.PortalClient.Properties.Resources.folder;
			this.bChoosefile.Location = new System.Drawing.Point(322, 39);
			this.bChoosefile.Name = "bChoosefile";
			this.bChoosefile.Size = new System.Drawing.Size(23, 23);
			this.bChoosefile.TabIndex = 3;
			this.bChoosefile.UseVisualStyleBackColor = true;
			this.bChoosefile.Click += new System.EventHandler(this.bChoosefile_Click);
			// 
			// iLogfile
			// 
			this.iLogfile.Location = new System.Drawing.Point(130, 42);
			this.iLogfile.Name = "iLogfile";
			this.iLogfile.ReadOnly = true;
			this.iLogfile.Size = new System.Drawing.Size(186, 20);
			this.iLogfile.TabIndex = 2;
			this.iLogfile.TextChanged += new System.EventHandler(this.iLogfile_TextChanged);
			// 
			// iOtherlogfile
			// 
			this.iOtherlogfile.AutoSize = true;
			this.iOtherlogfile.Location = new System.Drawing.Point(9, 44);
			this.iOtherlogfile.Name = "iOtherlogfile";
			this.iOtherlogfile.Size = new System.Drawing.Size(90, 17);
			this.iOtherlogfile.TabIndex = 1;
			this.iOtherlogfile.Text = "Protokolldatei";
			this.iOtherlogfile.UseVisualStyleBackColor = true;
			this.iOtherlogfile.CheckedChanged += new System.EventHandler(this.iOtherlogfile_CheckedChanged);
			// 
			// iEnablelogging
			// 
			this.iEnablelogging.AutoSize = true;
			this.iEnablelogging.Checked = true;
			this.iEnablelogging.CheckState = System.Windows.Forms.CheckState.Checked;
			this.iEnablelogging.Location = new System.Drawing.Point(9, 19);
			this.iEnablelogging.Name = "iEnablelogging";
			this.iEnablelogging.Size = new System.Drawing.Size(154, 17);
			this.iEnablelogging.TabIndex = 0;
			this.iEnablelogging.Text = "Alle Aktionen protokollieren";
			this.iEnablelogging.UseVisualStyleBackColor = true;
			this.iEnablelogging.CheckedChanged += new System.EventHandler(this.iEnablelogging_CheckedChanged);
			// 
			// sfd
			// 
			this.sfd.OverwritePrompt = false;
			this.sfd.RestoreDirectory = true;
			this.sfd.Title = "Protokolldatei festlegen";
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Controls.Add(this.tabPage2);
			this.tabControl1.Controls.Add(this.tabPage3);
			this.tabControl1.Location = new System.Drawing.Point(12, 12);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(368, 207);
			this.tabControl1.TabIndex = 6;
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.groupBox1);
			this.tabPage1.Controls.Add(this.groupBox4);
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage1.Size = new System.Drawing.Size(360, 181);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "Allgemein";
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.iImport);
			this.tabPage2.Controls.Add(this.iPwd);
			this.tabPage2.Controls.Add(this.label3);
			this.tabPage2.Controls.Add(this.iUser);
			this.tabPage2.Controls.Add(this.label4);
			this.tabPage2.Controls.Add(this.iPortal);
			this.tabPage2.Controls.Add(this.label5);
			this.tabPage2.Controls.Add(this.iServer);
			this.tabPage2.Controls.Add(this.label6);
			this.tabPage2.Controls.Add(this.iSSL);
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage2.Size = new System.Drawing.Size(360, 181);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "Login";
			this.tabPage2.UseVisualStyleBackColor = true;
			// 
			// iImport
			// 
			this.iImport.AutoSize = true;
			this.iImport.Location = new System.Drawing.Point(128, 110);
			this.iImport.Name = "iImport";
			this.iImport.Size = new System.Drawing.Size(123, 13);
			this.iImport.TabIndex = 12;
			this.iImport.TabStop = true;
			this.iImport.Text = "Konfiguration importieren";
			this.iImport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.iImport_LinkClicked);
			// 
			// tabPage3
			// 
			this.tabPage3.Controls.Add(this.iThreads);
			this.tabPage3.Controls.Add(this.label10);
			this.tabPage3.Controls.Add(this.bChooseXml);
			this.tabPage3.Controls.Add(this.iXml);
			this.tabPage3.Controls.Add(this.label9);
			this.tabPage3.Controls.Add(this.bChooseError);
			this.tabPage3.Controls.Add(this.bChooseSource);
			this.tabPage3.Controls.Add(this.iError);
			this.tabPage3.Controls.Add(this.iSource);
			this.tabPage3.Controls.Add(this.label8);
			this.tabPage3.Controls.Add(this.label7);
			this.tabPage3.Location = new System.Drawing.Point(4, 22);
			this.tabPage3.Name = "tabPage3";
			this.tabPage3.Size = new System.Drawing.Size(360, 181);
			this.tabPage3.TabIndex = 2;
			this.tabPage3.Text = "Einstellungen";
			this.tabPage3.UseVisualStyleBackColor = true;
			// 
			// bChooseXml
			// 
			this.bChooseXml.Image = global::cydavia.PortalClient.Properties.Resources.folder;
			this.bChooseXml.Location = new System.Drawing.Point(334, 61);
			this.bChooseXml.Name = "bChooseXml";
			this.bChooseXml.Size = new System.Drawing.Size(23, 23);
			this.bChooseXml.TabIndex = 8;
			this.bChooseXml.UseVisualStyleBackColor = true;
			this.bChooseXml.Click += new System.EventHandler(this.bChooseXml_Click);
			// 
			// iXml
			// 
			this.iXml.Location = new System.Drawing.Point(135, 63);
			this.iXml.Name = "iXml";
			this.iXml.ReadOnly = true;
			this.iXml.Size = new System.Drawing.Size(193, 20);
			this.iXml.TabIndex = 7;
			this.iXml.TextChanged += new System.EventHandler(this.iXml_TextChanged);
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(3, 66);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(71, 13);
			this.label9.TabIndex = 6;
			this.label9.Text = "XML Schema";
			// 
			// bChooseError
			// 
			this.bChooseError.Image = global::cydavia.PortalClient.Properties.Resources.folder;
			this.bChooseError.Location = new System.Drawing.Point(334, 32);
			this.bChooseError.Name = "bChooseError";
			this.bChooseError.Size = new System.Drawing.Size(23, 23);
			this.bChooseError.TabIndex = 5;
			this.bChooseError.UseVisualStyleBackColor = true;
			this.bChooseError.Click += new System.EventHandler(this.bChooseError_Click);
			// 
			// bChooseSource
			// 
			this.bChooseSource.Image = global::cydavia.PortalClient.Properties.Resources.folder;
			this.bChooseSource.Location = new System.Drawing.Point(334, 3);
			this.bChooseSource.Name = "bChooseSource";
			this.bChooseSource.Size = new System.Drawing.Size(23, 23);
			this.bChooseSource.TabIndex = 4;
			this.bChooseSource.UseVisualStyleBackColor = true;
			this.bChooseSource.Click += new System.EventHandler(this.bChooseSource_Click);
			// 
			// iError
			// 
			this.iError.Location = new System.Drawing.Point(135, 34);
			this.iError.Name = "iError";
			this.iError.ReadOnly = true;
			this.iError.Size = new System.Drawing.Size(193, 20);
			this.iError.TabIndex = 3;
			this.iError.TextChanged += new System.EventHandler(this.iError_TextChanged);
			// 
			// iSource
			// 
			this.iSource.Location = new System.Drawing.Point(135, 5);
			this.iSource.Name = "iSource";
			this.iSource.ReadOnly = true;
			this.iSource.Size = new System.Drawing.Size(193, 20);
			this.iSource.TabIndex = 2;
			this.iSource.TextChanged += new System.EventHandler(this.iSource_TextChanged);
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(3, 37);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(89, 13);
			this.label8.TabIndex = 1;
			this.label8.Text = "Fehlerverzeichnis";
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(3, 8);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(84, 13);
			this.label7.TabIndex = 0;
			this.label7.Text = "Quellverzeichnis";
			// 
			// ofd
			// 
			this.ofd.DefaultExt = "cfg";
			this.ofd.FileName = "account.cfg";
			this.ofd.Filter = "Konfigurationen (*.cfg)|*.cfg";
			this.ofd.RestoreDirectory = true;
			this.ofd.Title = "Account-Konfiguration wählen";
			// 
			// fbd
			// 
			this.fbd.Description = "Verzeichnis wählen";
			// 
			// ofdxml
			// 
			this.ofdxml.DefaultExt = "xml";
			this.ofdxml.Filter = "XML Schemas (*.xml)|*.xml";
			this.ofdxml.RestoreDirectory = true;
			this.ofdxml.Title = "XML Schema wählen";
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(3, 91);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(89, 13);
			this.label10.TabIndex = 9;
			this.label10.Text = "Parallele Uploads";
			// 
			// iThreads
			// 
			this.iThreads.Location = new System.Drawing.Point(135, 89);
			this.iThreads.Maximum = new decimal(new int[] {
															  20,
															  0,
															  0,
															  0});
			this.iThreads.Minimum = new decimal(new int[] {
															  1,
															  0,
															  0,
															  0});
			this.iThreads.Name = "iThreads";
			this.iThreads.Size = new System.Drawing.Size(120, 20);
			this.iThreads.TabIndex = 10;
			this.iThreads.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.iThreads.Value = new decimal(new int[] {
															1,
															0,
															0,
															0});
			// 
			// PortalSettingsEditor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(392, 262);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.iCancel);
			this.Controls.Add(this.iSave);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PortalSettingsEditor";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Konfigurationseditor";
			this.Load += new System.EventHandler(this.PortalSettingsEditor_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.iInterval)).EndInit();
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			this.tabControl1.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage2.ResumeLayout(false);
			this.tabPage2.PerformLayout();
			this.tabPage3.ResumeLayout(false);
			this.tabPage3.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.iThreads)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
