/*
 * Contract for turning relative paths into full ones and for exposing fixed locations for
 * settings, logs, journal database, password vault and repository.
 */
namespace Morph.Server.FSLogic
{ 
  public interface IApplicationPathMappingService
  {
    
    string MapGlobalConfigPath(string relativePath);

    string GetSettingsXmlPath();

    string MapAppDirectoryPath(string relativePath);

    string AppRootDirectory { get; }

    string OtherLogsFolder { get; }

    string EmbeddedJournalDbPath { get; }

    string PasswordVaultPath { get; }
    string SpacelessRepoPath { get; }
  }
}
