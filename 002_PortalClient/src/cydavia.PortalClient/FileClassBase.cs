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
      MemoryStream memoryStream = new MemoryStream((byte[]) obj);
      SoapFormatter soapFormatter = new SoapFormatter();
      return soapFormatter.Deserialize((Stream) memoryStream);
    }
    public object GetObject() {
      MemoryStream memoryStream = new MemoryStream();
      SoapFormatter soapFormatter = new SoapFormatter();
      soapFormatter.Serialize((Stream) memoryStream, (object) this);
      return memoryStream.ToArray();
    }
    public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
    }
    #endregion Public Methods
  }
}
