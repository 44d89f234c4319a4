using System;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.RepositoryProviders.Model;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.FSLogic.Models
{
    // The requests the shared connectors service takes, as F# records show themselves to C#: a
    // constructor in field order (its parameter names are the ones the callers name) and read-only
    // properties. A write password hash of None means none was given.

    /// <summary>
    /// A new connector for the space repository, under the given record id.
    /// </summary>
    [Serializable]
    public sealed class SharedConnectorCreateRequest
    {
        public SharedConnectorCreateRequest(SerializedConnectorData connectorData, string userName, FSharpOption<string> writePasswordHash, Guid recordId)
        {
            this.ConnectorData = connectorData;
            this.UserName = userName;
            this.WritePasswordHash = writePasswordHash;
            this.RecordId = recordId;
        }

        public SerializedConnectorData ConnectorData { get; }
        public string UserName { get; }
        public FSharpOption<string> WritePasswordHash { get; }
        public Guid RecordId { get; }
    }

    /// <summary>
    /// A changed connector; <see cref="LastUpdated"/> is the version of the row the caller read.
    /// </summary>
    [Serializable]
    public sealed class SharedConnectorUpdateRequest
    {
        public SharedConnectorUpdateRequest(SerializedConnectorData connectorData, string userName, DateTime lastUpdated, FSharpOption<string> writePasswordHash, Guid recordId)
        {
            this.ConnectorData = connectorData;
            this.UserName = userName;
            this.LastUpdated = lastUpdated;
            this.WritePasswordHash = writePasswordHash;
            this.RecordId = recordId;
        }

        public SerializedConnectorData ConnectorData { get; }
        public string UserName { get; }
        public DateTime LastUpdated { get; }
        public FSharpOption<string> WritePasswordHash { get; }
        public Guid RecordId { get; }
    }

    /// <summary>
    /// Removes a connector; <see cref="LastUpdated"/> is the version of the row the caller read.
    /// </summary>
    [Serializable]
    public sealed class SharedConnectorDeleteRequest
    {
        public SharedConnectorDeleteRequest(string name, DateTime lastUpdated, FSharpOption<string> writePasswordHash, Guid recordId, string userName)
        {
            this.Name = name;
            this.LastUpdated = lastUpdated;
            this.WritePasswordHash = writePasswordHash;
            this.RecordId = recordId;
            this.UserName = userName;
        }

        public string Name { get; }
        public DateTime LastUpdated { get; }
        public FSharpOption<string> WritePasswordHash { get; }
        public Guid RecordId { get; }
        public string UserName { get; }
    }

    [Serializable]
    public sealed class SharedConnectorChangeWritePasswordRequest
    {
        public SharedConnectorChangeWritePasswordRequest(FSharpOption<string> oldPassword, FSharpOption<string> newPassword)
        {
            this.OldPassword = oldPassword;
            this.NewPassword = newPassword;
        }

        public FSharpOption<string> OldPassword { get; }
        public FSharpOption<string> NewPassword { get; }
    }

    [Serializable]
    public sealed class SharedConnectorChangeReadPasswordRequest
    {
        public SharedConnectorChangeReadPasswordRequest(FSharpOption<string> oldPassword, FSharpOption<string> newPassword)
        {
            this.OldPassword = oldPassword;
            this.NewPassword = newPassword;
        }

        public FSharpOption<string> OldPassword { get; }
        public FSharpOption<string> NewPassword { get; }
    }

    [Serializable]
    public sealed class SharedConnectorValidateWritePasswordRequest
    {
        public SharedConnectorValidateWritePasswordRequest(FSharpOption<string> passwordHash)
        {
            this.PasswordHash = passwordHash;
        }

        public FSharpOption<string> PasswordHash { get; }
    }

    /// <summary>
    /// Points the space at another repository file, opened with the given read password.
    /// </summary>
    [Serializable]
    public sealed class SharedConnectorChangeRepositoryRequest
    {
        public SharedConnectorChangeRepositoryRequest(string repositoryFilePath, FSharpOption<string> readPassword)
        {
            this.RepositoryFilePath = repositoryFilePath;
            this.ReadPassword = readPassword;
        }

        public string RepositoryFilePath { get; }
        public FSharpOption<string> ReadPassword { get; }
    }

    /// <summary>
    /// A new repository file for a space.
    /// </summary>
    [Serializable]
    public sealed class CreateSharedRepositoryRequest
    {
        public CreateSharedRepositoryRequest(string writePassword, RepositoryEncryptionConfig repositoryEncryptionConfig, string repositoryFile, string spaceNameNormalized)
        {
            this.WritePassword = writePassword;
            this.RepositoryEncryptionConfig = repositoryEncryptionConfig;
            this.RepositoryFile = repositoryFile;
            this.SpaceNameNormalized = spaceNameNormalized;
        }

        public string WritePassword { get; }
        public RepositoryEncryptionConfig RepositoryEncryptionConfig { get; }
        public string RepositoryFile { get; }
        public string SpaceNameNormalized { get; }
    }

    /// <summary>
    /// A space that uses an existing repository file (another space's).
    /// </summary>
    [Serializable]
    public sealed class UseSharedRepositoryRequest
    {
        public UseSharedRepositoryRequest(RepositoryEncryptionConfig repositoryEncryptionConfig, string repositoryFile, string spaceNameNormalized)
        {
            this.RepositoryEncryptionConfig = repositoryEncryptionConfig;
            this.RepositoryFile = repositoryFile;
            this.SpaceNameNormalized = spaceNameNormalized;
        }

        public RepositoryEncryptionConfig RepositoryEncryptionConfig { get; }
        public string RepositoryFile { get; }
        public string SpaceNameNormalized { get; }
    }

    /// <summary>
    /// What the web console shows of a space repository: its path, the errors met opening it, and
    /// whether it has read and write passwords.
    /// </summary>
    [Serializable]
    public sealed class RepositoryMetadata
    {
        public RepositoryMetadata(string repositoryPath, string[] errors, bool hasReadPassword, bool hasWritePassword)
        {
            this.RepositoryPath = repositoryPath;
            this.Errors = errors;
            this.HasReadPassword = hasReadPassword;
            this.HasWritePassword = hasWritePassword;
        }

        public string RepositoryPath { get; }
        public string[] Errors { get; }
        public bool HasReadPassword { get; }
        public bool HasWritePassword { get; }
    }
}
