using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The record column whose long text value is streamed to an output mailbox instead of being kept
    /// inline (F# record shape: constructor in field order, structural equality).
    /// </summary>
    [Serializable]
    public sealed class StreamedResponseColumn : IEquatable<StreamedResponseColumn>, IStructuralEquatable
    {
        internal readonly string _outputMailboxDataToken;
        internal readonly string _columnName;
        internal readonly FSharpOption<string> _encodingColumnName;
        internal readonly string _encoding;

        public StreamedResponseColumn(string outputMailboxDataToken, string columnName, FSharpOption<string> encodingColumnName, string encoding)
        {
            _outputMailboxDataToken = outputMailboxDataToken;
            _columnName = columnName;
            _encodingColumnName = encodingColumnName;
            _encoding = encoding;
        }

        /// <summary>The mailbox the streamed value is written to.</summary>
        public string OutputMailboxDataToken => _outputMailboxDataToken;

        public string ColumnName => _columnName;

        /// <summary>A column whose value, when present and valid, overrides <see cref="Encoding"/>.</summary>
        public FSharpOption<string> EncodingColumnName => _encodingColumnName;

        /// <summary>The default encoding name of the streamed text.</summary>
        public string Encoding => _encoding;

        public bool Equals(StreamedResponseColumn obj) =>
            obj is not null
            && string.Equals(_outputMailboxDataToken, obj._outputMailboxDataToken)
            && string.Equals(_columnName, obj._columnName)
            && Equals(_encodingColumnName, obj._encodingColumnName)
            && string.Equals(_encoding, obj._encoding);

        public override bool Equals(object obj) => obj is StreamedResponseColumn other && Equals(other);

        public bool Equals(object other, IEqualityComparer comparer) => Equals(other);

        public override int GetHashCode() => HashCode.Combine(_outputMailboxDataToken, _columnName, _encodingColumnName, _encoding);

        public int GetHashCode(IEqualityComparer comparer) => GetHashCode();
    }

    /// <summary>
    /// Where a run session's result goes: nowhere, a direct scalar text, the result manager as a
    /// dataset, or a record (optionally with one streamed column). F# union shape.
    /// </summary>
    [Serializable]
    public abstract class RunSessionResultOutput : IEquatable<RunSessionResultOutput>, IStructuralEquatable
    {
        public static class Tags
        {
            public const int DevNull = 0;
            public const int DirectScalarText = 1;
            public const int DatasetIntoResultManager = 2;
            public const int Record = 3;
        }

        internal static readonly RunSessionResultOutput _unique_DevNull = new _Simple(Tags.DevNull);
        internal static readonly RunSessionResultOutput _unique_DirectScalarText = new _Simple(Tags.DirectScalarText);
        internal static readonly RunSessionResultOutput _unique_DatasetIntoResultManager = new _Simple(Tags.DatasetIntoResultManager);

        internal RunSessionResultOutput()
        {
        }

        public abstract int Tag { get; }

        public static RunSessionResultOutput DevNull => _unique_DevNull;
        public static RunSessionResultOutput DirectScalarText => _unique_DirectScalarText;
        public static RunSessionResultOutput DatasetIntoResultManager => _unique_DatasetIntoResultManager;
        public static RunSessionResultOutput NewRecord(FSharpOption<StreamedResponseColumn> streamedColumn) => new Record(streamedColumn);

        public bool IsDevNull => Tag == Tags.DevNull;
        public bool IsDirectScalarText => Tag == Tags.DirectScalarText;
        public bool IsDatasetIntoResultManager => Tag == Tags.DatasetIntoResultManager;
        public bool IsRecord => Tag == Tags.Record;

        [Serializable]
        internal sealed class _Simple : RunSessionResultOutput
        {
            private readonly int _tag;

            internal _Simple(int tag)
            {
                _tag = tag;
            }

            public override int Tag => _tag;
        }

        [Serializable]
        public sealed class Record : RunSessionResultOutput
        {
            internal readonly FSharpOption<StreamedResponseColumn> _streamedColumn;

            internal Record(FSharpOption<StreamedResponseColumn> streamedColumn)
            {
                _streamedColumn = streamedColumn;
            }

            public override int Tag => Tags.Record;

            public FSharpOption<StreamedResponseColumn> streamedColumn => _streamedColumn;
        }

        public bool Equals(RunSessionResultOutput obj)
        {
            if (obj is null || Tag != obj.Tag)
            {
                return false;
            }
            return this is not Record r || Equals(r._streamedColumn, ((Record)obj)._streamedColumn);
        }

        public override bool Equals(object obj) => obj is RunSessionResultOutput other && Equals(other);

        public bool Equals(object other, IEqualityComparer comparer) => Equals(other);

        public override int GetHashCode() => this is Record r ? HashCode.Combine(Tag, r._streamedColumn) : Tag;

        public int GetHashCode(IEqualityComparer comparer) => GetHashCode();

        public override string ToString() => Tag switch
        {
            Tags.DevNull => "DevNull",
            Tags.DirectScalarText => "DirectScalarText",
            Tags.DatasetIntoResultManager => "DatasetIntoResultManager",
            _ => "Record " + ((Record)this)._streamedColumn,
        };
    }
}
