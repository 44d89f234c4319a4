/*
 * Authenticates access to one space by password. The request's UserName names the space, and that
 * space's configured authentication kind decides the outcome. Only BasicSpaceAuthentication can
 * succeed, by matching a SHA-256 challenge digest of the space's stored hash, the request token
 * and the client seed. Anonymous and any other kinds fail. Success yields a role-less space
 * identity with a SpaceAccess context built by BuildAuthResult.
 */
using System;
using System.Collections.Immutable;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Morph.CSContracts.Util;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model.Auth;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;

namespace Morph.Server.WebConsole.Authentication
{
    public class EmSpaceAuthProvider : IAuthProvider
    {
        private ISpacesManager _spacesManager;
        private readonly IHttpContextAccessor httpContextAccessor;
        public AuthProviderType SupportedProviderType => AuthProviderType.SpacePassword;

        public EmSpaceAuthProvider(ISpacesManager spacesManager, IHttpContextAccessor httpContextAccessor)
        {
            _spacesManager = spacesManager;
            this.httpContextAccessor = httpContextAccessor;
        }
        /// <summary>
        /// The identity carries only the space name and an empty role list; access rights come from
        /// the initiator's UserRole.SpaceAccess, derived from request headers. It reads
        /// HttpContext, so it is only valid during a request.
        /// </summary>
        private AuthResult BuildAuthResult(IServerSpace space)
        {
            var identity = new PasswordProtectedSpaceIdentity(space.Name, new string[0]);

            var initiator = BusinessLogic.Services.Auth.RequestInitiatorTypeBuilder.Build(httpContextAccessor.HttpContext.Request.Headers, UserRole.SpaceAccess);
            var authentication = InitiatorAuthentication.NewSpacePassword(space.Name);

            var ctx = new UserProtoContext(initiator, authentication);

            var r = new AuthResult.Successfull(httpContextAccessor.HttpContext.Connection.RemoteIpAddress, identity, ctx);

            return r;
        }
        public Task<AuthResult> AuthenticateAsync(AuthenticateRequestBase request, CancellationToken cancellationToken)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));

            var requestTK = request;

            if (requestTK is AuthenticateByPasswordRequest r)
            {
                // UserName is reused as the space name. An unknown space gives Failed, not
                // NotApplicable.
                IServerSpace space = _spacesManager.GetSpace(r.UserName);

                if (space == null) return Task.FromResult<AuthResult>(new AuthResult.Failed("Space not found"));


                var inputPassword = r.Password;

                switch (space.SpaceSecurity.SpaceAuthentication)
                {
                    // An anonymous space rejects password login outright rather than letting it
                    // through.
                    case AnonymousSpaceAuthentication _:
                    return Task.FromResult<AuthResult>(new AuthResult.Failed("This space requires anonymous access"));
                    case BasicSpaceAuthentication x:
                    // The digest scheme matches the administrator login: SHA-256 over the UTF-8
                    // bytes of stored hash + RequestToken + ClientSeed, hex-encoded, then compared
                    // ordinally with r.Password.
                    var saltedPassword = x.PasswordHash;
                    string generatedPasswordHash;
                    using (var hash = CryptographyAlgorithms.CreateSha256())
                    {
                        var enc = Encoding.UTF8;
                        var buff = enc.GetBytes(saltedPassword + r.RequestToken + r.ClientSeed);
                        var hex = hash.ComputeHash(buff);

                        generatedPasswordHash = ContractsUtil.ByteArrayToHexString(hex);
                    }

                    if (Str.IsNotEmpty(generatedPasswordHash) && string.Equals(generatedPasswordHash, r.Password))
                        return Task.FromResult<AuthResult>(BuildAuthResult(space));

                    return Task.FromResult<AuthResult>(new AuthResult.Failed("Wrong password"));
                    default:
                    return Task.FromResult<AuthResult>(new AuthResult.Failed("This space requires another authentication method."));
                }

            }

            // Only AuthenticateByPasswordRequest is handled; any other request type is
            // NotApplicable.
            return Task.FromResult<AuthResult>(new AuthResult.NotApplicable("not supported provider"));
        }
    }
}
