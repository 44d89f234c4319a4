/*
 * Row equality checks over columns stored as compressed bit arrays. ComperssedColumnRowEq compares
 * a row of a base column with a row of an auxiliary column, where each row holds an index into its
 * own vocabulary of cells. It also hashes base rows through their cells.
 * CompressedColumnsRowEquality implements ITwoRowsMapPredicate for a set of compressed columns,
 * treating two rows as equal when every column holds the same stored value in both.
 */
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;

namespace Morph.DataServices {
  using System;
  using Morph.FSContracts;
  using System.Collections;
  using System.Collections.Generic;
  using Microsoft.FSharp.Collections;
  using Microsoft.FSharp.Core;
  using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
  
  
  /// <summary>
  /// Compressed implementation of the RowEquality type
  /// </summary>
  [Serializable]
  [AllowNullLiteral]
  public partial class ComperssedColumnRowEq {
    
    /// <summary>
    /// Distinct cell values of the base column; baseVector stores, for each row, an index into this
    /// array.
    /// </summary>
    internal Cell[] baseVocabulary;
    
    internal CompressedBitArray baseVector;
    
    /// <summary>
    /// Vocabulary of the auxiliary column, indexed through auxVector. It is separate from
    /// baseVocabulary, so indices read from the two vectors cannot be compared directly.
    /// </summary>
    internal Cell[] auxVocabulary;

    internal CompressedBitArray auxVector;

    /// <summary>
    /// Hashes the base row's cell, not its vocabulary index, so the hash agrees with RowEquals,
    /// which also compares cells.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int GetBaseHash(int baseRowIndex)
    {
      return CellEqualityComparer.Instance.GetHashCode(baseVocabulary[baseVector.GetInt32(baseRowIndex)]);
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CompilationArgumentCounts(new int[] {
            1, 
            1})]
    public bool RowEquals(int baseRowIndex, int auxRowIndex) {
      // Looks up each cell through its own vocabulary and compares the cells by value. Example:
      // base index 3 and aux index 0 can still be equal if both vocabulary entries hold the same
      // text.
      return baseVocabulary[baseVector.GetInt32(baseRowIndex)].Equals(auxVocabulary[auxVector.GetInt32(auxRowIndex)], LanguagePrimitives.GenericEqualityComparer);
    }
  }

  /// <summary>
  /// Implementation of the RowEquality type for compressed columns
  /// </summary>
  [Serializable]
  [Struct]
  [CompilationMapping(SourceConstructFlags.ObjectType)]
  public struct CompressedColumnsRowEquality : IEquatable<CompressedColumnsRowEquality>, IStructuralEquatable
  , Morph.DataServices.Aux.Containers.ITwoRowsMapPredicate
  {
    
    public CompressedColumn[] Columns;
    
    public int DatasetWidth;
    
    /// <summary>
    /// DatasetWidth is fixed from the array's length here; assigning a different array to Columns
    /// later does not update it.
    /// </summary>
    public CompressedColumnsRowEquality(CompressedColumn[] hashDset) {
      this.Columns = hashDset;
      this.DatasetWidth = hashDset.Length;
    }
    
    public int GetHashCode(global::System.Collections.IEqualityComparer comp) {
      int h = 0;
      // Folds DatasetWidth in first, then the hash of the column array.
      h = (-1640531527 + (DatasetWidth + ((h << 6) + (h >> 2))));
      h = (-1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<CompressedColumn[]>(comp, Columns) + ((h << 6) + (h >> 2))));
      return h;
    }
    
    public override int GetHashCode() {
      return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }
    
    public bool Equals(CompressedColumnsRowEquality obj, global::System.Collections.IEqualityComparer comp) {
      return (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<CompressedColumn[]>(comp, this.Columns, obj.Columns) && (DatasetWidth == obj.DatasetWidth));
    }
    
    public bool Equals(object obj, global::System.Collections.IEqualityComparer comp) {
      if (obj is CompressedColumnsRowEquality) {
        CompressedColumnsRowEquality objTemp = ((CompressedColumnsRowEquality)(obj));
        return Equals(objTemp, comp);
      }
      else {
        return false;
      }
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    bool Morph.DataServices.Aux.Containers.ITwoRowsMapPredicate.CheckPair(int firstRowIndex, int secondRowIndex) {
      // Walks the columns left to right while the two rows hold the same raw value, stopping at
      // the first difference. Rows match only if the walk reached DatasetWidth. With zero columns,
      // every pair of rows matches.
      int i = 0;
      
      while(((i < DatasetWidth) && ((ulong) Columns[i].Vector.GetValueFromRow(secondRowIndex) == (ulong) Columns[i].Vector.GetValueFromRow(firstRowIndex)))) {
        i = (i + 1);
      };
      
      return (i == DatasetWidth); 
    }

    public bool Equals(CompressedColumnsRowEquality obj) {
      return (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<CompressedColumn[]>(this.Columns, obj.Columns) && (DatasetWidth == obj.DatasetWidth));
    }
    
    public override bool Equals(object obj) {
      if (obj is CompressedColumnsRowEquality) {
        CompressedColumnsRowEquality objTemp = ((CompressedColumnsRowEquality)(obj));
        return Equals(objTemp);
      }
      else {
        return false;
      }
    }
  }
}
