/*
 * Describes where a dataset came from: either Linked, carrying an encoded value that is decoded
 * lazily into size, date, path and hash, or None. Save writes the value as an XML attribute, or
 * removes it for None. Read turns the attribute back into an origin and falls back to None when
 * the value is absent or badly formed.
 */
namespace Morph.CSContracts.FileOrigins;

using System;
using System.Xml.Linq;
using Util;

public abstract partial class FileOrigin
{
  protected FileOrigin()
  {
  }

  /// <summary>
  /// Encoded signature of the datasets. Exception means bad data. 
  /// </summary>
  public sealed class Linked : FileOrigin
  {
    public Linked(string encodedValue)
    {
      EncodedValue = encodedValue ?? throw new ArgumentNullException(nameof(encodedValue));
      // Nothing is decoded here, so bad data throws only when a property is first read;
      // PublicationOnly lets concurrent readers race and keeps one result.
      _data = new(Decode, System.Threading.LazyThreadSafetyMode.PublicationOnly);
    }

    public Linked(long originalFileSize, DateTime originalFileDateTime, string projectPath, string originalSignature, string originHash)
    {
      if (projectPath == null)
      {
        throw new ArgumentNullException(nameof(projectPath));
      }
      if (originalSignature == null)
      {
        throw new ArgumentNullException(nameof(originalSignature));
      }
      if (originHash == null)
      {
        throw new ArgumentNullException(nameof(originHash));
      }

      // The date is converted to UTC before encoding, so OriginalFileDateTime returns the UTC
      // form.
      var data = new FileOriginData(originalFileSize, originalFileDateTime.ToUniversalTime(), projectPath, originalSignature, originHash);
      EncodedValue = data.EncodeToBase64String();
      _data = new(() => this.Decode(), System.Threading.LazyThreadSafetyMode.PublicationOnly);
    }

    public long OriginalFileSize => _data.Value.Size;

    public DateTime OriginalFileDateTime => _data.Value.ReadDate;

    public string ProjectPath => _data.Value.Path;

    public string OriginHash => _data.Value.Signature;

    public string EncodedValue { get; }

    readonly Lazy<FileOriginData> _data;

    private FileOriginData Decode()
    {
      return FileOriginData.DecodeFromBase64String(EncodedValue);
    }
    
  }


  public sealed class None : FileOrigin
  {
    public None() { }
  }

  public void Save(XElement data)
  {
    if(data == null) {
    throw new ArgumentNullException(nameof(data));
    }
    switch (this) 
    {
      case Linked l:
        data.SetAttributeValue(Name, l.EncodedValue);
        break;
      case None:
        // Setting a null value removes the attribute, so Read later finds nothing and returns
        // None.
        data.SetAttributeValue(Name, null);
        break;
      default:
      throw new NotSupportedException(
        $"{nameof(FileOrigin)} type supported only as {nameof(Linked)} or {nameof(None)}");
    }    
  }

  public FileOrigin Read(XElement data)
  {
    if(data == null) {
    throw new ArgumentNullException(nameof(data));
    }
    var value = data.GetXAttributeValue(Name, returnEmptyStringIfNotFound: false);
    if(value == null)
    {
      return new None();
    }
    
    // The value must split on '.' into exactly two parts, the first equal to Tag; for example
    // "p.q.r" gives three parts and yields None.
    var split = value.Split('.');
    return
      split.Length != 2 || split[0] != Tag ? // Format or content error
        new None() :
        new Linked(value);
  }
}
