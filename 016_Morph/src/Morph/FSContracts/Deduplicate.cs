using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Morph.FSContracts
{
    /// <summary>
    /// Provides functions for finding distinct tuples in a <see cref="Dataset"/>.
    /// </summary>
    /// <remarks>
    /// The functionality provided in an *extremely* memory efficient way impossible to accomplish with the simple implementation
    /// of adding all reached tuples into a hash-set and then calculating its length at the end.
    /// </remarks>
    public static class Deduplicate
    {
        /// <summary>
        /// Unfortunate wrapper to be able to obtain an index without generating garbage.
        /// </summary>
        class IndexGenerator
        {
            /// <summary>
            /// Capture of the token to be able to interrupt an ongoing search.
            /// </summary>
            public CancellationToken token;
            /// <summary>
            /// The length of distinct tuples able to compose from the source.
            /// </summary>
            public int length;
            /// <summary>
            /// The compressed columns to compound their rows in sets of unique combinations.
            /// </summary>
            public CompressedColumn[] compressedColumns;
            /// <summary>
            /// The hash-table of the combination codes hashed by their index as the hash-key.
            /// </summary>
            public RowHash hashTable;
            /// <summary>
            /// The current reference to the index currently evaluated.
            /// </summary>
            public FSharpRef<int> i;
            /// <summary>
            /// Hash to store the check for a tuple with the same combined index.
            /// </summary>
            public int hash;
            /// <summary>
            /// Flag to tell whether a tuple with the same index was found.
            /// </summary>
            public bool found;
        }

        /// <summary>
        /// To avoid lambda.
        /// </summary>
        class seqIndexGeneratorCmp : FSharpFunc<int, bool>
        {
            private CompressedColumn[] compressedColumns;
            private int otherRowIndex;

            /// <summary>
            /// Importing the compressed columns and the row to compare against into scope.
            /// </summary>
            public seqIndexGeneratorCmp(CompressedColumn[] compressedColumns, int otherRowIndex)
            {
                this.compressedColumns = compressedColumns;
                this.otherRowIndex = otherRowIndex;
            }

            /// <summary>
            /// Tells whether the row of the given index holds the same references in all columns as the captured row.
            /// </summary>
            public override bool Invoke(int rowIndex)
            {
                var colCount = compressedColumns.Length;
                int colIndex;
                // The loop has an empty body and stops at the first column whose references
                // differ. The rows match only when every column was passed.
                for (colIndex = 0; colIndex < colCount && compressedColumns[colIndex].rowMap[otherRowIndex] == compressedColumns[colIndex].rowMap[rowIndex]; colIndex = colIndex + 1) ;
                return colIndex == colCount;
            }
        }

        /// <summary>
        /// Generates the indexes of unique tuples found in the concatenated rows.
        /// </summary>
        static IEnumerable<int> seqIndexGenerator(IndexGenerator gen)
        {
            // The counter is an FSharpRef held on the generator, so it is stored on the heap and
            // not captured by a closure.
            for (gen.i = new FSharpRef<int>(0); gen.i.contents < gen.length; gen.i.contents = gen.i.contents + 1)
            {
                gen.token.ThrowIfCancellationRequested();
                int rowValue = 0;

                for (int colIndex = gen.compressedColumns.Length - 1; colIndex >= 0; colIndex--)
                {
                    // Folds the row's reference in every column into one int, with 631 * colIndex
                    // so equal references in different columns weigh differently. For two columns
                    // with references 3 in column 0 and 5 in column 1: (0 << 1) + 5 + 631 = 636,
                    // then (636 << 1) + 3 + 0 = 1275. This is only a bucket key: different rows
                    // may share it.
                    rowValue = (rowValue << 1) + gen.compressedColumns[colIndex].rowMap[gen.i.contents] + 631 * colIndex;
                }
                gen.hash = rowValue;

                // Because hashes can collide, Exists confirms a match by comparing the two rows
                // column by column through the comparer. It does not rely on the hash alone.
                gen.found = gen.hashTable.Exists(new seqIndexGeneratorCmp(gen.compressedColumns, gen.i.contents), gen.hash);

                // Only the first row of each tuple is kept. The indexes therefore come out in
                // ascending row order.
                if (!gen.found)
                {
                    // The row is added before it is yielded, so any later duplicate of it finds it
                    // in the table.
                    gen.hashTable.Add(gen.hash, gen.i.contents);
                    // The sequence is lazy. Rows are only scanned and cancellation is only checked
                    // while a consumer enumerates it.
                    yield return gen.i.contents;
                }
                gen.found = false;
                gen.hash = 0;
            }

            // Clears the shared counter once the scan has finished.
            gen.i = null; // to guard for dangling references
        }

        /// <summary>
        /// Mutex action uppon generation on the vector of vocabulary references.
        /// </summary>
        class vocabVectorElementGeneratorCanceller: FSharpFunc<int, Unit> {
            /// <summary>
            /// To capture the cancellation token.
            /// </summary>
            public CancellationToken token;
            /// <summary>
            /// The markup vector during the call-back action.
            /// </summary>
            public bool[] selectionVector;

            /// <summary>
            /// Captures the token used for cancellation and the selection vector for the distinct rows.
            /// </summary>
            public vocabVectorElementGeneratorCanceller(CancellationToken token, bool[] selectionVector)
            {
                this.token = token;
                this.selectionVector = selectionVector;
            }

            /// <summary>
            /// Marks up the vocabulary reference given by the index provided.
            /// </summary>
            public override Unit Invoke(int vocabRef)
            {
                // Cancellation is checked once per row of the column.
                token.ThrowIfCancellationRequested();
                // Every reference in the row map must be below the vocabulary length, or this
                // indexing throws.
                selectionVector[vocabRef] = true;
                // F# Unit is represented as null.
                return null;
            }
        }

        /// <summary>
        /// Maps each row directly onto the vocabulary reference of the same index.
        /// </summary>
        class vocabVectorElementGeneratorHasNothingExact : FSharpFunc<int, int>
        {
            public override int Invoke(int vocabRef) => vocabRef;
        }

        /// <summary>
        /// Maps each row onto the vocabulary reference behind the Nothing at the start.
        /// </summary>
        class vocabVectorElementGeneratorExact : FSharpFunc<int, int>
        {
            public override int Invoke(int vocabRef) => vocabRef + 1;
        }

        /// <summary>
        /// Maps each row directly onto the reference of the newly composed vocabulary.
        /// </summary>
        class vocabVectorElementGeneratorNotExact : FSharpFunc<int, int>
        {
            public override int Invoke(int vocabRef) => vocabRef;
        }

        /// <summary>
        /// Dedupes the compressed columns from the <see cref="Field"/> provided.
        /// </summary>
        static Field[] ofSingleCompressedColumn(CancellationToken token, Field field, CompressedColumn column)
        {
            IColumnVector rowMap;
            if (column.exactVocabulary) // the vector of references is already direct
            {
                IColumnVector uniqueRows;
                if (column.HasNothing) // does come with Nothing
                { // reference count up to Nothing, keeps direct appearing
                    // Each vocabulary entry becomes one row, so the result has exactly one row per
                    // distinct value.
                    uniqueRows = ColumnVector.init(true, column.vocabulary.Length, column.vocabulary.Length, new vocabVectorElementGeneratorHasNothingExact());
                }
                else
                { // reference count up to the Nothing, offset all the references by 1
                    // Index 0 is reserved for Nothing and is skipped, so the row count is one less
                    // than the vocabulary length.
                    uniqueRows = ColumnVector.init(true, column.vocabulary.Length, column.vocabulary.Length - 1, new vocabVectorElementGeneratorExact());
                }
                rowMap = uniqueRows;
                return new[] { new Field(field.fieldSpec, new CompressedColumn(column.vocabulary, rowMap, column.HasNothing, true), field.rowCount) };
            }
            else
            { // have to compose a new vocabulary with dedupe of the vectors of pointers and the need to remap the pointers for the vocabulary without changes. 
                // Holds one flag per vocabulary entry, all false at first.
                bool[] vocabInVector = ArrayModule.ZeroCreate<bool>(column.vocabulary.Length);
                ColumnVector.iter(new vocabVectorElementGeneratorCanceller(token, vocabInVector), column.rowMap); // mark up the in use references in the vocabulary

                List<Cell> newVocabBuilder = new System.Collections.Generic.List<Cell>();
                // Putting Nothing at index 0 shifts the kept values to start at 1, which matches
                // the +1 mapping applied below.
                if (!column.HasNothing)
                {
                    newVocabBuilder.Add(Cell.Nothing);
                }

                // Entries are kept in their original vocabulary order. Unused entries are dropped.
                for (int vocabRef = 0; vocabRef < vocabInVector.Length; vocabRef = vocabRef + 1)
                {
                    if (vocabInVector[vocabRef])
                    {
                        token.ThrowIfCancellationRequested();
                        newVocabBuilder.Add(column.vocabulary[vocabRef]);
                    }
                }

                var newVocabulary = newVocabBuilder.ToArray();

                if (column.HasNothing)
                {
                    rowMap = ColumnVector.init(true, newVocabulary.Length, newVocabulary.Length, new vocabVectorElementGeneratorNotExact()); 
                }
                else
                {
                    // The row count excludes the Nothing placed at index 0.
                    rowMap = ColumnVector.init(true, newVocabulary.Length, newVocabulary.Length - 1, new vocabVectorElementGeneratorExact()); 
                }

                var clmn2 = new CompressedColumn(newVocabulary, rowMap, column.HasNothing, true);
                return new[] { new Field(field.fieldSpec, clmn2, field.rowCount) };
            }
        }

        static Field[] ofCompressedColumns(CancellationToken token, Dataset dataset, Field[] fields, Field[] selection, int rowCount)
        {
            if (fields.Length == 0)
            {
                // With no fields to compare, the selection is returned unchanged.
                return selection;
            }
            else
            {   // there are some real columns
                // A single column needs no row hashing: its distinct values are its result.
                if (selection.Length == 1)
                {
                    var origin = selection[0];
                    var clm = origin.column;
                    var cc = clm as ConstantColumn;
                    if (cc != null)
                    {
                        // A constant column collapses to one row holding its value.
                        var constcounter = new ConstantColumn(1, cc.value);
                        return new[] { new Field(origin.fieldSpec, constcounter, origin.rowCount) };
                    }
                    var cl = clm as CompressedColumn;
                    if (cl != null)
                    {
                        var dup = cl;
                        return ofSingleCompressedColumn(token, origin, dup); 
                    }
                    return Helper.systemfail<Field[]>("The origin was neither ConstantColumn (for constant width tuples) nor CompressedColumn (for varying width tuples)");
                }
                else
                { // selection.Count >= 2
                    CompressedColumn[] arr = Field.selectCompressedColumns(fields);
                    if (ArrayModule.IsEmpty<CompressedColumn>(arr))
                    {
                        // No compressed column among the fields: every row forms the same tuple.
                        return DatasetModule.SelectRows(new[] { 0 }, token, dataset.fields); // Select only row 0 (out of the complete dataset).
                    }

                    // Taking arr[0] is safe because the empty case has already returned.
                    var maxCompressedColumns = arr[0]; // At least one array is present.
                    var tempCompressedCol = maxCompressedColumns;
                    var maxRowCount = tempCompressedCol.vocabulary.Length;

                    // Determing the largest vocabulary.
                    for (int i = 1; i < arr.Length; i = i + 1)
                    {
                        tempCompressedCol = arr[i];
                        var vocabularyRowCnt = tempCompressedCol.vocabulary.Length;
                        if (vocabularyRowCnt > maxRowCount)
                        {
                            maxRowCount = vocabularyRowCnt;
                            maxCompressedColumns = tempCompressedCol;
                        }
                    }
                    var xCol = maxCompressedColumns; // The column with the largest vocabulary sizes the hash-table.

                    // The largest vocabulary is the size hint for the hash table, since the number
                    // of distinct tuples is at least that many.
                    RowHash equationHashtable = new RowHash(FSharpOption<int>.Some(xCol.vocabulary.Length));
                    // ToArray drives the lazy generator to completion. rowCount bounds the scan.
                    var dataByRowIndexFound = Microsoft.FSharp.Collections.SeqModule.ToArray(seqIndexGenerator(new IndexGenerator { token = token, length = rowCount, compressedColumns = arr, hashTable = equationHashtable }));
                    return DatasetModule.Build(token, dataByRowIndexFound, dataset.fields); // Doing a full row select of only the unique references only.
                }
            }
        }

        /// <summary>
        /// Calculates the dataset of unique tuples across all columns.
        /// </summary>
        static Field[] ofCompressedColumns(CancellationToken token, Dataset dataset, Field[] fields)
        {
            var rowSelection = dataset.fields;
            var rowCount = dataset.Length;
            // An empty dataset is returned as it is, without any work.
            return DatasetModule.length(rowSelection) == 0 ? rowSelection : ofCompressedColumns(token, dataset, fields, rowSelection, rowCount);
        }

        /// <summary>
        /// Calculates the dataset of all unique tuples across all columns.
        /// </summary>
        public static Field[] AllColumns(CancellationToken token, Dataset dataset) => ofCompressedColumns(token, dataset, dataset.fields);

        /// <summary>
        /// Calculates the dataset of only unique combinations of rows across the selected columns.
        /// </summary>
        /// <param name="token">Token give the ability to cancel the process.</param>
        /// <param name="dataset">The context of the data operation</param>
        /// <param name="columnNames">Lists the columns names which rows together form and therefore compared to see which unique tuples are present.</param>
        public static Field[] SelectedColumns(CancellationToken token, Dataset dataset, IEnumerable<string> columnNames) => ofCompressedColumns(token, dataset, DatasetModule.TrySelectFields(columnNames, dataset.fields));

        /// <summary>
        /// Calculates the dataset of unique combinations of rows across the selected columns.
        /// </summary>
        /// <param name="token">Enables to abort the calculation.</param>
        /// <param name="dataset">The host column selection.</param>
        /// <param name="columnNames">The sequence (e.g. array or list or enumeration) of column names to include.</param>
        public static Field[] CalcUniqueTuples(CancellationToken token, Dataset dataset, IEnumerable<string> columnNames)
        {
            var columns = DatasetModule.SelectFields(columnNames, dataset.fields);
            // The dataset is rebuilt from the named columns alone, so the result holds only those
            // columns. SelectedColumns, by contrast, keeps every field of the dataset.
            return ofCompressedColumns(token, new Dataset(columns), columns);
        }
    }
}
