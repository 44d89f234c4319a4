/*
 * Copies one cell from a second dataset onto every record of the first dataset. It picks a row,
 * either the last one or a 1-based number read from the parameters, and checks that the row and
 * the column exist. It then appends a constant field holding that value.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Morph.FSContracts;
using Morph.CSContracts.Actions;

namespace Morph.Engine
{
  internal static class Peek
  {
    internal static Field[] Apply(EvaluationContext context, PeekAction action)
    {
      var first = action.FirstInput.Dataset;
      var myFields = first.Fields;
      var numBasicRecords = first.Length;
      var secondTableName = action.SecondInput.Table.Name;
      var second = action.SecondInput.Dataset;
      var secondNumBasicRecords = second.Length;
      var columnName2 = action.ColumnName2;

      int rowNumber;
      if (action.UseLastRow)
      {
        // With an empty second table this gives -1, which the empty-table check below rejects.
        rowNumber = secondNumBasicRecords - 1;
      }
      else
      {
        int? n = action.RowNumber.GetIntValue(context.Parameters, action.FirstInput);
        // RowNumber is 1-based, so a value of 3 selects index 2; missing, zero or negative values
        // are rejected.
        if (n.HasValue && (n.Value > 0)) rowNumber = n.Value - 1;
        else throw new Exception("Invalid row number");
      }

      // Runs after the row is chosen, so the last-row case with zero records fails here and not on
      // indexing.
      if (secondNumBasicRecords == 0) throw new Exception(string.Format("Table {0} has no records", secondTableName));
      if (rowNumber >= secondNumBasicRecords) throw new Exception(string.Format("Row number > than number of records in Table {0} ({1})", secondTableName, rowNumber));

      FSharpOption<Field> secondFieldOption = second.FindField(columnName2);
      // An F# None option is null in C#, so a missing column shows up as null.
      if (secondFieldOption == null) throw new Exception(string.Format("Field {0} does not exist in Table {1}", columnName2, secondTableName));
      var secondField = secondFieldOption.Value;

      // The constant column repeats the chosen cell numBasicRecords times, so the new field
      // matches the first dataset's length and keeps the source field's metadata.
      var append = action.InvolvedField(new Field(columnName2, new ConstantColumn(numBasicRecords, secondField[rowNumber]), secondField.MetaColumn));
      return ArrayModule.Append(myFields, new Field[] { append });
    }
  }
}
