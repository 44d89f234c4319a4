/*
 * Issues and checks the signature tokens that let a task be triggered by a GET webhook. A token is
 * an HMAC, computed by the injected cryptor, over the job id, the normalized space name and the
 * space's password hash, encoded as URL-safe Base64. GenerateToken produces it from the current
 * space settings. ValidateToken either accepts the request and returns a system initiator context
 * carrying the token, or returns Failed.
 */
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Models.UserSignIn;
using Morph.Server.FSLogic.Models.UserIdentities;
using Morph.FSContracts;
using System;
using System.Linq;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic
{
    public class TaskTriggerTokenSignatureBuilder : ITaskTriggerTokenSignatureBuilder
    {
        private readonly ICryptor _cryptor;
        private readonly IRequestInitiatorTypeEvaluator _requestInitiatorTypeEvaluator;
        private readonly IInitiatorContextFactory _initiatorContextFactory;

        public TaskTriggerTokenSignatureBuilder(ICryptor cryptor,
            IRequestInitiatorTypeEvaluator requestInitiatorTypeEvaluator,
            IInitiatorContextFactory initiatorContextFactory)
        {
            _cryptor = cryptor;
            _requestInitiatorTypeEvaluator = requestInitiatorTypeEvaluator;
            _initiatorContextFactory = initiatorContextFactory;
        }

        public TriggerTokenValidationResult ValidateToken(IServerSpace serverSpace, ServerJob job, string tokenSignature, HttpRequestDetails httpRequestDetails)
        {
            if (serverSpace is null)
            {
                throw new ArgumentNullException(nameof(serverSpace));
            }

            if (job is null)
            {
                throw new ArgumentNullException(nameof(job));
            }

            if (httpRequestDetails is null)
            {
                throw new ArgumentNullException(nameof(httpRequestDetails));
            }

            // A job with GET triggering disabled fails before any token check, even in an
            // anonymous space.
            if (job.IsGetTriggerEnabled is false)
            {
                return TriggerTokenValidationResult.Failed;
            }

            // In a space open to anonymous access, the signature is not compared at all; it is
            // only recorded in the initiator authentication.
            if (serverSpace.SpaceAccessConfig.AllowAnonymousAccess)
            {
                var initiatorAuthentication = InitiatorAuthentication.NewGetWebhookToken(serverSpace.Name, job.ID, tokenSignature);
                // The initiator type comes from the request headers, and no client details are
                // attached.
                var initiatorType = _requestInitiatorTypeEvaluator.Evaluate(httpRequestDetails.Headers);
                var clientDetails = ClientDetails.None();
                return TriggerTokenValidationResult.NewSuccess(
                    _initiatorContextFactory.SystemWithSpecialAuthentication(
                        initiatorType,
                        initiatorAuthentication: initiatorAuthentication,
                        clientDetails: clientDetails));

            }
            else
            {
                // Without password protection the hash stays empty, which matches what
                // GenerateToken used.
                string passwordHash = string.Empty;
                var pwdAuthentication = serverSpace.SpaceAccessConfig.PwdProtectedAuthentication;
                if (pwdAuthentication.IsSome())
                {
                    passwordHash = pwdAuthentication.Value.PasswordHash;
                }

                // Two candidates are accepted: one computed with no password hash and one with the
                // current hash. A token generated while the space had no password therefore keeps
                // working after a password is set. A token made with an older password hash
                // matches neither and fails.
                var tokenSignCandidates = new[] {
                    ComputeAccessToken(job, serverSpace.NameNormalized, String.Empty),
                    ComputeAccessToken(job, serverSpace.NameNormalized, passwordHash)
                };

                // Compares the supplied signature against both candidates with exact,
                // case-sensitive string equality.
                if (tokenSignCandidates.Contains(tokenSignature))
                {
                    var initiatorAuthentication = InitiatorAuthentication.NewGetWebhookToken(serverSpace.Name, job.ID, tokenSignature);
                    var initiatorType = _requestInitiatorTypeEvaluator.Evaluate(httpRequestDetails.Headers);
                    var clientDetails = ClientDetails.None();
                    return TriggerTokenValidationResult.NewSuccess(
                        _initiatorContextFactory.SystemWithSpecialAuthentication(
                            initiatorType,
                            initiatorAuthentication: initiatorAuthentication,
                            clientDetails: clientDetails));
                }
            }

            // Reached only when the password-protected check finds no matching candidate.
            return TriggerTokenValidationResult.Failed;
        }

        private string ComputeAccessToken(ServerJob job, string spaceNameNormalized, string passwordHash)
        {
            // Joins the job id, space name and hash with underscores. For example, job J in space
            // s with hash H is signed as "J_s_H", so changing any of the three changes the token.
            string datapoint = $@"{job.IdAsString}_{spaceNameNormalized}_{passwordHash}";
            return _cryptor.CalculateHmac(datapoint).ToBase64StringUrlSafe();
        }

        public string GenerateToken(IServerSpace serverSpace, ServerJob job)
        {
            if (serverSpace is null)
            {
                throw new ArgumentNullException(nameof(serverSpace));
            }

            if (job is null)
            {
                throw new ArgumentNullException(nameof(job));
            }

            string passwordHash = string.Empty;
            var pwdAuthentication = serverSpace.SpaceAccessConfig.PwdProtectedAuthentication;
            if (pwdAuthentication.IsSome())
            {
                passwordHash = pwdAuthentication.Value.PasswordHash;
            }

            // Depends on the current password hash, so changing the space password changes the
            // token this returns.
            return ComputeAccessToken(job, serverSpace.NameNormalized, passwordHash);
        }
    }
}
