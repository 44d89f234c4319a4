/*
 * Authorizes SFTP sessions against a server space. The session's Context must hold an
 * SftpServerUserContext, whose session token is authenticated and renewed through the auth
 * service. The resulting user session is turned into an InitiatorContext, which the general
 * authorization service checks against the space and the given requirements.
 */
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.FSLogic.Authorization.Resources;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.UserSignIn;
using Rebex.Net.Servers;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services.SftpServer
{
    public class SftpServerAuthorizationService(IInitiatorContextFactory initiatorContextFactory, IAuthService authenticationService, IAuthorizationService authorizationService) : ISftpServerAuthorizationService
    {
        private readonly IInitiatorContextFactory _initiatorContextFactory = initiatorContextFactory;
        private readonly IAuthService _authenticationService = authenticationService;
        private readonly IAuthorizationService _authorizationService = authorizationService;

        public InitiatorContext GetInitiatorContext(ServerSession sftpServerSession)
        {
            // A session whose Context is null or of another type fails here with a plain
            // Exception.
            var sftpServerUserContext = sftpServerSession.Context as SftpServerUserContext ?? throw new Exception("Context not set");
            // Request details are built from the session's client and server addresses alone, with
            // an empty header collection.
            var requestDetails = new HttpRequestDetails(sftpServerSession.ClientAddress, sftpServerSession.ServerAddress, false, new Dictionary<string, Microsoft.Extensions.Primitives.StringValues>());
            // When authentication fails this throws rather than returning, so callers get either a
            // built context or an exception.
            if (_authenticationService.TryAuthenticateAndRenew(sftpServerUserContext.SessionToken, requestDetails, out UserSessionBase? userSession))
            {
                return _initiatorContextFactory.BuildFromSession(requestDetails, userSession);
            }
            else
            {
                throw new Exception("Can't authenticate current SFTP server user");
            }
        }

        public AuthorizationResult Authorize(ServerSession sftpServerSession, IServerSpace serverSpace, IEnumerable<IAuthorizationRequirement> requirements)
        {
            if (sftpServerSession == null)
                throw new ArgumentNullException(nameof(sftpServerSession));

            if (serverSpace == null)
                throw new ArgumentNullException(nameof(serverSpace));

            if (requirements == null)
                throw new ArgumentNullException(nameof(requirements));

            // Resolving the context here means each call of this overload authenticates and renews
            // the session token again.
            var initiatorContext = GetInitiatorContext(sftpServerSession);

            return Authorize(initiatorContext, serverSpace, requirements);
        }

        public AuthorizationResult Authorize(InitiatorContext initiatorContext, IServerSpace serverSpace, IEnumerable<IAuthorizationRequirement> requirements)
        {
            if (initiatorContext == null)
                throw new ArgumentNullException(nameof(initiatorContext));

            if (serverSpace == null)
                throw new ArgumentNullException(nameof(serverSpace));

            if (requirements == null)
                throw new ArgumentNullException(nameof(requirements));


            // The asynchronous authorization runs on the thread pool and the calling thread blocks
            // until it finishes, so the result is returned synchronously. It cannot be cancelled,
            // because CancellationToken.None is passed.
            return Task.Run(() => _authorizationService.AuthorizeAsync(initiatorContext, new SpaceResource(serverSpace), requirements, CancellationToken.None)).GetAwaiter().GetResult();
        }

    }
}
