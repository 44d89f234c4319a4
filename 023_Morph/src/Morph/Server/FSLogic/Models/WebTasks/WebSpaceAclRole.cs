using System;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// The role of a user in a web space's access list. Cases have no payload; equality follows the
    /// case, as the F# union gives it.
    /// </summary>
    [Serializable]
    public sealed class WebSpaceAclRole : IEquatable<WebSpaceAclRole>
    {
        public static class Tags
        {
            public const int User = 0;
            public const int Developer = 1;
        }

        private static readonly WebSpaceAclRole _unique_User = new WebSpaceAclRole(Tags.User);
        private static readonly WebSpaceAclRole _unique_Developer = new WebSpaceAclRole(Tags.Developer);

        private WebSpaceAclRole(int tag)
        {
            Tag = tag;
        }

        public int Tag { get; }

        public static WebSpaceAclRole User => _unique_User;

        public static WebSpaceAclRole Developer => _unique_Developer;

        public bool IsUser => Tag == Tags.User;

        public bool IsDeveloper => Tag == Tags.Developer;

        public bool Equals(WebSpaceAclRole other) => other != null && other.Tag == Tag;

        public override bool Equals(object obj) => obj is WebSpaceAclRole other && Equals(other);

        public override int GetHashCode() => Tag;

        public override string ToString() => IsUser ? "User" : "Developer";
    }
}
