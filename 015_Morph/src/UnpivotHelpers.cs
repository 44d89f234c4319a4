using System;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Collections;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Ply;
using Morph.FSContracts;
using Morph.FSContracts.Catalog;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.CSContracts.Errors;
using Morph.DataServices;
using Morph.DataServices.Aux;
using Morph.Engine;
using Morph.Engine.Types;

/// <summary>
/// Implements unpivot action
/// </summary>
[CompilationMapping(SourceConstructFlags.Module)]
internal static class UnpivotHelpers
{
   /// <summary>
   /// Index 0 is the empty cell that the label vocabulary reserves. Index i maps to the name of
   /// unpivoted field i-1.
   /// </summary>
   internal static Cell HeaderCellAt(Field[] toUnpivotInputFields, int i)
   {
      switch (i)
      {
         case 0:
            return Cell.Nothing;
         default:
            return Cell.NewText(toUnpivotInputFields[i - 1].Name);
      }
   }

   /// <summary>
   /// Turns f columns of rowCount rows into rowCount*f rows, grouped by column. For example, with
   /// rowCount 3 and f 2, output rows 0-2 hold the first column's values and rows 3-5 hold the
   /// second's. Output row k always pairs input row k % rowCount with field k / rowCount.
   /// </summary>
   internal static Field[] BuildUnpivotedFields(UnpivotAction action, string label, 
      string value, Field[] toUnpivotInputFields, Field[] restOfInputFields, 
      int f, int rowCount, Unit unitArg)
   {
      int num = rowCount * f;
      // Each kept column has its vector appended f times. Its row k is then input row k %
      // rowCount, which lines up with the label and value layout below.
      FSharpFunc<Field, Field> mapping = 
         new FieldRecompressor(f, num);
      Field[] repeatedRestCols = 
         ArrayModule.Parallel.Map<Field, Field>(mapping, restOfInputFields);
      int num2 = toUnpivotInputFields.Length + 1;
      if (num2 < 0)
      {
         object[] arguments = new object[3]
         {
            LanguagePrimitives.ErrorStrings.InputMustBeNonNegativeString, 
                StringLookup.LookupString(-1667710549), num2
         };
         string paramName = 
            String.Format(StringLookup.LookupString(-1667710505), arguments);
         throw new ArgumentException(paramName, 
             StringLookup.LookupString(-1667727510));
      }
      Cell[] array = new Cell[num2];
      int num3 = 0;
      for (; num3 < array.Length; num3 = num3 + 1)
      {
         array[num3] = HeaderCellAt(toUnpivotInputFields, num3);
      }
      Cell[] copyVocab = array;
      // The largest label code is f, so the compressor is sized for codes 1..f. Slot 0 of the
      // vocabulary is never referenced.
      int no = copyVocab.Length - 1;
      IntCompressor compressor = new IntCompressor(num, no);
      int num4 = 0;
      int num5 = num - 1;
      if (num5 >= num4)
      {
         do
         {
            int remainder;
            // The quotient picks the source field. With rowCount 3, rows 0-5 get codes
            // 1,1,1,2,2,2.
            compressor.Add(1 + Math.DivRem(num4, rowCount, out remainder));
            num4 = num4 + 1;
         }
         while (num4 != num5 + 1);
      }
      CompressionResult compressionResult = 
            compressor.FinishCompression(IntCompressorBase.TrimmingMode.TrimToLargestPositiveValue);
      CompressedBitArray vector = 
            CompressedBitArray.create(compressionResult.Data, 
               compressionResult.BitWidth, compressionResult.Count);
      Field labels = 
            action.NewField(label, new CompressedColumn(copyVocab, vector, false, true), 
               null, null, null);
      Cell[] array2 = ArrayModule.Create<Cell>(num, Cell.Nothing);
      int num6 = 0;
      int num7 = f - 1;
      if (num7 >= num6)
      {
         do
         {
            Field field = toUnpivotInputFields[num6];
            int num8 = 0;
            int num9 = rowCount - 1;
            if (num9 >= num8)
            {
               do
               {
                  // Same grouped-by-field layout as the labels, so each value sits beside its own
                  // field's name.
                  array2[num6 * rowCount + num8] = field[num8];
                  num8 = num8 + 1;
               }
               while (num8 != num9 + 1);
            }
            num6 = num6 + 1;
         }
         while (num6 != num7 + 1);
      }
      Field values = 
          action.NewField(value, new UncompressedColumn(array2), 
                null, null, null);
      // Kept columns come first, followed by the label column and then the value column.
      return ArrayModule.Append<Field>(repeatedRestCols, 
            new Field[2]
            {
         labels, values
                  });
   }

