namespace Morph.CSContracts.FileBrowser;

/// <summary>The separator of the paths of a server space's files and folders, as the server gives and takes them.</summary>
public static class FileBrowserItemConstants
{
  public const string PathSeparator = "/";
}
