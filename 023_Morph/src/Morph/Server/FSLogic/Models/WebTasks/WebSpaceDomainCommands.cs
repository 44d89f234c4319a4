using System;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    // The commands that change the domain lists of a web space. The handler finds the space by
    // webSpaceId, which holds the space name the web console gives.

    [Serializable]
    public sealed class AddWebSpaceAllowListDomain
    {
        public AddWebSpaceAllowListDomain(string webSpaceId, string domain)
        {
            this.webSpaceId = webSpaceId;
            this.domain = domain;
        }

        // ReSharper disable InconsistentNaming
        public string webSpaceId { get; }

        public string domain { get; }
        // ReSharper restore InconsistentNaming
    }

    [Serializable]
    public sealed class AddWebSpaceBlockListDomain
    {
        public AddWebSpaceBlockListDomain(string webSpaceId, string domain)
        {
            this.webSpaceId = webSpaceId;
            this.domain = domain;
        }

        // ReSharper disable InconsistentNaming
        public string webSpaceId { get; }

        public string domain { get; }
        // ReSharper restore InconsistentNaming
    }

    [Serializable]
    public sealed class BatchDeleteWebSpaceAllowListDomains
    {
        public BatchDeleteWebSpaceAllowListDomains(string webSpaceId, string[] domains)
        {
            this.webSpaceId = webSpaceId;
            this.domains = domains;
        }

        // ReSharper disable InconsistentNaming
        public string webSpaceId { get; }

        public string[] domains { get; }
        // ReSharper restore InconsistentNaming
    }

    [Serializable]
    public sealed class BatchDeleteWebSpaceBlockListDomains
    {
        public BatchDeleteWebSpaceBlockListDomains(string webSpaceId, string[] domains)
        {
            this.webSpaceId = webSpaceId;
            this.domains = domains;
        }

        // ReSharper disable InconsistentNaming
        public string webSpaceId { get; }

        public string[] domains { get; }
        // ReSharper restore InconsistentNaming
    }
}
