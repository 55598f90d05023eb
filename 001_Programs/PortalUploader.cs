/*
 * Starts the Windows Forms uploader by loading an INI file from the assembly's folder, handing it
 * to the proxy and SMTP settings, and running the main GUI, which blocks until the GUI closes.
 */
using System;
using System.Windows.Forms;


namespace cydavia.PortalClient
{
  static class Program
  {
    public static IniFile INI = null;
    public static PortalSettingsFile DAT = new PortalSettingsFile();

    /// <summary>
    /// Der Haupteinstiegspunkt für die Anwendung.
    /// </summary>
    [STAThread]
    static void Main()
    {
      try
      {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        INI = new IniFile(System.IO.Path.Combine(IsolatedFileSystem.AssemblyPath, "PortalUploader.ini"), true);
        
        // Both settings classes are given this same INI instance before the GUI starts.
        ProxySettings.INI = INI;
        SMTPSettings.INI = INI;

        Application.Run(new GUI());
      }
      catch (Exception e)
      {
        // An exception with an empty message is swallowed without being logged or shown.
        if (e.Message != "")
        {
          Logging.Write(e.ToString());
          MessageBox.Show(e.ToString(), "Exception", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
        }
      }
    }
  }
}
