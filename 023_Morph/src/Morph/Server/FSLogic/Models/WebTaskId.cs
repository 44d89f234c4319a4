using System;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The id of a web task of a web space (an F# single-case union over a Guid).
    /// </summary>
    [Serializable]
    public sealed class WebTaskId : IEquatable<WebTaskId>, IComparable<WebTaskId>, IComparable
    {
        internal readonly Guid _id;

        private WebTaskId(Guid id)
        {
            this._id = id;
        }

        public static WebTaskId NewWebTaskId(Guid id) => new WebTaskId(id);

        public static WebTaskId FromString(string value) => new WebTaskId(Guid.Parse(value));

        public string AsString() => this._id.ToString("D");

        public bool Equals(WebTaskId other) => other is not null && this._id == other._id;

        public override bool Equals(object obj) => this.Equals(obj as WebTaskId);

        public override int GetHashCode() => this._id.GetHashCode();

        public int CompareTo(WebTaskId other) => other is null ? 1 : this._id.CompareTo(other._id);

        public int CompareTo(object obj) => this.CompareTo(obj as WebTaskId);

        public override string ToString() => this.AsString();
    }
}
