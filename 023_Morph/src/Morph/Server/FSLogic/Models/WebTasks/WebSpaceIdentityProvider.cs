using System;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// A sign-in provider a web space offers to its users.
    /// </summary>
    [Serializable]
    public sealed class WebSpaceIdentityProvider : IEquatable<WebSpaceIdentityProvider>
    {
        public static class Tags
        {
            public const int Microsoft = 0;
            public const int Google = 1;
            public const int EMail = 2;
        }

        private WebSpaceIdentityProvider(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static WebSpaceIdentityProvider Microsoft { get; } = new WebSpaceIdentityProvider(Tags.Microsoft);
        public static WebSpaceIdentityProvider Google { get; } = new WebSpaceIdentityProvider(Tags.Google);
        public static WebSpaceIdentityProvider EMail { get; } = new WebSpaceIdentityProvider(Tags.EMail);

        public bool IsMicrosoft => this.Tag == Tags.Microsoft;
        public bool IsGoogle => this.Tag == Tags.Google;
        public bool IsEMail => this.Tag == Tags.EMail;

        public bool Equals(WebSpaceIdentityProvider other) => other is not null && this.Tag == other.Tag;

        public override bool Equals(object obj) => this.Equals(obj as WebSpaceIdentityProvider);

        public override int GetHashCode() => this.Tag;
    }
}
