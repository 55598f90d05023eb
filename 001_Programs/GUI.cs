/*
 * Main window that lists the configurations in Program.DAT by name and opens a
 * PortalSettingsEditor to add or change one. Loading replaces Program.DAT from pu.dat when that
 * file exists, and the list follows the order of Program.DAT.Settings, so a list index is also a
 * settings index. New passes null to Edit and editing passes the selected entry. A dialog that
 * isn't cancelled appends a new entry where there was none, saves the whole file and rebuilds the
 * list.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.ServiceProcess;
using System.Windows.Forms;

namespace cydavia.PortalClient {
	/// <summary>
	/// Hauptfenster: listet die Upload-Konfigurationen aus pu.dat
	/// </summary>
	public class GUI : Form {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.ListBox lConfigs;
		private System.Windows.Forms.Button bNew;
		private System.Windows.Forms.Button bEdit;

		public GUI() {
			//
			// Required for Windows Form Designer support
			//
			this.InitializeComponent();
		}

		private static string DatFile {
			get { return Path.Combine(IsolatedFileSystem.AssemblyPath, "pu.dat"); }
		}

		/// <summary>
		/// Läuft der installierte Dienst? Ohne Dienststeuerung (Mono unter Linux) läuft er nicht.
		/// </summary>
		private static bool ServiceRunning {
			get {
				// A service name the machine doesn't know makes Status throw
				// InvalidOperationException, which counts as not running, just as a missing
				// service control does.
				try {
					using (ServiceController service = new ServiceController("maxx PORTAL 2 Uploader Service")) {
						return service.Status == ServiceControllerStatus.Running;
					}
				}
				catch (InvalidOperationException) {
					return false;
				}
				catch (NotImplementedException) {
					return false;
				}
			}
		}

		private void ShowConfigs() {
			lConfigs.Items.Clear();
			foreach (PortalSettings settings in Program.DAT.Settings)
				lConfigs.Items.Add(settings.Name);
		}

		private void Edit(PortalSettings data) {
			using (PortalSettingsEditor editor = new PortalSettingsEditor(data, ServiceRunning)) {
				editor.ShowDialog(this);
				// A cancelled dialog leaves pu.dat and the list as they were. For an existing
				// entry nothing is added, and Program.DAT is saved as it stands.
				if (editor.Cancel)
					return;
				if (data == null)
					Program.DAT.Settings.Add(editor.Data);
				Program.DAT.Save(DatFile);
			}
			ShowConfigs();
		}

		private void GUI_Load(object sender, EventArgs e) {
			// Without pu.dat, Program.DAT keeps whatever it already held.
			if (File.Exists(DatFile))
				Program.DAT = (PortalSettingsFile)FileBase.Load(DatFile);
			ShowConfigs();
		}

		private void bNew_Click(object sender, EventArgs e) {
			Edit(null);
		}

		private void bEdit_Click(object sender, EventArgs e) {
			if (lConfigs.SelectedIndex > -1)
				Edit(Program.DAT.Settings[lConfigs.SelectedIndex]);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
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
			this.lConfigs = new System.Windows.Forms.ListBox();
			this.bNew = new System.Windows.Forms.Button();
			this.bEdit = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lConfigs
			// 
			this.lConfigs.Location = new System.Drawing.Point(12, 12);
			this.lConfigs.Name = "lConfigs";
			this.lConfigs.Size = new System.Drawing.Size(287, 186);
			this.lConfigs.TabIndex = 0;
			this.lConfigs.DoubleClick += new System.EventHandler(this.bEdit_Click);
			// 
			// bNew
			// 
			this.bNew.Location = new System.Drawing.Point(143, 207);
			this.bNew.Name = "bNew";
			this.bNew.Size = new System.Drawing.Size(75, 23);
			this.bNew.TabIndex = 1;
			this.bNew.Text = "Neu";
			this.bNew.UseVisualStyleBackColor = true;
			this.bNew.Click += new System.EventHandler(this.bNew_Click);
			// 
			// bEdit
			// 
			this.bEdit.Location = new System.Drawing.Point(224, 207);
			this.bEdit.Name = "bEdit";
			this.bEdit.Size = new System.Drawing.Size(75, 23);
			this.bEdit.TabIndex = 2;
			this.bEdit.Text = "Bearbeiten";
			this.bEdit.UseVisualStyleBackColor = true;
			this.bEdit.Click += new System.EventHandler(this.bEdit_Click);
			// 
			// GUI
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(311, 242);
			this.Controls.Add(this.lConfigs);
			this.Controls.Add(this.bNew);
			this.Controls.Add(this.bEdit);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "GUI";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "cydavia PORTAL Uploader";
			this.Load += new System.EventHandler(this.GUI_Load);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
