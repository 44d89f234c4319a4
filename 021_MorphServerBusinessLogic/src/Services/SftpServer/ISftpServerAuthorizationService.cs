/*
 * Authorizes actions in a space against a set of requirements. The caller can be identified either
 * by a Rebex SFTP ServerSession or by an InitiatorContext, and GetInitiatorContext derives that
 * context from a session.
 */
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Rebex.Net.Servers;

namespace Morph.Server.BusinessLogic.Services.SftpServer;

public interface ISftpServerAuthorizationService
{
    AuthorizationResult Authorize(ServerSession sftpServerSession, IServerSpace serverSpace, IEnumerable<IAuthorizationRequirement> requirements);
    AuthorizationResult Authorize(InitiatorContext initiatorContext, IServerSpace serverSpace, IEnumerable<IAuthorizationRequirement> requirements);
    InitiatorContext GetInitiatorContext(ServerSession sftpServerSession);
}
