using System;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// Which of its lists of domains a web space applies: none (any domain is let in), the allow
    /// list or the block list.
    /// </summary>
    [Serializable]
    public sealed class WebSpaceDomainRestrictionMode : IEquatable<WebSpaceDomainRestrictionMode>
    {
        public static class Tags
        {
            public const int PermitAny = 0;
            public const int Allowlist = 1;
            public const int Blocklist = 2;
        }

        private WebSpaceDomainRestrictionMode(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static WebSpaceDomainRestrictionMode PermitAny { get; } = new WebSpaceDomainRestrictionMode(Tags.PermitAny);
        public static WebSpaceDomainRestrictionMode Allowlist { get; } = new WebSpaceDomainRestrictionMode(Tags.Allowlist);
        public static WebSpaceDomainRestrictionMode Blocklist { get; } = new WebSpaceDomainRestrictionMode(Tags.Blocklist);

        public bool IsPermitAny => this.Tag == Tags.PermitAny;
        public bool IsAllowlist => this.Tag == Tags.Allowlist;
        public bool IsBlocklist => this.Tag == Tags.Blocklist;

        public bool Equals(WebSpaceDomainRestrictionMode other) => other is not null && this.Tag == other.Tag;

        public override bool Equals(object obj) => this.Equals(obj as WebSpaceDomainRestrictionMode);

        public override int GetHashCode() => this.Tag;
    }

    /// <summary>
    /// A domain in a web space list, by its name.
    /// </summary>
    [Serializable]
    public sealed class WebSpaceDomainRecord
    {
        public WebSpaceDomainRecord(string domainName)
        {
            this.DomainName = domainName;
        }

        public string DomainName { get; }
    }

    [Serializable]
    public sealed class WebSpaceDomainList
    {
        public WebSpaceDomainList(WebSpaceDomainRecord[] items)
        {
            this.Items = items ?? Array.Empty<WebSpaceDomainRecord>();
        }

        public WebSpaceDomainRecord[] Items { get; }
    }

    /// <summary>
    /// The domain restriction of a web space: its mode and both its lists.
    /// </summary>
    [Serializable]
    public sealed class WebSpaceDomainRestrictions
    {
        public WebSpaceDomainRestrictions(WebSpaceDomainRestrictionMode mode, WebSpaceDomainList allowList,
            WebSpaceDomainList blockList)
        {
            this.Mode = mode;
            this.AllowList = allowList;
            this.BlockList = blockList;
        }

        public WebSpaceDomainRestrictionMode Mode { get; }

        public WebSpaceDomainList AllowList { get; }

        public WebSpaceDomainList BlockList { get; }

        // The names the gateway web space mappers read.
        // ReSharper disable InconsistentNaming
        internal WebSpaceDomainRestrictionMode mode => Mode;

        internal WebSpaceDomainList whiteList => AllowList;

        internal WebSpaceDomainList blackList => BlockList;
        // ReSharper restore InconsistentNaming
    }
}
