/*
 * Replaces one or more columns with a hashed column for anonymization: each cell is turned into
 * bytes, prefixed with a salt and hashed with MurMurHash3 into a text cell. ExecuteAnonymizeHash
 * reads the action, selects the source fields and calls BuildFieldFromGroup. That method emits a
 * constant Nothing column, hashes a single field, or sends several fields to row hashing. A single
 * compressed column is hashed through its vocabulary, so each distinct value is hashed once and
 * the index vector is kept or remapped. The hashEmpty flag decides whether empty cells stay
 * Nothing or are hashed like any other value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.DataServices.Aux;
using Morph.DataServices.Aux.Utils;
using Morph.Engine;
using Morph.FSContracts;
using ActionResult = Morph.Engine.Types.ActionResult;
using Field = Morph.FSContracts.Field;
using Unit = Microsoft.FSharp.Core.Unit;

internal static partial class CellHashing
{
    /// <summary>
    /// Used both as the default label and as the text of the error cell produced when a cell cannot
    /// be turned into bytes.
    /// </summary>
    private const string ConversionFailedMessage = "Conversion failed.";

    /// <summary>
    /// Dividing a decimal by one written with many trailing zeros strips trailing zeros from its
    /// scale, so equal numbers such as 1.0 and 1.00 give the same bits and hence the same hash.
    /// </summary>
    private const decimal NormalizingDivisor = 1.0000000000000000000000000000m;

    internal static string GetDefaultLabel()
    {
        return ConversionFailedMessage;
    }

    /// <summary>
    /// Returns a byte form for each supported cell kind, or None when the kind is not handled.
    /// Callers treat None as a conversion failure.
    /// </summary>
    internal static FSharpOption<byte[]> CellToBytes(Cell v)
    {
        if (v is Cell.Number number)
        {
            // GetBits yields four ints, so a number always contributes 16 bytes.
            var parts = decimal.GetBits(number.Item / NormalizingDivisor);
            var chunks = new byte[parts.Length][];
            for (var i = 0; i < chunks.Length; i++)
            {
                chunks[i] = BitConverter.GetBytes(parts[i]);
            }
            return FSharpOption<byte[]>.Some(chunks.SelectMany(c => c).ToArray());
        }
        if (v is Cell.Text text)
        {
            return FSharpOption<byte[]>.Some(Encoding.Unicode.GetBytes(text.Item));
        }
        if (v is Cell.Boolean boolean)
        {
            // A boolean becomes the four bytes of int.MaxValue for true or int.MinValue for false.
            return FSharpOption<byte[]>.Some(
                BitConverter.GetBytes(boolean.Item ? int.MaxValue : int.MinValue));
        }
        if (v.IsNothing)
        {
            // Nothing maps to a single zero byte, so with hashEmpty it still hashes to a fixed
            // value for a given salt.
            return FSharpOption<byte[]>.Some(new byte[] { 0 });
        }
        // A null FSharpOption is None from the F# side.
        return null;
    }

    internal static Cell HashCell(byte[] salt, Cell cell)
    {
        var hasher = new MurMurHash3();
        return HashCellWithHasher(salt, cell, hasher, null);
    }

    /// <summary>
    /// Takes the hasher from the caller. Salt bytes come first, then the cell bytes. Unconvertible
    /// cells become an error cell instead of throwing.
    /// </summary>
    internal static Cell HashCellWithHasher(byte[] salt, Cell cell, MurMurHash3 hasher, Unit unused)
    {
        var bytes = CellToBytes(cell);
        if (bytes != null)
        {
            var arr = salt.Concat(bytes.Value).ToArray();
            return Cell.NewText(hasher.ComputeHash(arr));
        }
        return Cell.NewError(ConversionFailedMessage);
    }

    /// <summary>
    /// Same as HashCell, except that Nothing passes through unhashed, which keeps empty cells empty
    /// when hashEmpty is false.
    /// </summary>
    internal static Cell HashCellOrNothing(byte[] salt, Cell cell)
    {
        var hasher = new MurMurHash3();
        if (cell.IsNothing)
        {
            return Cell.Nothing;
        }
        return HashCellWithHasher(salt, cell, hasher, null);
    }

    /// <summary>
    /// Hashes every vocabulary entry except slot 0 and keeps the index vector as is, so rows that
    /// pointed at slot 0 still read Nothing.
    /// </summary>
    internal static ColumnBase DeduplicateHashedVocabulary(
        CancellationToken ctk,
        byte[] salt,
        CompressedColumn col)
    {
        var oldVocab = col.Vocabulary;
        var newVocab = new Cell[oldVocab.Length];
        for (var i = 0; i < oldVocab.Length; i++)
        {
            ctk.ThrowIfCancellationRequested();
            // Slot 0 is left as Nothing. Vector code 0 is the code CompressVocabulary treats as
            // empty.
            newVocab[i] = i > 0 ? HashCell(salt, oldVocab[i]) : Cell.Nothing;
        }

        // Hashed entries can coincide, for example several unconvertible values all become the
        // same error cell, so the vocabulary is deduplicated again.
        return CompressedColumn.DeduplicateVocabulary(
            newVocab, col.Vector, col.HasNothing, col.IsVocabularyExact);
    }

    /// <summary>
    /// Returns value unless it is zero, in which case the fallback is returned. It is used to
    /// redirect the empty code 0 to a new vocabulary slot.
    /// </summary>
    internal static int FirstNonZero(int fallback, int value)
    {
        if (value == 0)
        {
            return fallback;
        }
        return value;
    }

    /// <summary>
    /// Hashes empty cells too: the hash of Nothing is appended as a new last vocabulary entry, and
    /// every 0 in the vector is remapped to it. Example: vocabulary [Nothing, a, b] and vector
    /// 0,2,0 become [Nothing, h(a), h(b), h(Nothing)] and 3,2,3.
    /// </summary>
    internal static ColumnBase CompressVocabulary(
        CancellationToken ctk,
        byte[] salt,
        CompressedColumn col)
    {
        var oldVocab = col.Vocabulary;
        var hashedNothing = HashCell(salt, Cell.Nothing);

        var hashedVocab = new Cell[oldVocab.Length];
        for (var i = 0; i < oldVocab.Length; i++)
        {
            ctk.ThrowIfCancellationRequested();
            hashedVocab[i] = i > 0 ? HashCell(salt, oldVocab[i]) : Cell.Nothing;
        }

        // nothingIndex equals the old vocabulary length, one past the old last entry.
        var newVocab = hashedVocab.Concat(new[] { hashedNothing }).ToArray();
        var nothingIndex = newVocab.Length - 1;

        var oldV = col.Vector;
        var isExact = col.IsVocabularyExact;
        var maxValue = oldVocab.Length - 1;
        var reader = new BatchCompressedIntReader(oldV.Array, oldV.BitWidth, oldV.Length);
        var buffer = reader.Buffer;
        var compr = new IntCompressor(oldV.Length, maxValue);

        CompressedBitArray newV;
        if (isExact)
        {
            while (reader.CanRead())
            {
                var batchLen = reader.ReadBatch();
                for (var i = 0; i < batchLen; i++)
                {
                    // Non-empty codes are copied unchanged because the hashed vocabulary keeps the
                    // old positions.
                    compr.Add(FirstNonZero(nothingIndex, buffer[i]));
                }
            }

            var cr = compr.FinishCompression(IntCompressorBase.TrimmingMode.Trim);
            newV = CompressedBitArray.create(cr.Data, cr.BitWidth, cr.Count);
        }
        else
        {
            // For an inexact vocabulary the largest code actually written is tracked and passed to
            // the compact builder.
            var maxIndex = 0;
            while (reader.CanRead())
            {
                var batchLen = reader.ReadBatch();
                for (var i = 0; i < batchLen; i++)
                {
                    var x = FirstNonZero(nothingIndex, buffer[i]);
                    compr.Add(x);
                    if (x > maxIndex)
                    {
                        maxIndex = x;
                    }
                }
            }

            newV = ColumnVector.compactBuilderAndConvertToBitArray(maxIndex, compr);
        }

        // HasNothing is false because no row still uses code 0 after the remapping.
        return CompressedColumn.DeduplicateVocabulary(
            newVocab, newV, false, col.IsVocabularyExact);
    }

    /// <summary>
    /// Hashes one field into a new field with the given name, keeping its column shape. Constant
    /// columns hash their single value. Compressed columns hash their vocabulary. Any other column
    /// kind is a system failure.
    /// </summary>
    internal static Field BuildHashedField(
        CancellationToken ctk,
        string name,
        Field field,
        byte[] salt,
        bool hashEmpty)
    {
        var col = field.Column;

        if (col is ConstantColumn cc)
        {
            var con = hashEmpty
                ? HashCell(salt, cc.Constant)
                : HashCellOrNothing(salt, cc.Constant);

            return new Field(name, new ConstantColumn(cc.Length, con));
        }

        if (col is CompressedColumn compressed)
        {
            ColumnBase newCol;
            // Only a column that holds empty cells with hashEmpty set needs the remapping path.
            // Otherwise slot 0 simply stays Nothing.
            if (compressed.HasNothing)
            {
                newCol = hashEmpty
                    ? CompressVocabulary(ctk, salt, compressed)
                    : DeduplicateHashedVocabulary(ctk, salt, compressed);
            }
            else
            {
                newCol = DeduplicateHashedVocabulary(ctk, salt, compressed);
            }

            return new Field(name, newCol);
        }

        return Helper.systemfail<Field>("Strange column.");
    }

    internal static Field BuildFieldFromGroup(
        CancellationToken ctk,
        string newName,
        Field[] fs,
        bool hashEmpty,
        string salt)
    {
        // Fields are sorted by name with ordinal comparison, so the row hash does not depend on
        // the order in which the columns were listed.
        var ff = fs.OrderBy(f => f.Name, StringComparer.Ordinal).ToArray();
        var saltBytes = Encoding.Unicode.GetBytes(salt);

        switch (ff.Length)
        {
            // With no fields the result is a constant Nothing column whose length is taken from
            // the empty selection.
            case 0:
                var length = DatasetModule.length(fs);
                return new Field(newName, new ConstantColumn(length, Cell.Nothing));
            case 1:
                return BuildHashedField(ctk, newName, ff[0], saltBytes, hashEmpty);
            default:
                return BuildRowHashedField(ctk, newName, ff, saltBytes, hashEmpty);
        }
    }

    /// <summary>
    /// Inserts newField directly after position posn. Example: [A, B, C] with posn 0 gives [A, new,
    /// B, C].
    /// </summary>
    internal static Field[] InsertFieldAt(Field[] fields, Field newField, int posn, Unit unused)
    {
        var right = new[] { newField }.Concat(fields.Skip(posn + 1)).ToArray();
        var left = fields.Take(posn + 1).ToArray();
        return left.Concat(right).ToArray();
    }

    /// <summary>
    /// Executes the anonymize column action.
    /// </summary>
    /// <param name="ctx">The CTX.</param>
    /// <param name="action">The action.</param>
    internal static ActionResult ExecuteAnonymizeHash(
        EvaluationContext ctx,
        AnonymizeHashAction action)
    {
        var contents = action.Properties;
        var fields = contents.Item2;
        var ctk = ctx.CancellationToken;

        // The field array is needed both for name sanitizing and for selection, so a null array is
        // rejected up front.
        if (fields == null)
        {
            throw new ArgumentNullException(nameof(fields));
        }

        var fieldNames = new string[fields.Length];
        for (var i = 0; i < fieldNames.Length; i++)
        {
            fieldNames[i] = fields[i].Name;
        }

        // The new column name is sanitized against the existing field names.
        var newColName = MorphUtil.SanitizeColumnName
        (action.NewColumnName, fieldNames);

        // An empty column list fails through the F# formatted failure helper before any selection
        // is made.
        if (action.ColumnNames.Count == 0)
        {
            PrintfModule.PrintFormatToStringThenFail<Unit, Unit>(
                new PrintfFormat<Unit, Unit, string, Unit, Unit>(
                    ExceptionMessages.ProjectionActions_InvalidSetOfFields));
        }
        var fs = DatasetModule.TrySelectOrderedFields
            (action.ColumnNames, fields);

        var makeNothingEmpty = action.AnonymizeEmptyValues;
        // Without UseSalt the salt is the empty string, so only the cell bytes are hashed.
        var salt = action.UseSalt ? action.Salt : string.Empty;
        var newCol = action.NewField(
            BuildFieldFromGroup(ctk, newColName, fs, makeNothingEmpty, salt)
        );

        Field[] f2;

        switch (action.Position.Position)
        {
            case ColumnPosition.Rightmost:
                f2 = fields.Concat(new[] { newCol }).ToArray();
                break;
            case ColumnPosition.Leftmost:
                f2 = new[] { newCol }.Concat(fields).ToArray();
                break;
            case ColumnPosition.AfterColumn:
                var acn = action.Position.AfterColumnName;
                // The anchor column is found by case-insensitive name. A missing anchor throws
                // with the formatted message naming it.
                var defAfter = Array.FindIndex(fields,
                    f => f.Name.AreStringsEqualCaseInsensitive(acn));
                if (defAfter < 0)
                {
                    var msg = PrintfModule
                        .PrintFormatToStringThen<FSharpFunc<string, string>>(
                            new PrintfFormat<FSharpFunc<string, string>, Unit, string, string, string>(
                                ExceptionMessages
                                    .Action_CannotPositionFieldAfterMissingAnotherField))
                        .Invoke(acn);

                    throw new Exception(msg);
                }

                f2 = InsertFieldAt(fields, newCol, defAfter, null);
                break;
            default:
                throw new Exception("Development error: ref3849");
        }

        // All input fields are kept. The result adds no names, warnings or extra data.
        return new ActionResult(f2, Array.Empty<string>(), Array.Empty<Warning>(), null);
    }

    /// <summary>
    /// Per-row hash function for several fields: concatenates the prefix bytes with each field's
    /// cell bytes in field order and hashes them into one text cell.
    /// </summary>
    internal sealed class RowHashFunc : FSharpFunc<int, Cell>
    {
        public CancellationToken Cancellation;
        public Field[] Fields;
        public byte[] Prefix;
        public bool AllowPartialHash;
        public ThreadLocal<List<byte>> RowBuffer;

        internal RowHashFunc(
            CancellationToken cancellation,
            Field[] fields,
            byte[] prefix,
            bool allowPartialHash,
            ThreadLocal<List<byte>> rowBuffer)
        {
            Cancellation = cancellation;
            Fields = fields;
            Prefix = prefix;
            AllowPartialHash = allowPartialHash;
            RowBuffer = rowBuffer;
        }

        public override Cell Invoke(int row)
        {
            Cancellation.ThrowIfCancellationRequested();
            // The byte buffer is per thread and is cleared on every call, so rows hashed
            // concurrently do not share bytes, and a row never sees bytes left over from the
            // previous row.
            var buffer = RowBuffer.Value;
            buffer.Clear();
            buffer.AddRange(Prefix);

            var hasher = new MurMurHash3();
            var conversionFailed = false;
            var allNothing = true;

            for (var i = 0; i < Fields.Length; i++)
            {
                var cell = Fields[i].Column.GetItem(row);
                allNothing = allNothing && cell.IsNothing;

                var bytes = CellToBytes(cell);
                if (bytes != null)
                {
                    buffer.AddRange(bytes.Value);
                }
                else
                {
                    conversionFailed = true;
                }
            }

            // One unconvertible cell makes the whole row an error cell, even when the other fields
            // converted, and this takes precedence over the all-empty check.
            if (conversionFailed)
            {
                return Cell.NewError(ConversionFailedMessage);
            }
            // When every field in the row is Nothing and AllowPartialHash is false, the row stays
            // Nothing instead of being hashed.
            if (allNothing && !AllowPartialHash)
            {
                return Cell.Nothing;
            }
            return Cell.NewText(hasher.ComputeHash(buffer.ToArray()));
        }
    }
}
