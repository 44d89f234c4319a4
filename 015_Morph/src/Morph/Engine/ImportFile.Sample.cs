// The Test action's sample tables, moved out of ImportFile.cs (out: another version of the file import runners); the
// constant column and NewFields calls name the built parameters.
using System;
using System.Linq;

using Microsoft.FSharp.Collections;

using Morph.FSContracts;
using Morph.CSContracts.Actions;

namespace Morph.Engine
{
    internal static partial class ImportFile
    {
        #region Sample Data

        internal static FSharpList<string> SampleData_name => 
            SampleData.name;
        internal static FSharpList<string> SampleData_country => 
            SampleData.country;

        internal static ColumnBase Data2Column(
            FSharpList<string[]> data, int colIndex)
        {
            var column = new ColumnBuilder(data.Length);

            // The loop ends when TailOrNull is null, i.e. on the empty-list sentinel, so every
            // real element is visited exactly once; an empty list gives an empty column.
            for (
                var dataToGo = data; 
                dataToGo.TailOrNull != null; 
                dataToGo = dataToGo.TailOrNull)
            {
                var dataRow = dataToGo.HeadOrDefault;

                // Every row must have at least colIndex + 1 entries; a shorter row throws
                // IndexOutOfRangeException.
                var value = dataRow[colIndex];

                // Markers in angle brackets are matched ordinally and case-sensitively; any other
                // text is parsed with the invariant culture and '.' as the decimal separator, so
                // sample values do not depend on the machine locale.
                var cell =
                    String.Equals(value, "<Nothing>", StringComparison.Ordinal) ?
                        Cell.Nothing :

                    String.Equals(value, "<True>", StringComparison.Ordinal) ?
                        Cell.NewBoolean(true) :

                    String.Equals(value, "<False>", StringComparison.Ordinal) ?
                        Cell.NewBoolean(false) :

                    String.Equals(value, "<Error>", StringComparison.Ordinal) ?
                        Cell.NewError(CommonModule.genErrorMessage(colIndex)) :

                        Cell.ParseNew(value, 
                            System.Globalization.CultureInfo.InvariantCulture, '.');

                column.Add(cell);
            }

            return column.ToColumn();
        }

        #endregion

        internal static Field[] Sample(FSharpList<string> dataset)
        {
            // The first line is the header; splitting on ',' means sample names and values cannot
            // contain commas, and no quoting is supported.
            var header = dataset.Head.Split(',').ToList();

            var rest = dataset.Tail;

            // The rows are materialized into an F# list once so that Data2Column can walk the same
            // rows for every column.
            var data = ListModule.OfSeq(rest.Select(l => l.Split(',')));

            // Columns are built one per header name by position, so each data row is walked once
            // per header column.
            return header
                .Select((name, i) => new Field(
                    name: name,
                    column: Data2Column(data, colIndex: i)))
                .ToArray();
        }

        internal static Field[] Sample(TestAction testAction)
        {
            var action = testAction;

            Field[] fields;
            var dataset = testAction.DatasetName;
            switch (dataset)
            {
                case "customers":
                    fields = ImportFile.Sample(
                        dataset: ImportFile.SampleData_name);
                    break;

                case "countries":
                    fields = ImportFile.Sample(
                        dataset: ImportFile.SampleData_country);
                    break;

                // Only two constant columns are built; the 200 * 1000 * 1000 = 200,000,000 rows
                // are never materialized.
                case "5 columns (200M rows)":
                    fields = new[]
                    {
                        new Field(
                            name: "text2",
                            column: new ConstantColumn(
                                length: 200 * 1000 * 1000, 
                                constant: Cell.NewText("this is a sample text value 1234")) ),

                        new Field(
                            name: "number2",
                            column: new ConstantColumn(
                                length: 200 * 1000 * 1000, 
                                constant: Cell.NewNumber(123456789m) ))
                    };
                    break;

                case "no columns (200M rows)":
                    fields = new[]
                    {
                        new Field(
                            name: "dummyColumn",
                            column: ConstantColumn.empty)
                    };
                    break;

                case "no rows":
                    fields = new Field[0];
                    break;

                // Range(0, 10001) yields 10,001 empty, unnamed fields, not rows.
                case "100,000 rows":
                    fields = Enumerable.Range(0, 10001)
                                .Select(_ =>
                                    new Field(
                                        name: String.Empty,
                                        column: ConstantColumn.empty))
                                .ToArray();
                    break;

                // Any unknown dataset name fails the test action rather than producing an empty
                // result.
                default:
                    throw new Exception(
                        "Undefined test data! Create or edit sampleData.fs");
            }

            return action.NewFields(outputFields: fields);
        }
    }
}
