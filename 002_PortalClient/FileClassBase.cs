using System;
using System.IO;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Soap;

namespace cydavia.PortalClient {
  /// <summary>
  ///     Base class for all classes that need to be serialized to file as XML.
  /// </summary>
  [System.Serializable]
  public class FileClassBase : ISerializable {
    #region Constructors
    public FileClassBase() {
    }
    protected FileClassBase(SerializationInfo info, StreamingContext context) {
    }
    #endregion Constructors
    #region Public Methods
    /// <summary>
    ///     Deserialize object from a byte array
    /// </summary>
    /// <param name="obj">
    ///     serialized data as byte array
    /// </param>
    public static object SetObject(object obj) {
      // obj must be a byte array as returned by GetObject; any other type throws
      // InvalidCastException.
      MemoryStream memoryStream = new MemoryStream((byte[]) obj);
      SoapFormatter soapFormatter = new SoapFormatter();
      SettingsBinder binder = new SettingsBinder();
      soapFormatter.Binder = binder;
      // A type outside Allowed aborts the whole load with SerializationException.
      soapFormatter.SurrogateSelector = binder;
      return soapFormatter.Deserialize(memoryStream);
    }
    public object GetObject() {
      MemoryStream memoryStream = new MemoryStream();
      SoapFormatter soapFormatter = new SoapFormatter();
      // Serialized without the binder; the bytes are only checked when read back.
      soapFormatter.Serialize(memoryStream, this);
      return memoryStream.ToArray();
    }
    public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
    }
    #endregion Public Methods
  }
  /// <summary>
  ///     Lets the SOAP formatter create only the types that a settings file holds. The binder resolves the
  ///     named types; the selector is asked for every type, also for those that Mono resolves without the binder.
  /// </summary>
  internal class SettingsBinder : SerializationBinder, ISurrogateSelector {
    /// <summary>
    /// A new field type in PortalSettings must be added here, or every file containing it fails to
    /// load.
    /// </summary>
    private static readonly Type[] Allowed = { typeof(PortalSettingsFile), typeof(PortalSettings), typeof(object[]), typeof(byte[]), typeof(string), typeof(bool), typeof(int) };
    public override Type BindToType(string assemblyName, string typeName) {
      // Matched by full type name only; assemblyName is ignored.
      foreach (Type type in Allowed)
        if (type.FullName == typeName) return type;
      throw new SerializationException("Type \"" + typeName + "\" is not allowed in a settings file");
    }
    public ISerializationSurrogate GetSurrogate(Type type, StreamingContext context, out ISurrogateSelector selector) {
      if (Array.IndexOf(Allowed, type) < 0)
        throw new SerializationException("Type \"" + type.FullName + "\" is not allowed in a settings file");
      // Null means no surrogate, so allowed types deserialize normally.
      selector = null;
      return null;
    }
    public void ChainSelector(ISurrogateSelector selector) {
    }
    public ISurrogateSelector GetNextSelector() {
      return null;
    }
  }
}
