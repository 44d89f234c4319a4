using System;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Id of a web task execution, as the gateway gives it and the API routes carry it.
    /// </summary>
    [Serializable]
    public sealed class WebTaskExecutionId : IEquatable<WebTaskExecutionId>
    {
        internal readonly string _id;

        private WebTaskExecutionId(string id)
        {
            this._id = id ?? throw new ArgumentNullException(nameof(id));
        }

        public static WebTaskExecutionId FromString(string value) => new WebTaskExecutionId(value);

        public string AsString() => this._id;

        public bool Equals(WebTaskExecutionId other) => other is not null && string.Equals(this._id, other._id, StringComparison.Ordinal);

        public override bool Equals(object obj) => this.Equals(obj as WebTaskExecutionId);

        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(this._id);

        public override string ToString() => this._id;
    }
}
