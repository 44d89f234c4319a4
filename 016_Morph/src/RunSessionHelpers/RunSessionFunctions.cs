/*
 * Two function objects that F# collection code can call: one turns a run-session input record into
 * a pair of its key and the record itself, the other tests whether a value item's name equals a
 * name captured at construction.
 */
namespace RunSessionHelpers
{
  internal static class RunSessionFunctions
  {
    [System.Serializable()]
    internal sealed class RecordKeyTupleFunction : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.FSContracts.RunSessionInputDataRecord, global::System.Tuple<string, global::Morph.FSContracts.RunSessionInputDataRecord>>
    {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal RecordKeyTupleFunction()
      {
      }

      /// <summary>
      /// The mapping holds no state, so this one shared instance serves every caller.
      /// </summary>
      internal static readonly global::RunSessionHelpers.RunSessionFunctions.RecordKeyTupleFunction Instance = new global::RunSessionHelpers.RunSessionFunctions.RecordKeyTupleFunction();

      public override global::System.Tuple<string, global::Morph.FSContracts.RunSessionInputDataRecord> Invoke(global::Morph.FSContracts.RunSessionInputDataRecord record)
      {
        // A record whose Key is "a" becomes ("a", record).
        return new global::System.Tuple<string, global::Morph.FSContracts.RunSessionInputDataRecord>(record.Key, record);
      }
    }

    [global::System.Serializable()]
    internal sealed class ValueItemNameMatcher : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.FSContracts.RunSessionInputValueItem, bool>
    {
      /// <summary>
      /// The name to match, fixed when the matcher is built.
      /// </summary>
      public string name;

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal ValueItemNameMatcher(string name)
      {
        this.name = name;
      }

      public override bool Invoke(global::Morph.FSContracts.RunSessionInputValueItem item)
      {
        // The static String.Equals compares ordinally and case-sensitively and accepts nulls: "X"
        // does not match "x", and a null item name matches only a null stored name.
        return global::System.String.Equals(item.Name, this.name);
      }
    }
  }
}
