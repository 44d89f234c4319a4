using System;
using System.Threading;
using Morph.Server.FSLogic.Models.WebHookGateway;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// A domain added to the allow or block list of a web space, as the web space management handler gives it
    /// back: the domain record the list now holds.
    /// </summary>
    [Serializable]
    public sealed class AddWebSpacePermittedDomainOkResult
    {
        // ReSharper disable once InconsistentNaming
        internal WebSpaceDomainRecord domainRecord;

        public AddWebSpacePermittedDomainOkResult(WebSpaceDomainRecord domainRecord)
        {
            this.domainRecord = domainRecord;
        }

        public WebSpaceDomainRecord DomainRecord => domainRecord;
    }

    /// <summary>
    /// Adds a domain to a web space's allow list on the event bus; its result is the added domain.
    /// </summary>
    [Serializable]
    public sealed class AddWebSpaceAllowListDomainAwaitableRequest : AwaitableRequest<AddWebSpacePermittedDomainOkResult, AddWebSpaceAllowListDomain>
    {
        public AddWebSpaceAllowListDomainAwaitableRequest(InitiatorContext initiatorContext, AddWebSpaceAllowListDomain request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

    /// <summary>
    /// Adds a domain to a web space's block list on the event bus; its result is the added domain.
    /// </summary>
    [Serializable]
    public sealed class AddWebSpaceBlockListDomainAwaitableRequest : AwaitableRequest<AddWebSpacePermittedDomainOkResult, AddWebSpaceBlockListDomain>
    {
        public AddWebSpaceBlockListDomainAwaitableRequest(InitiatorContext initiatorContext, AddWebSpaceBlockListDomain request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

    /// <summary>
    /// Deletes domains from a web space's allow list on the event bus; its result is the web space as it now is.
    /// </summary>
    [Serializable]
    public sealed class BatchDeleteWebSpaceAllowListDomainsAwaitableRequest : AwaitableRequest<WebSpaceAggregated, BatchDeleteWebSpaceAllowListDomains>
    {
        public BatchDeleteWebSpaceAllowListDomainsAwaitableRequest(InitiatorContext initiatorContext, BatchDeleteWebSpaceAllowListDomains request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

    /// <summary>
    /// Deletes domains from a web space's block list on the event bus; its result is the web space as it now is.
    /// </summary>
    [Serializable]
    public sealed class BatchDeleteWebSpaceBlockListDomainsAwaitableRequest : AwaitableRequest<WebSpaceAggregated, BatchDeleteWebSpaceBlockListDomains>
    {
        public BatchDeleteWebSpaceBlockListDomainsAwaitableRequest(InitiatorContext initiatorContext, BatchDeleteWebSpaceBlockListDomains request, CancellationToken cancellationToken)
            : base(initiatorContext, request, cancellationToken)
        {
        }
    }

    /// <summary>
    /// The gateway refused the emails (or the access entries) of a web space's users (the ACL controller reports
    /// its first message against the email field).
    /// </summary>
    [Serializable]
    public sealed class GatewayWebSpaceAclEmailValidationError : GatewaySyncValidationErrorBase
    {
        public GatewayWebSpaceAclEmailValidationError(string[] errorMessage) : base(errorMessage)
        {
        }
    }

    /// <summary>
    /// The gateway refused a domain of a web space's allow or block list (the controllers report its first
    /// message against the domain field).
    /// </summary>
    [Serializable]
    public sealed class GatewayWebSpaceAclDomainValidationError : GatewaySyncValidationErrorBase
    {
        public GatewayWebSpaceAclDomainValidationError(string[] errorMessage) : base(errorMessage)
        {
        }
    }
}
