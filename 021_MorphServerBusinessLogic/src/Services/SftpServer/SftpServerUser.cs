/*
 * A Rebex file-server user that also carries an SftpServerUserContext, so code holding the user
 * can reach that session's id, token, file-system provider and effective permissions.
 */
using Morph.Server.FSLogic.Models;
using Rebex.IO.FileSystem;
using Rebex.Net.Servers;

namespace Morph.Server.BusinessLogic.Services.SftpServer;

public class SftpServerUser : FileServerUser
{
  public SftpServerUserContext Context { get; }

  public UserSessionId EmServerSessionId => Context.EmServerSessionId;

  public SftpServerUser(
    string userName,
    string password,
    FileSystemProvider fileSystemProvider,
    string virtualRootPath,
    SftpServerUserContext context)
    : base(userName, password, fileSystemProvider, virtualRootPath)
  {
    Context = context;
  }
}
