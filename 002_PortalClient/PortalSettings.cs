using System;
using System.Configuration;
using System.Windows.Forms;


namespace cydavia.PortalClient {
  /// <summary>
  ///     This class holds all the connection details for the PortalClient class
  /// </summary>
  [Serializable]
  public class PortalSettings : FileClassBase {
    #region Fields
    private string _Name = "";
    private string _ServerName = "";
    private string _PortalName = "";
    private string _User = "";
    private string _Password = "";
    private bool _UseSSL = true;
    /// <summary>
    /// Default interval is 360; the setter turns values below 1 into 60.
    /// </summary>
    private int _Interval = 360;
    private bool _Enabled = true;
    private bool _EnableLogging = true;
    private string _LogFile = "";
    private string _SourceFolder = "";
    private string _ErrorFolder = "";
    private string _XMLSchema = "";
    /// <summary>
    /// Threads is kept in the range 1 to 20.
    /// </summary>
    private int _Threads = 1;
    #endregion Fields
    #region Constructors
    /// <summary>
    ///     Default Constructor
    /// </summary>
    public PortalSettings() {
    }
    /// <summary>
    ///     Deserialization Constructor
    /// </summary>
    protected PortalSettings(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {
      // Entry names must match those written in GetObjectData; a missing entry throws
      // SerializationException.
      Name = info.GetString("Name");
      ServerName = info.GetString("ServerName");
      PortalName = info.GetString("PortalName");
      User = info.GetString("User");
      // The password is stored encrypted in the file and held decrypted in memory. This key must
      // match the one in GetObjectData.
      Password = Crypting.DESDecrypt(info.GetString("Password"), "<ENCRYPTION_KEY_PLACEHOLDER>");
      UseSSL = info.GetBoolean("UseSSL");
      Interval = info.GetInt32("Interval");
      Enabled = info.GetBoolean("Enabled");
      EnableLogging = info.GetBoolean("EnableLogging");
      LogFile = info.GetString("LogFile");
      SourceFolder = info.GetString("SourceFolder");
      ErrorFolder = info.GetString("ErrorFolder");
      XMLSchema = info.GetString("XMLSchema");

      // Files without a Threads entry keep the default of 1.
      try {
        Threads = info.GetInt32("Threads");
      }
      catch { }
    }
    #endregion Constructors
    #region Properties
    public int Threads {
      get { return _Threads; }
      // Out-of-range values fall back to 1, not to the nearest bound: 0 and 25 both give 1.
      set { _Threads = (value > 0 && value <= 20) ? value : 1; }
    }
    public string XMLSchema {
      get { return _XMLSchema; }
      // Every string setter turns null into an empty string, so Equals never compares nulls.
      set { _XMLSchema = null != value ? value : ""; }
    }
    /// <summary>
    ///     Get or Set SourceFolder
    /// </summary>
    public string SourceFolder {
      get { return _SourceFolder; }
      set { _SourceFolder = null != value ? value : ""; }
    }
    /// <summary>
    ///     Get or Set ErrorFolder
    /// </summary>
    public string ErrorFolder {
      get { return _ErrorFolder; }
      set { _ErrorFolder = null != value ? value : ""; }
    }
    /// <summary>
    ///     Enable logging to file
    /// </summary>
    public bool EnableLogging {
      get { return _EnableLogging; }
      set { _EnableLogging = value; }
    }
    /// <summary>
    ///     Get or Set the log file path
    /// </summary>
    public string LogFile {
      get { return _LogFile; }
      set { _LogFile = (null != value) ? value : ""; }
    }
    /// <summary>
    ///     Get or Set the Configuration Name
    /// </summary>
    public string Name {
      get { return _Name; }
      set { _Name = (null != value) ? value : ""; }
    }
    /// <summary>
    ///     Get or Set the Portal Server Name
    /// </summary>
    public string ServerName {
      get { return _ServerName; }
      set { _ServerName = (null != value) ? value : ""; }
    }
    /// <summary>
    ///     Get or Set the Portal Name
    /// </summary>
    public string PortalName {
      get { return _PortalName; }
      set { _PortalName = (null != value) ? value : ""; }
    }
    /// <summary>
    ///     Get or Set the Portal User
    /// </summary>
    public string User {
      get { return _User; }
      set { _User = (null != value) ? value : ""; }
    }
    /// <summary>
    ///     Get or Set the users Password
    /// </summary>
    public string Password {
      get { return _Password; }
      set { _Password = (null != value) ? value : ""; }
    }
    /// <summary>
    ///     Use SSL Connection
    /// </summary>
    public bool UseSSL {
      get { return _UseSSL; }
      set { _UseSSL = value; }
    }
    /// <summary>
    ///     Get or Set the upload interval in minutes
    /// </summary>
    public int Interval {
      get { return _Interval; }
      // Values below 1 become 60, e.g. 0 or -5 give 60.
      set { _Interval = (value < 1) ? 60 : value; }
    }
    /// <summary>
    ///     Enable or disable this configuration
    /// </summary>
    public bool Enabled {
      get { return _Enabled; }
      set { _Enabled = value; }
    }
    #endregion Properties
    #region Methods
    /// <summary>
    ///     Implementation of <see cref="System.Runtime.Serialization.ISerializable.GetObjectData" />.
    /// </summary>
    public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
      // FileClassBase adds nothing, so the entries below are the whole payload.
      base.GetObjectData(info, context);
      info.AddValue("Name", Name);
      info.AddValue("ServerName", ServerName);
      info.AddValue("PortalName", PortalName);
      info.AddValue("User", User);
      // Encrypted with the same key the deserialization constructor uses to decrypt; the two must
      // stay equal.
      info.AddValue("Password", Crypting.DESEncrypt(Password, "<ENCRYPTION_KEY_PLACEHOLDER>"));
      info.AddValue("UseSSL", UseSSL);
      info.AddValue("Interval", Interval);
      info.AddValue("Enabled", Enabled);
      info.AddValue("EnableLogging", EnableLogging);
      info.AddValue("LogFile", LogFile);
      info.AddValue("SourceFolder", SourceFolder);
      info.AddValue("ErrorFolder", ErrorFolder);
      info.AddValue("XMLSchema", XMLSchema);
      info.AddValue("Threads", Threads);
    }
    /// <summary>
    ///     Compare with anther PortalSettings object
    /// </summary>
    public bool Equals(PortalSettings config) {
      // LoadConfig restarts a worker when this returns false, so a new field must be compared here
      // too. This overloads, not overrides, object.Equals; a null argument throws
      // NullReferenceException.
      return (this.Name == config.Name &&
                this.ServerName == config.ServerName &&
                this.PortalName == config.PortalName &&
                this.User == config.User &&
                this.Password == config.Password &&
                this.UseSSL == config.UseSSL &&
                this.Interval == config.Interval &&
                this.Enabled == config.Enabled &&
                this.EnableLogging == config.EnableLogging &&
                this.LogFile == config.LogFile &&
                this.SourceFolder == config.SourceFolder &&
                this.ErrorFolder == config.ErrorFolder &&
                this.XMLSchema == config.XMLSchema &&
                this.Threads == config.Threads);
    }
    #endregion Methods
  }
}
