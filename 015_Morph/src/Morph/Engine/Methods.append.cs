using System;
using System.Web;
using System.Linq;
using System.Threading;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.DataServices;
using Morph.DataDrivers;
using Morph.Collections;
using static Morph.Engine.Optimisers;
using static Morph.FSContracts.Operators;
using static Morph.Engine.Lib.FS;
using static Morph.Engine.Lib.CS;
using static Morph.FSContracts.Constants;
using Fld = Morph.FSContracts.Field;
using Ds = Morph.FSContracts.Dataset;
using Col = Morph.FSContracts.ColumnBase;
using Cell = Morph.FSContracts.Cell;
using CD = Morph.FSContracts.CompressedDataframe;
using CC = Morph.FSContracts.CompressedColumn;
using BPA = Morph.FSContracts.CompressedBitProtoArray;


namespace Morph.Engine
{
    using Actions;
    using DataDrivers;
    using static EvaluationErrors;
    using static ActionOptions;
    using static AbstractDataProfiler;

    static class Append
    {
        /// <summary>
        ///   Appends fields with different lengths.
        /// </summary>
        static FSharpFunc<Fld, Fld> addlength(CancellationToken token, int n)
        => FSharpFunc<Fld, Fld>.FromConverter(f =>
           { token.ThrowIfCancellationRequested();
             // Just leave things alone if 'n' is zero ... but clone the field.
             if (n == 0) return FieldModule.clone(f);

             // Copy all values from 'f' to fresh field, if the field
             // is empty ... otherwise create lots of empty bins!
             if (f.Length == 0)
             return FieldModule.zeroCreate(n, f.Name);

             // Pad the field with 'n' empty cells.
             return padEmpty(n, f);
           });
        /// <summary>
        ///   Pads a compressed or constant field with 'n' empty cells.
        /// </summary>
        static Fld padEmpty(int n, Fld f)
        {
            var column = f.Column;
            if (column is CC compressed)
            {
                var vocabulary = compressed.Vocabulary;
                // The bit array is sized for the existing rows plus the padding, with codes up to
                // the last vocabulary index.
                var bits = new BPA(n + ((Col)compressed).Length, vocabulary.Length - 1);
                Morph.FSContracts.ColumnVectorBuilder.addVector(compressed.Vector, bits);
                // The padding rows get code 0, the same code the constant branch uses for padding,
                // while its constant rows get code 1.
                for (var i = 0; i < n; i++)
                    bits.Add(0);
                return new Fld(f, new CC(compressed.Vocabulary, bits.ToColumnVector(), true, compressed.IsVocabularyExact));
            }
            if (column is Morph.FSContracts.ConstantColumn constant)
            {
                // A constant that is already Nothing needs no vocabulary, so the whole field
                // becomes empty cells of the combined length.
                if (constant.Constant.Equals(Cell.Nothing, LanguagePrimitives.GenericEqualityComparer))
                    return FieldModule.zeroCreate(n + ((Col)constant).Length, f.Name);

                var vocabulary = ((Col)constant).GetVocabulary();
                var bits = new BPA(n + ((Col)constant).Length, vocabulary.Length - 1);
                // Every original row holds the single constant value, so each is written as code
                // 1.
                for (var i = 0; i < ((Col)constant).Length; i++)
                    bits.Add(1);
                for (var i = 0; i < n; i++)
                    bits.Add(0);
                return new Fld(f, new CC(vocabulary, bits.ToColumnVector(), true, true));
            }
            return Morph.FSContracts.Helper.systemfail<Fld>("padEmpty: unexpected column type");
        }
        /// <summary>
        ///   Appends each field.
        /// </summary>
        static Fld[] execute
        (Fld[] inflds1, Fld[] inflds2,
         FSharpFunc<Fld[], Fld[]> smoothTypes,
         CancellationToken token)
        {
         var count1 = inflds1.Length;
         var count2 = inflds2.Length;

         // Different output columns, so strategy is:
         // N/A-columns in <inflds2> ... column+N/A for all in <inflds1>,
         // N/A-columns in <inflds1> ... column+N/A for all in <inflds2>.
         if (count1 == 0)
         return inflds2;
         if (count2 == 0)
         return inflds1;

           // Only the first field is measured, so every field within one array is expected to
           // share that length.
           var n = inflds1[0].Length;
           var m = inflds2[0].Length;
           // The shorter side is padded up to the longer. For example, with n = 5 and m = 3, each
           // field of inflds2 gets 2 empty cells.
           if (n > m)
           {
            // smoothTypes is applied only to the fields of the second array, whether or not they
            // were padded.
            var newds2 = smoothTypes.Invoke
                           (ArrayModule.Parallel.Map
                            (addlength(token, n - m), inflds2));
           return ArrayModule.Append(FieldModule.cloneMany(inflds1), newds2);
           }
           else
           return ArrayModule.Append
                  (ArrayModule.Parallel.Map
                   (addlength(token, m - n), inflds1),
                   smoothTypes.Invoke(FieldModule.cloneMany(inflds2)));
        }
        /// <summary>
        ///   Append table has effect on a subset of the dataframe.
        ///   It basically leaves the dataframe alone.
        /// </summary>
        static Fld[] execute(EvaluationContext exe, AppendTableAction acn)
        {
            var (ds1, infields1, partitions1) = acn.Properties;
            var (ds2, infields2, partitions2) = acn.Properties2;
            var token = exe.CancellationToken;
            switch (acn.Position)
            {
                case AppendPosition.EndOnly:
                // EndOnly stacks the two field arrays end to end.
                return DatasetModule.appendMany(token, new[] { infields1, infields2 });
                case AppendPosition.Beginning:
                // Beginning takes the side-by-side path.
                return execute(infields1, infields2, FSharpFunc<Fld[], Fld[]>.FromConverter(flds => acn.InvolvedFields(flds)), token);

                default: return Morph.FSContracts.Helper.systemfail<Fld[]>("evaluateAppendElement: the impossible happened");
            }
        }
    }
}
