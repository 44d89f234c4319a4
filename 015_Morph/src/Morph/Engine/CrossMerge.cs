/*
 * Builds the cross product of an active dataset and an auxiliary dataset: the output has
 * activeLength times auxLength rows, and active row i is paired with auxiliary row j at output row
 * i*auxLength + j. Active columns repeat each value auxLength times in a row, while auxiliary
 * columns repeat their whole column once per active row; with active rows a,b and auxiliary rows
 * x,y,z the results are a,a,a,b,b,b and x,y,z,x,y,z. If either side has no rows, the other side's
 * fields are returned unchanged and the empty side's fields become Nothing-filled constants of the
 * other side's length. Active fields come first in every returned array.
 */
namespace Morph.Engine
{
  using System;
  using System.Linq;
  using System.Threading;

  using Microsoft.FSharp.Core;

  using Morph.CSContracts;
  using Morph.CSContracts.Actions;
  using Morph.DataServices;
  using Morph.FSContracts;
  using Morph.FSContracts.Extensions;

  using Field = Morph.FSContracts.Field;

  /// <summary>
  /// "Cross Merge"
  /// </summary>
  public static class CrossMerge
  {
    /// <summary>
    /// The field's data is replaced by a constant Nothing column of the given length.
    /// </summary>
    internal static Field AddNonFilterColumn(int length, Field f)
    {
      return new Field(f, new ConstantColumn(length, Cell.Nothing));
    }

    internal static Field AddNonFilterAuxColumn(int length, Field f)
    {
      return new Field(f, new ConstantColumn(length, Cell.Nothing));
    }

    /// <summary>
    /// Expands one compressed active column by unpacking each of its first length codes and writing
    /// that code lengthAux times in a row, giving lengthNew codes that keep the original vocabulary
    /// and flags.
    /// </summary>
    internal static Field AddNonFilterColumn(int length, int lengthAux, CancellationToken token, int lengthNew, Field f, CompressedColumn s)
    {
      var vector = s.Vector;
      var vocabulary = s.Vocabulary;
      var builder = new CompressedBitProtoArray(lengthNew, (vocabulary.Length - 1)); // set up structures for compression

      for (var index = 0; index <= length - 1; index++) {
        var position = (ulong)index;
        if (position >= vector.CountUL) throw new IndexOutOfRangeException();

        // The code for an index starts at bit index*bitWidth, in word bit/64 at offset bit mod 64.
        // With width 5, index 12 starts at bit 60 of word 0, where only 4 bits remain, so the
        // fifth bit comes from the low bit of word 1 and is shifted up by 4.
        var bitPosition = position * vector.BitWidthUL;
        var bitOffset = (int)(bitPosition & 63ul);
        var wordOffset = (int)(bitPosition >> 6);
        var words = vector.Array;
        var bitWidth = vector.BitWidth;
        var bitsLeft = 64 - bitOffset;

        ulong raw;
        if (bitWidth > bitsLeft)
        {
          var lo = words[wordOffset] >> bitOffset;
          var hi = words[wordOffset + 1] & ((1ul << (bitWidth - bitsLeft)) - 1ul);
          raw = lo | (hi << bitsLeft);
        }
        else
        {
          raw = (words[wordOffset] >> bitOffset) & vector.Mask;
        }
        var value = (int)raw;

        for (int i = 0; i <= lengthAux - 1; i++)
        {
          token.ThrowIfCancellationRequested();
          builder.Add(value);
        }
      }

            var cbv = new CompressedColumn(s.Vocabulary, builder.ToColumnVector(), s.HasNothing, s.IsVocabularyExact);
            return new Field(f, cbv);
    }



