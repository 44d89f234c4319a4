namespace Morph.CSContracts.FileOrigins;

public abstract partial class FileOrigin
{
  /// <summary>
  /// The attribute the origin is saved under in the project file.
  /// </summary>
  public const string Name = "fileOrigin";

  /// <summary>
  /// Leads an encoded linked origin, before the dot; a value with another lead reads as None.
  /// </summary>
  public const string Tag = "origin1";
}
