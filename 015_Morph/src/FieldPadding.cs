/*
 * Lengthens columns with padding rows and joins two field arrays either one above the other or
 * side by side. For a side-by-side append, AppendFieldsParallel measures each array by its first
 * field. It pads every field of the shorter array in parallel through PadFieldFunc and clones the
 * longer array. The second array's fields then go through the action's InvolvedFields before
 * DatasetModule.AppendFields. PadFieldFunc handles zero padding and empty fields itself and hands
 * the rest to PadField, which rebuilds the column as a compressed code vector whose padded rows
 * hold code 0.
 */
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.DataServices.Aux;
using Morph.Engine;
using Morph.FSContracts;

internal static class FieldPadding
{
    /// <summary>
    /// Handles only compressed and constant columns; any other column kind ends in
    /// Helper.systemfail.
    /// </summary>
    internal static Field PadField(int padLength, Field field, Unit unit)
    {
        ColumnBase column = field.Column;
        // Copies the existing codes unchanged, then appends padLength zeros while keeping the
        // original vocabulary, so code 0 must index into that vocabulary; codes [2,1] padded by 2
        // become [2,1,0,0].
        if (column is CompressedColumn compressed)
        {
            int length = padLength + compressed.Length;
            Cell[] vocabulary = compressed.Vocabulary;
            // The compressor's upper bound is the highest vocabulary index, since no code copied
            // or added can exceed it.
            IntCompressor compressor = new IntCompressor(length, vocabulary.Length - 1);
            ColumnVectorBuilder.addVector(compressed.Vector, compressor);
            for (int i = 0; i < padLength; i++)
            {
                compressor.Add(0);
            }

            CompressionResult result = compressor.FinishCompression(IntCompressorBase.TrimmingMode.Trim);
            return new Field(field, new CompressedColumn(compressed.Vocabulary, CompressedBitArray.create(result.Data, result.BitWidth, result.Count), true, compressed.IsVocabularyExact));
        }

        if (column is ConstantColumn constant)
        {
            // An all-Nothing constant needs no codes, so a zero-filled field of the full new
            // length is returned instead.
            if (constant.Constant.Equals(Cell.Nothing, LanguagePrimitives.GenericEqualityComparer))
            {
                return FieldModule.zeroCreate(padLength + constant.Length, field.Name);
            }

            // The constant is expanded into codes over its own vocabulary: 1 for every original
            // row and 0 for every padded row, so a length-3 constant padded by 2 becomes
            // [1,1,1,0,0].
            Cell[] vocabulary = constant.GetVocabulary();
            IntCompressor compressor = new IntCompressor(padLength + constant.Length, vocabulary.Length - 1);
            for (int i = 0; i < constant.Length; i++)
            {
                compressor.Add(1);
            }

            for (int i = 0; i < padLength; i++)
            {
                compressor.Add(0);
            }

            CompressionResult result = compressor.FinishCompression(IntCompressorBase.TrimmingMode.Trim);
            return new Field(field, new CompressedColumn(vocabulary, CompressedBitArray.create(result.Data, result.BitWidth, result.Count), true, true));
        }

        return Helper.systemfail<Field>(StringLookup.LookupString(-1667707438));
    }

    internal static FSharpFunc<Field, Field> CreatePadFunc(CancellationToken cancellationToken, int padLength)
    {
        return new PadFieldFunc(cancellationToken, padLength);
    }

    /// <summary>
    /// When one side is empty, the other side is returned as the same array, without cloning and
    /// without calling involveFields. Only element 0 of each array is measured, so all fields
    /// within one array are expected to share a length. Equal lengths take the last branch with a
    /// pad of 0, where PadFieldFunc only clones.
    /// </summary>
    internal static Field[] AppendFieldsParallel(Field[] first, Field[] second, FSharpFunc<Field[], Field[]> involveFields, CancellationToken cancellationToken)
    {
        int firstCount = first.Length;
        int secondCount = second.Length;
        if (firstCount == 0)
        {
            return second;
        }

        if (secondCount == 0)
        {
            return first;
        }

        int firstLength = first[0].Length;
        int secondLength = second[0].Length;
        // With lengths 5 and 3, each field of second is padded by 2 rows and first is cloned. In
        // both branches the second array's fields are the ones passed through involveFields and
        // given first to AppendFields.
        if (firstLength > secondLength)
        {
            Field[] paddedSecond = ArrayModule.Parallel.Map<Field, Field>(CreatePadFunc(cancellationToken, firstLength - secondLength), second);
            return DatasetModule.AppendFields(involveFields.Invoke(paddedSecond), FieldModule.cloneMany(first));
        }

        Field[] paddedFirst = ArrayModule.Parallel.Map<Field, Field>(CreatePadFunc(cancellationToken, secondLength - firstLength), first);
        return DatasetModule.AppendFields(involveFields.Invoke(FieldModule.cloneMany(second)), paddedFirst);
    }

    internal static Field[] AppendTable(EvaluationContext context, AppendTableAction action)
    {
        Field[] first = action.Properties.Item2;
        Field[] second = action.Properties2.Item2;
        CancellationToken cancellationToken = context.CancellationToken;
        // Bottom stacks first above second through appendMany, Right places them side by side, and
        // any other position fails.
        switch (action.Position)
        {
            case AppendPosition.Bottom:
                return DatasetModule.appendMany(cancellationToken, FSharpList<Field[]>.Cons(first, FSharpList<Field[]>.Cons(second, FSharpList<Field[]>.Empty)));
            case AppendPosition.Right:
                return AppendFieldsParallel(first, second, new InvolvedFieldsFunc(action), cancellationToken);
            default:
                return Helper.systemfail<Field[]>(StringLookup.LookupString(-1667708432));
        }
    }

    internal sealed class PadFieldFunc : FSharpFunc<Field, Field>
    {
        public CancellationToken cancellationToken;
        public int padLength;

        internal PadFieldFunc(CancellationToken cancellationToken, int padLength)
        {
            this.cancellationToken = cancellationToken;
            this.padLength = padLength;
        }

        /// <summary>
        /// Cancellation is checked once per field, so a cancelled parallel map stops between fields
        /// rather than inside one.
        /// </summary>
        public override Field Invoke(Field field)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // A zero pad only clones, and an empty field becomes a zero-filled field of exactly
            // padLength rows without going through PadField.
            if (padLength == 0)
            {
                return FieldModule.clone(field);
            }

            if (field.Length == 0)
            {
                return FieldModule.zeroCreate(padLength, field.Name);
            }

            return PadField(padLength, field, null);
        }
    }

    /// <summary>
    /// Wraps the action's InvolvedFields as an F# function so AppendFieldsParallel can apply it to
    /// the second array.
    /// </summary>
    internal sealed class InvolvedFieldsFunc : FSharpFunc<Field[], Field[]>
    {
        public AppendTableAction appendAction;

        internal InvolvedFieldsFunc(AppendTableAction appendAction)
        {
            this.appendAction = appendAction;
        }

        public override Field[] Invoke(Field[] fields)
        {
            return appendAction.InvolvedFields(fields);
        }
    }
}
