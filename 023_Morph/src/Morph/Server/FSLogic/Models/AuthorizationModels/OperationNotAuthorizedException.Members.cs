using System;

namespace Morph.Server.FSLogic.Models.AuthorizationModels
{
    public partial class OperationNotAuthorizedException
    {
        public OperationNotAuthorizedException(string message, Tuple<IAuthorizationRequirement, AuthorizationFailureReason>[] failures)
            : base(message)
        {
            this.failures = failures;
        }

        /// <summary>The refused requirements, each with the reason it failed.</summary>
        public Tuple<IAuthorizationRequirement, AuthorizationFailureReason>[] Failures => this.failures;
    }
}
