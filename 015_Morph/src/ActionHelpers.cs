/*
 * Runs an aggregate action over its first input dataset and returns the produced fields as an
 * action result. ExecuteAggregate unwraps the dataset, builds an AggregateFieldMapper bound to the
 * action and passes both to AggregateDataset, which converts the column template and calls
 * Aggregate.Execute. The engine applies the mapper to each column format and field, and the mapper
 * goes through CopyFieldWithFormat so each output field is created by the action. GetSeparatorText
 * separately turns a concatenation column's separator setting into an optional string.
 */
using System.Collections.Generic;
using System.Threading;

using Microsoft.FSharp.Core;

using Morph.Engine;
using Morph.Engine.Types;
using Morph.DataServices;

using Morph.FSContracts;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;

static partial class ActionHelpers {
  internal static Field[] AggregateDataset( Dataset   dataset
                                          , AggregateColumnCollection template
                                          , IEnumerable<string>       groupColumns
                                          , CancellationToken         cancellationToken
                                          , FSharpFunc<ColumnFormat
                                          , FSharpFunc<Field, Field>> f
                                          ) {
    var a = ToAggregateColumns(template);
    // Aggregate.Execute returns a pair; only its second element, the field array, is handed back.
    return Aggregate.Execute( dataset, a, groupColumns, cancellationToken, f ).Item2;
  }

  internal static Field CopyFieldWithFormat( ActionBase      action
                                           , ColumnFormat    columnFormat
                                           , Field           field
                                           ) {
    return action.NewField( field.Name
                          , field.Column
                          , null
                          , default
                          , columnFormat
                          );
  }

  internal static ActionResult ExecuteAggregate
      ( EvaluationContext context, AggregateAction action ) {
    // The cast requires the first input to be a MetaDataset; any other input type throws
    // InvalidCastException here.
    var xs = ((MetaDataset)action.FirstInput).Dataset;
    var f = new AggregateFieldMapper(action);

    var ys = AggregateDataset( xs, action.AggregateColumns, action.GroupColumns
                             , context.CancellationToken
                             , f );

    // The result carries only the aggregated fields, with empty name and warning arrays and a null
    // last argument.
    return new ActionResult( ys
                           , System.Array.Empty<string>()
                           , System.Array.Empty<Warning>()
                           , null
                           );
  }

  internal static FSharpOption<string> GetSeparatorText( ConcatenateTextColumn concatenateTextColumn ) {
    var separator = concatenateTextColumn.Separator;
    switch (separator.SeparatorType) {
      // A null FSharpOption is how F# represents None, so no separator is reported to F# callers.
      case TextSeparatorType.None: return null;
      case TextSeparatorType.Custom:
        return FSharpOption<string>.Some(TextSeparator.TextSeparatorToString(separator.SeparatorType
                                        ,  separator.CustomSeparator));
      // Only the Custom type passes the user's text; every other type passes an empty string and
      // is resolved from the type alone.
      default:
        return FSharpOption<string>.Some(TextSeparator.TextSeparatorToString(separator.SeparatorType
                                        ,  string.Empty));
    }
  }

  [System.Serializable]
  internal sealed class AggregateFieldMapper : OptimizedClosures.FSharpFunc<ColumnFormat, Field, Field> {
    public AggregateAction Action;

    internal AggregateFieldMapper( AggregateAction action ) {
      Action = action;
    }

    public override Field Invoke( ColumnFormat columnFormat, Field field ) {
      return CopyFieldWithFormat( Action, columnFormat, field );
    }
  }
}
