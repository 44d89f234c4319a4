/*
 * Implements F# function values in C# by deriving from FSharpFunc, so F# code and collection
 * functions can call them through Invoke. One builder turns a (name, cell) pair into a Field
 * backed by a ConstantColumn. One selector pairs a run-session input record with its _key, giving
 * key/record tuples for keyed F# collections. One predicate tests value items against a stored
 * name. The first two hold no state and are used through a shared Instance, while the matcher
 * carries its name per object.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;

using Ply;

using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Morph.DataServices.Aux;

namespace Morph.Sessions.Mapping
{
    internal static class FieldBuilders
    {
        [Serializable]
        internal sealed class ConstantFieldBuilder : FSharpFunc<Tuple<String, Morph.FSContracts.Cell>, Morph.FSContracts.Field>
        {
            [DebuggerNonUserCode]
            internal ConstantFieldBuilder()
            {
            }

            /// <summary>
            /// This builder holds no fields, so one shared instance serves every caller.
            /// </summary>
            internal static readonly ConstantFieldBuilder Instance = new ConstantFieldBuilder();

            public override Morph.FSContracts.Field Invoke(Tuple<string, Morph.FSContracts.Cell> namedCell)
            {
                // Invoke reads the pair's items directly, so a null tuple throws
                // NullReferenceException.
                var name = namedCell.Item1;
                var cell = namedCell.Item2;

                return new Morph.FSContracts.Field(name, new Morph.FSContracts.ConstantColumn(1, cell));
            }
        };
    }
}
namespace Morph.Sessions.Mapping
{
    internal static class RunSessionInputs
    {
        [Serializable]
        internal sealed class RecordNameKeySelector : FSharpFunc<Morph.FSContracts.RunSessionInputDataRecord, Tuple<string, Morph.FSContracts.RunSessionInputDataRecord>>
        {
            [DebuggerNonUserCode]
            internal RecordNameKeySelector()
            {
            }

            /// <summary>
            /// This selector is also stateless and shared through a single instance.
            /// </summary>
            internal static readonly RecordNameKeySelector Instance = new RecordNameKeySelector();

            public override Tuple<string, Morph.FSContracts.RunSessionInputDataRecord> Invoke(Morph.FSContracts.RunSessionInputDataRecord record)
            {
                // Only pairs each record with its _key value; records sharing a value yield
                // duplicate keys, which this selector does not detect.
                return new Tuple<string, Morph.FSContracts.RunSessionInputDataRecord>(record._key, record);
            }
        };
        [Serializable]
        internal sealed class ValueItemNameMatcher : FSharpFunc<Morph.FSContracts.RunSessionInputValueItem, bool>
        {
            /// <summary>
            /// Invoke reads this public field on every call, so reassigning it after construction
            /// changes which items later calls match.
            /// </summary>
            public string name;

            [DebuggerNonUserCode]
            internal ValueItemNameMatcher(string this_name)
            {
                name = this_name;
            }

            public override bool Invoke(Morph.FSContracts.RunSessionInputValueItem item)
            {
                // Static string.Equals compares ordinally and case-sensitively, and treats two
                // nulls as equal, so a null name matches items whose _name is null.
                return string.Equals(item._name, name);
            }
        };
    }
}
