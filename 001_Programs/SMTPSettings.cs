using System;

namespace cydavia.PortalClient
{
  /// <summary>
  /// SMTP-Einstellungen aus der PortalUploader.ini
  /// </summary>
  public static class SMTPSettings
  {
    /// <summary>
    /// Null until some caller assigns an IniFile to it.
    /// </summary>
    public static IniFile INI = null;
  }
}
