using System;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// What a trigger's data store gives back for a recall (an F# union): nothing stored, or the stored raw value
    /// with its etag.
    /// </summary>
    [Serializable]
    public abstract class DataStoreRecallResult
    {
        public static class Tags
        {
            public const int NoData = 0;
            public const int Data = 1;
        }

        private static readonly DataStoreRecallResult _unique_NoData = new _NoData();

        private DataStoreRecallResult()
        {
        }

        public abstract int Tag { get; }

        public static DataStoreRecallResult NoData => _unique_NoData;

        public static DataStoreRecallResult NewData(string raw, Guid etag) => new Data(raw, etag);

        public bool IsNoData => this.Tag == Tags.NoData;

        public bool IsData => this.Tag == Tags.Data;

        [Serializable]
        public sealed class _NoData : DataStoreRecallResult
        {
            public override int Tag => Tags.NoData;
        }

        [Serializable]
        public sealed class Data : DataStoreRecallResult
        {
            internal readonly string _raw;
            internal readonly Guid _etag;
            internal Data(string raw, Guid etag) { this._raw = raw; this._etag = etag; }
            public override int Tag => Tags.Data;
            public string raw => this._raw;
            public Guid etag => this._etag;
        }
    }
}
