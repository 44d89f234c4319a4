namespace Morph.CSContracts.FileOrigins;

using System;
using System.IO;
using System.Text;

/// <summary>
/// What a linked file origin records about the server copy a project was opened from: its size
/// and date when read, its path on the server, the editor signature of its header and the hash
/// of the server it came from (Signature). Encoded as FileOrigin.Tag, a dot and the Base64 of a
/// small binary record; decoding anything else throws FormatException.
/// </summary>
internal sealed class FileOriginData
{
  private const byte FormatVersion = 1;

  public FileOriginData(long size, DateTime readDate, string path, string editedBy, string signature)
  {
    Size = size;
    ReadDate = readDate;
    Path = path ?? throw new ArgumentNullException(nameof(path));
    EditedBy = editedBy ?? throw new ArgumentNullException(nameof(editedBy));
    Signature = signature ?? throw new ArgumentNullException(nameof(signature));
  }

  public long Size { get; }

  /// <summary>
  /// In UTC.
  /// </summary>
  public DateTime ReadDate { get; }

  public string Path { get; }

  public string EditedBy { get; }

  /// <summary>
  /// The origin hash of the server and space the file was read from.
  /// </summary>
  public string Signature { get; }

  public string EncodeToBase64String()
  {
    using var stream = new MemoryStream();
    using (var writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true))
    {
      writer.Write(FormatVersion);
      writer.Write(Size);
      writer.Write(ReadDate.ToUniversalTime().Ticks);
      writer.Write(Path);
      writer.Write(EditedBy);
      writer.Write(Signature);
    }
    return FileOrigin.Tag + "." + Convert.ToBase64String(stream.ToArray());
  }

  public static FileOriginData DecodeFromBase64String(string encoded)
  {
    if (encoded == null)
    {
      throw new ArgumentNullException(nameof(encoded));
    }
    var split = encoded.Split('.');
    if (split.Length != 2 || split[0] != FileOrigin.Tag)
    {
      throw new FormatException("Not an encoded file origin.");
    }
    try
    {
      using var reader = new BinaryReader(new MemoryStream(Convert.FromBase64String(split[1])), Encoding.UTF8);
      if (reader.ReadByte() != FormatVersion)
      {
        throw new FormatException("Unknown file origin format.");
      }
      var size = reader.ReadInt64();
      var readDate = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
      return new FileOriginData(size, readDate, reader.ReadString(), reader.ReadString(), reader.ReadString());
    }
    catch (EndOfStreamException e)
    {
      throw new FormatException("Truncated file origin.", e);
    }
  }
}
