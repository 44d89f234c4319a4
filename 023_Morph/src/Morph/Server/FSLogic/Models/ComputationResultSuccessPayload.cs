using System;
using System.Collections.Generic;
using App.Connectors;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// What a successful computation gave: nothing, a scalar text, a dataset kept in the result store, or a record
    /// (an F# union).
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class ComputationResultSuccessPayload
    {
        private static readonly ComputationResultSuccessPayload nothing = new _Nothing();

        internal readonly int _tag;

        private ComputationResultSuccessPayload(int tag)
        {
            _tag = tag;
        }

        public int Tag => _tag;

        public override bool Equals(object obj) =>
            obj is ComputationResultSuccessPayload other &&
            ComputationResultPayloadEquality.PayloadEquals(this, other, LanguagePrimitives.GenericEqualityComparer, null);

        public override int GetHashCode() =>
            ComputationResultPayloadEquality.GetPayloadHash(LanguagePrimitives.GenericEqualityComparer, this, null);

        public static ComputationResultSuccessPayload Nothing => nothing;

        public static ComputationResultSuccessPayload NewScalar(string value) => new Scalar(value);

        public static ComputationResultSuccessPayload NewDatasetRef(string resultId, string tableName, int rows, int cols) =>
            new DatasetRef(resultId, tableName, rows, cols);

        public static ComputationResultSuccessPayload NewRecord(IDictionary<string, ComputationResultRecordValue> items) => new Record(items);

        public bool IsNothing => this is _Nothing;

        public bool IsScalar => this is Scalar;

        public bool IsDatasetRef => this is DatasetRef;

        public bool IsRecord => this is Record;

        [Serializable]
        internal sealed class _Nothing : ComputationResultSuccessPayload
        {
            internal _Nothing() : base(0)
            {
            }
        }

        [Serializable]
        public sealed class Scalar : ComputationResultSuccessPayload
        {
            internal readonly string _value;

            internal Scalar(string value) : base(2)
            {
                _value = value;
            }

            public string value => _value;
        }

        [Serializable]
        public sealed class DatasetRef : ComputationResultSuccessPayload
        {
            internal readonly string _resultId;
            internal readonly string _tableName;
            internal readonly int _rows;
            internal readonly int _cols;

            internal DatasetRef(string resultId, string tableName, int rows, int cols) : base(1)
            {
                _resultId = resultId;
                _tableName = tableName;
                _rows = rows;
                _cols = cols;
            }

            public string resultId => _resultId;

            public string tableName => _tableName;

            public int rows => _rows;

            public int cols => _cols;
        }

        [Serializable]
        public sealed class Record : ComputationResultSuccessPayload
        {
            internal readonly IDictionary<string, ComputationResultRecordValue> _items;

            internal Record(IDictionary<string, ComputationResultRecordValue> items) : base(3)
            {
                _items = items;
            }

            public IDictionary<string, ComputationResultRecordValue> items => _items;
        }
    }
}
