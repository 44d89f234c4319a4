/*
 * Authenticates the built-in administrator by password. Only the user name "Administrator" is
 * accepted, and remote logins are blocked unless a setting allows them. The password is checked
 * against a SHA-256 challenge digest built from the stored admin hash. On success, BuildAuthResult
 * assembles an admin identity and request context from the current HTTP context. Null user name or
 * password throws. Every other outcome is returned as a Failed or NotApplicable result rather than
 * thrown.
 */
using System;
using System.Collections.Immutable;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using JetBrains.Annotations;
using Morph.CSContracts.Util;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model.Auth;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.WebConsole.Extensions;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.Authentication
{
    public class EmLocalUserAuthProvider : IAuthProvider
    {
        private readonly ISettingsManager serverSettings;
        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly IEventBusPipe<EmLocalUserAuthProvider> _serviceEventHelper;

        public EmLocalUserAuthProvider()
        {

        }
        public EmLocalUserAuthProvider(ISettingsManager serverSettings, IHttpContextAccessor httpContextAccessor, IEventBusPipe<EmLocalUserAuthProvider> serviceEventHelper)
        {
            this.serverSettings = serverSettings;
            this.httpContextAccessor = httpContextAccessor;
            _serviceEventHelper = serviceEventHelper;
        }
        public AuthProviderType SupportedProviderType => AuthProviderType.LocalUser;

        /// <summary>
        /// Runs synchronously: each branch wraps its result in Task.FromResult, and the
        /// cancellation token is never read. A request that is not an AuthenticateByPasswordRequest
        /// gets NotApplicable.
        /// </summary>
        public Task<AuthResult> AuthenticateAsync(AuthenticateRequestBase r, CancellationToken cancellationToken)  
        {
            if (r == null) throw new ArgumentNullException(nameof(r));
            var requestTK = r;

            if (requestTK is AuthenticateByPasswordRequest req)
            {
                if (req.UserName == null) throw new ArgumentNullException(nameof(req.UserName));
                if (req.Password == null) throw new ArgumentNullException(nameof(req.Password));

                // The != comparison is ordinal and case-sensitive, so "administrator" in lower
                // case fails here.
                if (req.UserName != "Administrator")
                    return Task.FromResult<AuthResult>(new AuthResult.Failed("Wrong user name"));

                var isLocalConnection = httpContextAccessor.HttpContext.IsLocal();

                // While remote administrator access is disabled in settings, every non-local administrator
                // password login fails here, before the hash is computed.
                if (!isLocalConnection && !serverSettings.CurrentSettings.IsAdminRemoteAccessEnabled) 
                {
                    return Task.FromResult<AuthResult>(new AuthResult.Failed("Administrator remote access is forbidden by system settings"));
                }

                // An empty or whitespace stored hash means no admin password is configured, so
                // login is refused instead of hashing an empty value.
                if (string.IsNullOrWhiteSpace(serverSettings.CurrentSettings.AdminPasswordHash)) 
                {
                    return Task.FromResult<AuthResult>(new AuthResult.Failed("Administrator password is not set"));
                }

                // req.Password is expected to hold a digest, not the password: SHA-256 over the
                // UTF-8 bytes of stored hash + RequestToken + ClientSeed, hex-encoded. For
                // example, with stored hash "h1", token "t1" and seed "s1", the bytes of "h1t1s1"
                // are hashed and the hex string is compared with req.Password.
                string generatedPasswordHash;
                using (var hash = CryptographyAlgorithms.CreateSha256())
                {
                    var enc = Encoding.UTF8;
                    var buff = enc.GetBytes(serverSettings.CurrentSettings.AdminPasswordHash + r.RequestToken + req.ClientSeed);
                    var hex = hash.ComputeHash(buff);

                    generatedPasswordHash = ContractsUtil.ByteArrayToHexString(hex);
                }

                // string.Equals is ordinal, so the client's hex text must match the casing
                // produced by ByteArrayToHexString exactly.
                if (Str.IsNotEmpty(generatedPasswordHash) && string.Equals(generatedPasswordHash, req.Password))
                    return Task.FromResult<AuthResult>(BuildAuthResult(req.UserName));

                return Task.FromResult<AuthResult>(new AuthResult.Failed("Wrong password"));

            }

            return Task.FromResult<AuthResult>(new AuthResult.NotApplicable("Wrong request type for the selected provider."));
        }

        /// <summary>
        /// Grants the "Admin" role under provider type LocalUser. The initiator is derived from the
        /// request headers with UserRole.Admin. Because it reads HttpContext for the headers and
        /// the remote IP, it only works during a live request.
        /// </summary>
        [MustUseReturnValue]
        private AuthResult BuildAuthResult(string userName)
        {
            var identity = new LocalUserIdentity(AuthProviderType.LocalUser, userName, new[] {"Admin"});

            var initiator = BusinessLogic.Services.Auth.RequestInitiatorTypeBuilder.Build(httpContextAccessor.HttpContext.Request.Headers, UserRole.Admin);
            var authentication = InitiatorAuthentication.NewUserPassword(userName);

            var ctx = new UserProtoContext(initiator, authentication);

            var r = new AuthResult.Successfull(httpContextAccessor.HttpContext.Connection.RemoteIpAddress, identity, ctx);

            return r;
        }
    }
}
