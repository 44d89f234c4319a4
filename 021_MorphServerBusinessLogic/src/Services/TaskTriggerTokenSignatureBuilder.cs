/*
 * Builds and checks the signature that lets a task be triggered through a GET webhook.
 * GenerateToken and ValidateToken derive the signature the same way. The first password-protected
 * authentication configured for the space supplies a password hash when it is basic
 * authentication, and ComputeAccessToken passes the job id, the normalized space name and that
 * hash to the cryptor's HMAC and URL-safe Base64-encodes the result. ValidateToken accepts either
 * the signature built with the hash or one built with an empty hash, and wraps a match into an
 * InitiatorContext describing the webhook caller.
 */
using System;
using System.Linq;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Model.Auth;
using Morph.Server.BusinessLogic.Services.Auth;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.BusinessLogic.Helper;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Class encapsulating the logic around building a hmac token based on the task id and the space name normalized.
    /// </summary>
    public class TaskTriggerTokenSignatureBuilder : ITaskTriggerTokenSignatureBuilder
    {
        private readonly ICryptor _cryptor;

        public TaskTriggerTokenSignatureBuilder(ICryptor cryptor)
        {
            _cryptor = cryptor;
        }

        /// <summary>
        /// Only missing arguments throw; a disabled trigger or a signature that does not match
        /// returns Failed instead.
        /// </summary>
        public TriggerTokenValidationResult ValidateToken(IServerSpace serverSpace,
            ServerJob job,
            string tokenSignature,
            HttpRequestDetails httpRequestDetails)
        {
            if (serverSpace == null)
            {
                throw new ArgumentNullException(nameof(serverSpace));
            }

            if (job == null)
            {
                throw new ArgumentNullException(nameof(job));
            }

            if (httpRequestDetails == null)
            {
                throw new ArgumentNullException(nameof(httpRequestDetails));
            }

            // This is checked before the space security, so a disabled GET trigger fails even on
            // an anonymous space.
            if (!job.IsGetTriggerEnabled)
            {
                return TriggerTokenValidationResult.Failed;
            }

            // Whatever signature was sent is accepted here without comparison, and it is still
            // recorded in the initiator authentication.
            if (serverSpace.SpaceSecurity.SpaceAuthentication is AnonymousSpaceAuthentication)
            {
                //this action is anonymous, no token check is required
                var wInitiatorAuthentication = InitiatorAuthentication.NewGetWebhookToken(serverSpace.Name,
                                                                                          job.ID,
                                                                                          tokenSignature);

                return new TriggerTokenValidationResult.Success(new InitiatorContext(RequestInitiatorTypeBuilder.Build(httpRequestDetails.Headers,
                                                                                                                       UserRole.User),
                                                                                       wInitiatorAuthentication,
                                                                                       httpRequestDetails.RemoteIpAddress));
            }
            else
            {
                var securePassword = string.Empty;
                // FirstOrDefault takes the first password-protected entry. When there is none, or
                // it is not basic authentication, securePassword stays empty and both tokens
                // computed below come out identical.
                var spaceAccessPasswordRestriction = serverSpace.SpaceSecurity.ConfiguredSpaceAuthentications.FirstOrDefault(x => x.AccessRestriction == SpaceAccessRestriction.PasswordProtected);
                if (spaceAccessPasswordRestriction is BasicSpaceAuthentication wBasicSpaceAuthentication)
                {
                    securePassword = wBasicSpaceAuthentication.PasswordHash;
                }

                //A hmac-token based only on space name normalized and job id must succeed on space secured with basic security too.
                //Security hole, but we can leave it highly secured and use it only for webhooks
                var anyPasswordToken = ComputeAccessToken(job, serverSpace.NameNormalized, string.Empty);
                // This must be derived exactly as in GenerateToken, or tokens issued there stop
                // validating. A changed space password hash changes this value, so tokens
                // generated before the change no longer match it.
                var spaceSecuredToken = ComputeAccessToken(job, serverSpace.NameNormalized, securePassword);

                var acceptedSignatures = new[] { anyPasswordToken, spaceSecuredToken };

                // Enumerable.Contains uses the default string comparer, so this is an ordinal,
                // case-sensitive match against both candidates.
                if (acceptedSignatures.Contains(tokenSignature))
                {
                    var wInitiatorAuthentication = InitiatorAuthentication.NewGetWebhookToken(serverSpace.Name,
                                                                                              job.ID,
                                                                                              tokenSignature);

                    return new TriggerTokenValidationResult.Success(new InitiatorContext(RequestInitiatorTypeBuilder.Build(httpRequestDetails.Headers,
                                                                                                                           UserRole.User),
                                                                                           wInitiatorAuthentication,
                                                                                           httpRequestDetails.RemoteIpAddress));
                }
            }

            return TriggerTokenValidationResult.Failed;
        }

        /// <summary>
        /// Example: job IdAsString "42" in space "sales" with hash "h" gives the message
        /// "42_sales_h". Its HMAC bytes are then Base64-encoded in URL-safe form.
        /// </summary>
        private string ComputeAccessToken(ServerJob job,
                                          string spaceNameNormalized,
                                          string passwordHash)
        {
            var message = $"{job.IdAsString}_{spaceNameNormalized}_{passwordHash}";

            var buffer = _cryptor.CalculateHmac(message);

            var secureAccessToken = buffer.ToBase64StringUrlSafe();

            return secureAccessToken;
        }

        /// <summary>
        /// Returns null for anonymous spaces, where ValidateToken needs no signature; otherwise
        /// returns the same value ValidateToken computes as spaceSecuredToken. IsGetTriggerEnabled
        /// is not checked here, so a token can be produced for a job whose trigger is off, but it
        /// will not validate until the trigger is enabled.
        /// </summary>
        public string GenerateToken(IServerSpace serverSpace, ServerJob job)
        {
            if (serverSpace == null)
            {
                throw new ArgumentNullException(nameof(serverSpace));
            }

            if (job == null)
            {
                throw new ArgumentNullException(nameof(job));
            }

            if (serverSpace.SpaceSecurity.SpaceAuthentication is AnonymousSpaceAuthentication)
            {
                //if the current space is anonymous - no password should be send and used
                return null;
            }

            var securePassword = string.Empty;
            var spaceAccessPasswordRestriction = serverSpace.SpaceSecurity.ConfiguredSpaceAuthentications.FirstOrDefault(x => x.AccessRestriction == SpaceAccessRestriction.PasswordProtected);
            if (spaceAccessPasswordRestriction is BasicSpaceAuthentication wBasicSpaceAuthentication)
            {
                securePassword = wBasicSpaceAuthentication.PasswordHash;
            }

            var spaceAccessToken = ComputeAccessToken(job, serverSpace.NameNormalized, securePassword);

            return spaceAccessToken;
        }
    }
}
