namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Maps a path relative to a base folder (a space's public folder, an agent's base path) to a full
/// physical path inside that folder.
/// </summary>
public interface IFilePathMapper
{
    /// <summary>
    /// Throws when the base path is not set or the relative path is rooted or climbs out of it.
    /// </summary>
    string Map(string basePath, string relativePath);
}
