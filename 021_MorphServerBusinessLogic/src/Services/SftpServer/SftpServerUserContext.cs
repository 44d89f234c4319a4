/*
 * Holds per-user SFTP session state. The server session id, session token and mount-capable
 * file-system provider are fixed at construction and must not be null. The effective permissions
 * can be replaced later.
 */
using System;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserPermissions;
using Rebex.IO.FileSystem;

namespace Morph.Server.BusinessLogic.Services.SftpServer;

public class SftpServerUserContext
{
  public UserSessionId EmServerSessionId { get; }

  public string SessionToken { get; }

  public MountCapableFileSystemProvider FileSystemProvider { get; }

  /// <summary>
  /// May be null after construction, since the constructor accepts null here.
  /// ChangeEffectivePermissions rejects null, so once replaced the value stays non-null.
  /// </summary>
  public IEffectivePermissions EffectivePermissions { get; private set; }

  public SftpServerUserContext(
    UserSessionId emServerSessionId,
    string sessionToken,
    MountCapableFileSystemProvider fileSystemProvider,
    IEffectivePermissions effectivePermissions)
  {
    EmServerSessionId = emServerSessionId ?? throw new ArgumentNullException(nameof(emServerSessionId));
    SessionToken = sessionToken ?? throw new ArgumentNullException(nameof(sessionToken));
    FileSystemProvider = fileSystemProvider ?? throw new ArgumentNullException(nameof(fileSystemProvider));
    EffectivePermissions = effectivePermissions;
  }

  public void ChangeEffectivePermissions(IEffectivePermissions effectivePermissions)
  {
    EffectivePermissions = effectivePermissions ?? throw new ArgumentNullException(nameof(effectivePermissions));
  }
}
