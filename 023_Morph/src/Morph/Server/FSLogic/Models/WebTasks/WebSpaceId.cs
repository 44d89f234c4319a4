using System;

namespace Morph.Server.FSLogic.Models.WebTasks
{
    /// <summary>
    /// Id of a web space on this server (a Guid, as WebTaskId).
    /// </summary>
    [Serializable]
    public sealed class WebSpaceId : IEquatable<WebSpaceId>
    {
        internal readonly Guid _id;

        private WebSpaceId(Guid id)
        {
            this._id = id;
        }

        public static WebSpaceId NewWebSpaceId(Guid id) => new WebSpaceId(id);

        public string AsString() => this._id.ToString("D");

        public bool Equals(WebSpaceId other) => other is not null && this._id == other._id;

        public override bool Equals(object obj) => this.Equals(obj as WebSpaceId);

        public override int GetHashCode() => this._id.GetHashCode();

        public override string ToString() => this.AsString();
    }
}