   /// <summary>
   /// Handles the cases with no columns to unpivot or no input rows.
   /// </summary>
   internal static Field[] AppendUnpivotFields(UnpivotAction action, string label, string value, 
      Field[] toUnpivotInputFields, Field[] restOfInputFields, int rowCount, 
      Unit unitArg)
   {
      int num;
      Field[] newRestOfFields;
      // Rows exist but no columns are selected for unpivoting. The kept columns pass through
      // unchanged, and the label and value columns are added empty with the same row count.
      if (rowCount > 0)
      {
         Field[] array = restOfInputFields;
         string[] array2 = new string[2]
         {
            label,
            value
         };
         newRestOfFields = new Field[array2.Length];
         for (int i = 0; i < newRestOfFields.Length; i = i + 1)
         {
            newRestOfFields[i] = action.NewEmptyField(array2[i], rowCount);
         }
         return ArrayModule.Append<Field>(array, newRestOfFields);
      }
      // No input rows. Each selected field still produces one row carrying its name, with an empty
      // value. When f is also 0, every column has length 0.
      num = toUnpivotInputFields.Length;
      ColumnBuilder builder = new ColumnBuilder(num);
      int num2 = 0;
      for (; num2 < toUnpivotInputFields.Length; num2 = num2 + 1)
      {
         Field field = toUnpivotInputFields[num2];
         builder.Add(Cell.NewText(field.Name));
      }
      Field labels = 
            action.NewField(label, builder.ToColumn(), null, null, null);
      Field values = action.NewEmptyField(value, num);
      if (restOfInputFields == null)
      {
         throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
      }
      newRestOfFields = new Field[restOfInputFields.Length];
      for (int j = 0; j < newRestOfFields.Length; j = j + 1)
      {
         Field[] array3 = newRestOfFields;
         int i = j;
         Field field2 = restOfInputFields[j];
         // Kept columns become empty constants that are num rows long, so all columns share one
         // length, and each keeps its MetaColumn.
         array3[i] = new Field(field2.Name, ConstantColumn.createEmpty(num), 
               field2.MetaColumn);
      }
      Field[] array4 = newRestOfFields;
      return DatasetModule.AppendFields(new Field[2]
      {
         labels,
         values
      }, array4);
   }

   /// <summary>
   /// Builds the unpivoted field set from the first input. Columns named in ExceptColumnNames are
   /// kept as they are, and every other column is unpivoted.
   /// </summary>
   internal static Field[] UnpivotFields(UnpivotAction action)
   {
      Dataset dataset = ((MetaDataset)action.FirstInput).Dataset;
      StringCollection exceptColNames = action.ExceptColumnNames;
      string text;
      // A null or empty name falls back to a default name.
      if (String.IsNullOrEmpty(action.LabelsColumnName))
      {
         text = StringLookup.LookupString(-1667729263);
      }
      else
      {
         text = action.LabelsColumnName;
      }
      string extractedLabelsColName = 
         MorphUtil.SanitizeColumnName(text, exceptColNames);
      string text2;
      if (String.IsNullOrEmpty(action.DataColumnName))
      {
         text2 = StringLookup.LookupString(-1667729278);
      }
      else
      {
         text2 = action.DataColumnName;
      }
      // The value column's name is also checked against the label column's name, so the two can
      // never coincide.
      string extractedValuesColName = 
          MorphUtil.SanitizeColumnName(text2, 
              SeqModule.Append<string>(exceptColNames, 
                  Operators.CreateSequence<string>(
                      FSharpList<string>.Cons(extractedLabelsColName, 
                      FSharpList<string>.Empty))));
      // Name matching is ordinal and case-sensitive. A field matching no listed name is unpivoted,
      // and one matching any listed name is kept.
      Field[] toUnpivotInputFields = 
          ArrayModule.Filter<Field>(new FieldNotInNamesPredicate(exceptColNames), dataset.Fields);
      Field[] restOfInputFields = 
          ArrayModule.Filter<Field>(new FieldInNamesPredicate(exceptColNames), dataset.Fields);
      int num = toUnpivotInputFields.Length;
      int num2 = dataset.Length;
      // The full reshaping runs only when there is at least one column to unpivot and at least one
      // row. Every other case goes to AppendUnpivotFields.
      if (num > 0 && num2 > 0)
      {
         return 
            BuildUnpivotedFields(action, extractedLabelsColName, extractedValuesColName, 
               toUnpivotInputFields, restOfInputFields, num, num2, null);
      }
      return 
          AppendUnpivotFields(action, extractedLabelsColName, extractedValuesColName, 
            toUnpivotInputFields, restOfInputFields, num2, null);
   }

