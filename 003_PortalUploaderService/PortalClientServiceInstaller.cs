/*
 * Registers the uploader as a Windows service for InstallUtil, which finds this class through the
 * RunInstaller attribute; the constructor adds one installer for the service entry and one for the
 * account its process runs under.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace cydavia.PortalClient {
 [RunInstaller(true)]
 public class PortalClientServiceInstaller : Installer {

  private System.ComponentModel.IContainer components;

  protected override void Dispose(bool disposing) {
   if (disposing && (components != null)) {
    components.Dispose();
   }
   base.Dispose(disposing);
  }

  private void InitializeComponent() {
   this.components = new System.ComponentModel.Container();
  }
  public PortalClientServiceInstaller() {
   InitializeComponent();
   ServiceInstaller MSI = new ServiceInstaller();
   MSI.ServiceName = "maxx PORTAL 2 Uploader Service";
   MSI.DisplayName = "maxx PORTAL 2 Uploader Service";
   MSI.Description = "cydavia PORTAL 2 Uploader Dienst zum Upload von Belegen auf einen cydavia PORTAL Server";
   // The service starts on its own when Windows boots.
   MSI.StartType = ServiceStartMode.Automatic;
   Installers.Add(MSI);
   ServiceProcessInstaller SPI = new ServiceProcessInstaller();
   // LocalSystem needs no credentials, so the user name and password stay null.
   SPI.Account = ServiceAccount.LocalSystem;
   SPI.Username = null;
   SPI.Password = null;
   Installers.Add(SPI);
  }
 }
}