    /// <returns> The resulting fields </returns>
    public static Field[] Run(EvaluationContext context, CrossMergeAction action)
    {
      var tpe = action.Properties;

      var dsActiveLength      = tpe.Item3;  // the active dataset
      var dsActiveFields      = tpe.Item2;


      var tpe2 = action.Properties2;

      var dsAuxLength      = tpe2.Item3; // the auxiliary dataset, the one being merged in
      var dsAuxFields      = tpe2.Item2;


      var token = context.CancellationToken;


      // Unless all columns are merged, only the auxiliary fields named in action.Columns are
      // carried into the result.
      var selectedDsAux = action.MergeAllColumns ?  dsAuxFields :  DatasetModule.TrySelectFields(action.Columns, dsAuxFields) ;


      // no active rows: active fields become empty constants of the auxiliary length
      if (dsActiveLength==0) 
      {
        if (dsActiveFields==null) throw new ArgumentNullException("_uvarL"); 
        var array = new Field[dsActiveFields.Length];
        for(var i=0;i<array.Length;i++) {
          array[i] = AddNonFilterColumn(dsAuxLength, dsActiveFields[i]);   
        }
        // Auxiliary fields keep their own data here, because their length already equals the
        // output length.
        return Microsoft.FSharp.Collections.ArrayModule.Append(array, selectedDsAux);
      }


      // no auxiliary rows: merged fields become empty constants of the active length
      if (dsAuxLength==0) 
      {
        var LA= dsActiveFields; 
        if (selectedDsAux==null) throw new ArgumentNullException("_uvarL");
        var array = new Field[selectedDsAux.Length];
        for(var i=0;i<array.Length;i++) {
          array[i] = AddNonFilterAuxColumn(dsActiveLength, selectedDsAux[i]);  
        }
        return Microsoft.FSharp.Collections.ArrayModule.Append(LA, array);
      }


      // now (non-trivial case): both datasets are nonempty


      var product =  Convert.ToDecimal(dsActiveLength) *  Convert.ToDecimal(dsAuxLength); // do not use plain mul, use  Convert.ToDecimal  to prevent numeric overflow/underflow anomalies


      
      
      
      // Rejecting oversized products here keeps the int cast below from overflowing.
      if (product> Convert.ToDecimal((int)536870897))
      {
        string msg = $"MERGE operator fail: cardinality of datasets exceeds {536870897.ToString("N0")}. product={product.ToString("N0")}";
        throw new  Exception(msg);
      }




      var result = (int)product;  // no overflow


        var addNonFilterLeft = FSharpFunc<Field, Field>.FromConverter(
          (f)=>{ var s=f.Column;   
            var constColumn =    s as ConstantColumn;
            // A constant column only needs its length changed to the product; its constant stays
            // the same.
            if (constColumn!=null) { var t=constColumn;  
            return new Field(f, new ConstantColumn( result, t.Constant)); }

          var comprColumn =      s as   CompressedColumn;
          if (comprColumn!=null) {
            return AddNonFilterColumn(dsActiveLength, dsAuxLength, token, result, f, comprColumn);
          }
          // Only constant and compressed columns can be expanded; any other column type fails.
          return Helper.systemfail<Field>("Illegal unknown class of ColumnBase defined outside Morph");
        }); 


        var addNonFilterRight = FSharpFunc<Field, Field>.FromConverter(
          (f)=>{ var s=f.Column;
            Field field;
            var constColumn =    s as ConstantColumn;
            if (constColumn!=null) { var t=constColumn;  
              field = new Field(f, new ConstantColumn( result, t.Constant)); }
            else {
              var comprColumn =      s as   CompressedColumn;
              if (comprColumn!=null) { var t=comprColumn; 
                var vector= t.Vector;
                var vocabulary= t.Vocabulary;
                var builder= new CompressedBitProtoArray(result, vocabulary.Length - 1);

                // The whole auxiliary vector is appended once per active row, which produces the
                // block repetition.
                for(var i=0;i<= dsActiveLength-1 ;i++)
                {
                  token.ThrowIfCancellationRequested();
                  ColumnVectorBuilder.addVector( vector, builder);  
                }  

                var    cbv = new CompressedColumn(t.Vocabulary, builder.ToColumnVector(), t.HasNothing, t.IsVocabularyExact);
                field = new Field(f, cbv); 
              }
              else {
                field = Helper.systemfail<Field>("Illegal unknown class of ColumnBase defined outside Morph");
              }
            }
            // Only auxiliary-side fields pass through action.InvolvedField; active-side fields are
            // returned as built.
            return action.InvolvedField(field);
        });

        // Each field is expanded independently in parallel, and the order of fields within each
        // side is preserved.
        var right2=Microsoft.FSharp.Collections.ArrayModule.Parallel.Map (addNonFilterRight, selectedDsAux);
        var left2 = Microsoft.FSharp.Collections.ArrayModule.Parallel.Map (addNonFilterLeft, dsActiveFields);
        return Microsoft.FSharp.Collections.ArrayModule.Append(left2, right2); 
    }
  }
}
