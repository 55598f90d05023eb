/*
 * Drives the real GUI and PortalSettingsEditor forms on a separate STA thread and checks both the
 * controls and the pu.dat the window writes. Program.DAT is set by reflection before each form is
 * made. ShowDialog blocks the code that opens a dialog, so a WinForms timer started beforehand
 * finds the dialog among the open forms and fills or confirms it from inside its modal loop.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace cydavia.PortalClient.Tests
{
	/// <summary>
	/// Das Fensterprogramm PortalUploader.exe mit seinen echten Formularen (unter Xvfb).
	/// </summary>
	public class UploaderTests
	{
		/// <summary>
		/// Windows Forms needs an STA thread. An exception there, a failed assertion included, is
		/// kept and thrown again on the calling thread with the original as inner exception.
		/// </summary>
		static void OnUiThread(Action action)
		{
			Exception error = null;
			Thread thread = new Thread(() => { try { action(); } catch (Exception e) { error = e; } });
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();
			if (error != null) throw new Exception(error.Message, error);
		}

		static T Find<T>(Control form, string name) where T : Control { return (T)form.Controls.Find(name, true).Single(); }

		/// <summary>Bedient den nächsten modalen Dialog, auf den match passt, sobald er offen ist.</summary>
		static void WhenOpen(Func<Form, bool> match, Action<Form> action)
		{
			// The timer belongs to the current UI thread and its ticks keep arriving while a modal
			// loop runs, so the action runs inside the dialog. Stopping first makes it run only
			// once. It must be registered before the click that opens the dialog.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
			timer.Tick += (s, e) =>
			{
				Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));
				if (form == null) return;
				timer.Stop();
				action(form);
			};
			timer.Start();
		}

		static void SetDat(PortalSettingsFile dat)
		{
			typeof(GUI).Assembly.GetType("cydavia.PortalClient.Program").GetField("DAT").SetValue(null, dat);
		}

		static void Fill(PortalSettingsEditor editor, string name)
		{
			Find<TextBox>(editor, "iName").Text = name;
			Find<TextBox>(editor, "iPortal").Text = "demo";
			Find<TextBox>(editor, "iUser").Text = "demo";
			Find<TextBox>(editor, "iPwd").Text = "geheim";
			Find<TextBox>(editor, "iSource").Text = "/tmp/quelle";
			Find<TextBox>(editor, "iError").Text = "/tmp/fehler";
			Find<TextBox>(editor, "iXml").Text = "/tmp/schema.xml";
		}

		[Fact]
		public void Configuration_MadeInTheWindow_LandsInPuDat_AsTheServiceReadsIt()
		{
			File.Delete(Service.File("pu.dat"));
			SetDat(new PortalSettingsFile());
			OnUiThread(() =>
			{
				using (GUI gui = new GUI())
				{
					// Showing the form raises Load. With pu.dat deleted, the empty Program.DAT set
					// above is kept.
					gui.Show();
					WhenOpen(f => f is PortalSettingsEditor, editor => { Fill((PortalSettingsEditor)editor, "Rechnungen"); Find<Button>(editor, "iSave").PerformClick(); });
					// PerformClick returns only after the dialog it opened has closed, so by then
					// the list has been rebuilt.
					Find<Button>(gui, "bNew").PerformClick();
					ListBox list = Find<ListBox>(gui, "lConfigs");
					Assert.Equal(new object[] { "Rechnungen" }, list.Items.Cast<object>());

					list.SelectedIndex = 0;
					WhenOpen(f => f is PortalSettingsEditor, editor => { Find<NumericUpDown>(editor, "iInterval").Value = 60; Find<Button>(editor, "iSave").PerformClick(); });
					Find<Button>(gui, "bEdit").PerformClick();
					Assert.Single(list.Items);
				}
			});
			PortalSettings saved = ((PortalSettingsFile)FileBase.Load(Service.File("pu.dat"))).Settings.Single();
			File.Delete(Service.File("pu.dat"));
			Assert.Equal("Rechnungen", saved.Name);
			Assert.Equal("geheim", saved.Password);
			Assert.Equal(60, saved.Interval);
			Assert.Equal("/tmp/quelle", saved.SourceFolder);
		}

		[Fact]
		public void Editor_SavesOnlyWhenTheRulesHold()
		{
			OnUiThread(() =>
			{
				PortalSettingsFile dat = new PortalSettingsFile();
				dat.Settings.Add(new PortalSettings { Name = "Belegt", ServerName = "localhost" });
				SetDat(dat);
				using (PortalSettingsEditor editor = new PortalSettingsEditor(null, false))
				{
					Button save = Find<Button>(editor, "iSave");
					TextBox name = Find<TextBox>(editor, "iName");
					// A new editor starts with save disabled and the filled fields enable it. A
					// name already used by another entry disables it and turns the box red. A
					// separate log file needs its path, and an empty XML schema disables save
					// again.
					Assert.False(save.Enabled);
					Fill(editor, "Neu");
					Assert.True(save.Enabled);

					name.Text = "Belegt";
					Assert.False(save.Enabled);
					Assert.Equal(System.Drawing.Color.Red, name.BackColor);
					name.Text = "Neu";
					Assert.True(save.Enabled);

					Find<CheckBox>(editor, "iOtherlogfile").Checked = true;
					Assert.False(save.Enabled);
					Find<TextBox>(editor, "iLogfile").Text = "/tmp/portal.log";
					Assert.True(save.Enabled);

					Find<TextBox>(editor, "iXml").Text = "";
					Assert.False(save.Enabled);
				}
				// An entry may keep its own name when edited. An editor told that the service is
				// running keeps save disabled even when every field is filled.
				using (PortalSettingsEditor editor = new PortalSettingsEditor(dat.Settings[0], false))
				{
					Fill(editor, "Belegt");
					Assert.True(Find<Button>(editor, "iSave").Enabled);
				}
				using (PortalSettingsEditor editor = new PortalSettingsEditor(null, true))
				{
					Fill(editor, "Neu");
					Assert.False(Find<Button>(editor, "iSave").Enabled);
				}
			});
		}

		[Fact]
		public void Import_FillsTheLoginFromAnAccountCfg()
		{
			string folder = Service.NewFolder();
			File.WriteAllText(Path.Combine(folder, "account.cfg"), "server=localhost:8080\r\nportal=demo\r\nuser=anna\r\npwd=p=w\r\nname=ignoriert\r\n");
			OnUiThread(() =>
			{
				SetDat(new PortalSettingsFile());
				using (PortalSettingsEditor editor = new PortalSettingsEditor(null, false))
				{
					// The editor is opened with Show, not ShowDialog, so this code goes on. The
					// file dialog opened by the import handler is the modal one, and the timer
					// accepts it as the first visible form with an AcceptButton.
					editor.Show();
					WhenOpen(f => f.AcceptButton != null, dialog => ((Button)dialog.AcceptButton).PerformClick());
					// The editor's private ofd dialog is pointed at the folder holding account.cfg
					// before the private handler is invoked with a null sender and null arguments.
					OpenFileDialog ofd = (OpenFileDialog)typeof(PortalSettingsEditor).GetField("ofd", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(editor);
					ofd.InitialDirectory = folder;
					typeof(PortalSettingsEditor).GetMethod("iImport_LinkClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(editor, new object[] { null, null });
					Assert.Equal("localhost:8080", Find<TextBox>(editor, "iServer").Text);
					Assert.Equal("demo", Find<TextBox>(editor, "iPortal").Text);
					Assert.Equal("anna", Find<TextBox>(editor, "iUser").Text);
					Assert.Equal("p=w", Find<TextBox>(editor, "iPwd").Text);
				}
			});
		}
	}
}