   [Serializable]
   internal sealed class FieldNameMatcher : FSharpFunc<string, bool>
   {
      public Field Target;

      [DebuggerNonUserCode]
      internal FieldNameMatcher(Field field)
      {
         Target = field;
      }

      /// <summary>
      /// Ordinal, case-sensitive match against the captured field's name.
      /// </summary>
      public override bool Invoke(string name)
      {
         return String.Equals(name, Target.Name);
      }
   }

   [Serializable]
   internal sealed class FieldNameMatcherAlt : FSharpFunc<string, bool>
   {
      public Field Target;

      [DebuggerNonUserCode]
      internal FieldNameMatcherAlt(Field field)
      {
         Target = field;
      }

      public override bool Invoke(string name)
      {
         return String.Equals(name, Target.Name);
      }
   }

   [Serializable]
   internal sealed class FieldInNamesPredicate : FSharpFunc<Field, bool>
   {
      public StringCollection Names;

      [DebuggerNonUserCode]
      internal FieldInNamesPredicate(StringCollection metaColNames)
      {
         Names = metaColNames;
      }

      public override bool Invoke(Field field)
      {
         return SeqModule.Exists<string>(new FieldNameMatcherAlt(field), Names);
      }
   }

   /// <summary>
   /// Repeats a kept column so that it spans the unpivoted row count. VectorLength is the repeat
   /// count and NewWidth is the resulting length.
   /// </summary>
   [Serializable]
   internal sealed class FieldRecompressor : FSharpFunc<Field, Field>
   {
      public int VectorLength;

      public int NewWidth;

      [DebuggerNonUserCode]
      internal FieldRecompressor(int repeatCount, int n)
      {
         VectorLength = repeatCount;
         NewWidth = n;
      }

      public override Field Invoke(Field field)
      {
         ColumnBase column = field.Column;
         // A constant column only needs its length widened to NewWidth.
         if (column is ConstantColumn)
         {
            ConstantColumn constantColumn = (ConstantColumn)column;
            return new Field(field.Name, 
                  new ConstantColumn(NewWidth, constantColumn.Constant), field.MetaColumn);
         }
         // Only constant and compressed columns can be repeated; any other column kind fails here.
         if (!(column is CompressedColumn))
         {
            return Helper.systemfail<Field>(StringLookup.LookupString(-1667707438));
         }
         CompressedColumn compressedColumn = (CompressedColumn)column;
         Cell[] vocabulary = compressedColumn.Vocabulary;
         IntCompressor intCompressor = 
               new IntCompressor(NewWidth, vocabulary.Length - 1);
         int num = 0;
         int num2 = VectorLength - 1;
         // The whole source vector is appended VectorLength times in order, which makes row k
         // equal source row k % source length.
         if (num2 >= num)
         {
            do
            {
               ColumnVectorBuilder.addVector(compressedColumn.Vector, intCompressor);
               num = num + 1;
            }
            while (num != num2 + 1);
         }
         // The vocabulary is reused unchanged, so the repeated codes still point at the same
         // cells.
         Cell[] newVocabulary = compressedColumn.Vocabulary;
         CompressionResult compressionResult = 
               intCompressor.FinishCompression(IntCompressorBase.TrimmingMode.TrimToLargestPositiveValue);
         CompressedColumn compressedColumn2 = new CompressedColumn(newVocabulary, 
               CompressedBitArray.create(compressionResult.Data, 
                  compressionResult.BitWidth, 
                  compressionResult.Count), compressedColumn.HasNothing, 
               compressedColumn.IsVocabularyExact);
         return new Field(field.Name, compressedColumn2, field.MetaColumn);
      }
   }

   [Serializable]
   internal sealed class FieldNotInNamesPredicate : FSharpFunc<Field, bool>
   {
      public StringCollection Names;

      [DebuggerNonUserCode]
      internal FieldNotInNamesPredicate(StringCollection colNames)
      {
         Names = colNames;
      }

      public override bool Invoke(Field field)
      {
         return !SeqModule.Exists<string>(new FieldNameMatcher(field), Names);
      }
   }
}
