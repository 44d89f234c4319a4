using System;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// Who sees a web task in its web space.
    /// </summary>
    [Serializable]
    public sealed class WebTaskVisibility : IEquatable<WebTaskVisibility>
    {
        public static class Tags
        {
            public const int Developers = 0;
            public const int AnyoneAuthenticated = 1;
            public const int GuestsAndDevelopers = 2;
            public const int UsersAndDevelopers = 3;
        }

        private WebTaskVisibility(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static WebTaskVisibility Developers { get; } = new WebTaskVisibility(Tags.Developers);
        public static WebTaskVisibility AnyoneAuthenticated { get; } = new WebTaskVisibility(Tags.AnyoneAuthenticated);
        public static WebTaskVisibility GuestsAndDevelopers { get; } = new WebTaskVisibility(Tags.GuestsAndDevelopers);
        public static WebTaskVisibility UsersAndDevelopers { get; } = new WebTaskVisibility(Tags.UsersAndDevelopers);

        public bool IsDevelopers => this.Tag == Tags.Developers;
        public bool IsAnyoneAuthenticated => this.Tag == Tags.AnyoneAuthenticated;
        public bool IsGuestsAndDevelopers => this.Tag == Tags.GuestsAndDevelopers;
        public bool IsUsersAndDevelopers => this.Tag == Tags.UsersAndDevelopers;

        public bool Equals(WebTaskVisibility other) => other is not null && this.Tag == other.Tag;

        public override bool Equals(object obj) => this.Equals(obj as WebTaskVisibility);

        public override int GetHashCode() => this.Tag;
    }
}
