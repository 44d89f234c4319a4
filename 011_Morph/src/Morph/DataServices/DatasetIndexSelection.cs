/*
 * Describes a request to select indexes vocab by vocab over a dataset. It holds an optional sort
 * specification, an array of per-vocab selections, and the dataset width and length the request
 * was built for. The class supports F# structural equality, hashing and ordering, each walking the
 * fields in a fixed order. IsValid checks a request against a concrete Dataset before use: the
 * dimensions must match, the sort field must exist, and each selection must point at an existing
 * field whose vocabulary size agrees.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Linq;
using Microsoft.FSharp.Reflection;

using Morph.FSContracts;
using Morph.FSContracts.Profiling.Domain;

namespace Morph.DataServices
{
  /// <summary>Class to specify the parameters of the vocab-by-vocab index selection request. </summary>
  [Serializable]
  [CompilationMapping(SourceConstructFlags.RecordType)]
  public sealed class DatasetIndexSelection : IEquatable<DatasetIndexSelection>, IStructuralEquatable, IComparable<DatasetIndexSelection>, IComparable, IStructuralComparable
  {
    /// <summary>
    /// Optional sort; when present, IsValid requires its fieldIndex to lie in the range from 0 to
    /// dataset.Width minus 1.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal FSharpOption<SortInfo> sorting;

    /// <summary>
    /// One entry per selected vocab; IsValid reads each entry's fieldIndex and vocabLength, and
    /// throws ArgumentNullException if this array is null.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal VocabIndexSelection[] vocabSelections;

    /// <summary>
    /// Width the request was built for; IsValid needs it to equal dataset.Width exactly.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal int width;

    /// <summary>
    /// Length the request was built for; IsValid needs it to equal dataset.Length exactly.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    internal int length;

    /// <summary>
    /// Stores the arguments without checks, including a possibly null array, and keeps the caller's
    /// array reference, so later writes to that array show through VocabSelection.
    /// </summary>
    public DatasetIndexSelection(FSharpOption<SortInfo> sorting, VocabIndexSelection[] vocabSelection, int datasetWidth, int datasetLength)
    {
      this.sorting = sorting;
      this.vocabSelections = vocabSelection;
      this.width = datasetWidth;
      this.length = datasetLength;
    }

    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public FSharpOption<SortInfo> Sorting
    {
      [System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this.sorting;
      }
    }

    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public VocabIndexSelection[] VocabSelection
    {
      [System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this.vocabSelections;
      }
    }

    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public int DatasetWidth
    {
      [System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this.width;
      }
    }

    [CompilationMapping(SourceConstructFlags.Field, 3)]
    public int DatasetLength
    {
      [System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return this.length;
      }
    }

    public override string ToString()
    {
      // Renders the record through an F# printf format taken from FormatStringSource.
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<DatasetIndexSelection, string>>(new PrintfFormat<FSharpFunc<DatasetIndexSelection, string>, Unit, string, string, DatasetIndexSelection>(FormatStringSource.awh(-1288353767))).Invoke(this);
    }

    /// <summary>
    /// Orders lexicographically by sorting, then vocabSelections, then width, then length,
    /// returning the first nonzero result. For example, with equal sorting and selections, width 10
    /// against 12 gives -1. A non-null instance sorts after null.
    /// </summary>
    public int CompareTo(DatasetIndexSelection obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          int num = (LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<SortInfo>>(LanguagePrimitives.GenericComparer, this.sorting, obj.sorting));
          if (num < 0)
          {
            return num;
          }
          if (num > 0)
          {
            return num;
          }
          int num2 = (LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<VocabIndexSelection[]>(LanguagePrimitives.GenericComparer, this.vocabSelections, obj.vocabSelections));
          if (num2 < 0)
          {
            return num2;
          }
          if (num2 > 0)
          {
            return num2;
          }
          int i = this.width;
          int i2 = obj.width;
          int num4 = (i > i2) ? 1 : ((i < i2) ? -1 : 0);
          if (num4 < 0)
          {
            return num4;
          }
          if (num4 > 0)
          {
            return num4;
          }
          int i3 = this.length;
          int i4 = obj.length;
          if (i3 > i4)
          {
            return 1;
          }
          if (i3 < i4)
          {
            return -1;
          }
          return 0;
        }
        return 1;
      }
      if (obj != null)
      {
        return -1;
      }
      return 0;
    }

    /// <summary>
    /// A null argument becomes a null record and yields 1; an argument of any other type throws
    /// InvalidCastException.
    /// </summary>
    public int CompareTo(object obj)
    {
      return this.CompareTo((DatasetIndexSelection)obj);
    }

    /// <summary>
    /// Same field order as the typed CompareTo, but the supplied comparer is used for the sorting
    /// and array fields; width and length are still compared as plain integers.
    /// </summary>
    public int CompareTo(object obj, IComparer comp)
    {
      DatasetIndexSelection sourceIndexInfo = (DatasetIndexSelection)obj;
      if (this != null)
      {
        if (sourceIndexInfo != null)
        {
          int num = (LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<SortInfo>>(comp, this.sorting, sourceIndexInfo.sorting));
          if (num < 0)
          {
            return num;
          }
          if (num > 0)
          {
            return num;
          }
          int num2 = (LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<VocabIndexSelection[]>(comp, this.vocabSelections, sourceIndexInfo.vocabSelections));
          if (num2 < 0)
          {
            return num2;
          }
          if (num2 > 0)
          {
            return num2;
          }
          int i = this.width;
          int i2 = sourceIndexInfo.width;
          int num4 = (i > i2) ? 1 : ((i < i2) ? -1 : 0);
          if (num4 < 0)
          {
            return num4;
          }
          if (num4 > 0)
          {
            return num4;
          }
          int i3 = this.length;
          int i4 = sourceIndexInfo.length;
          if (i3 > i4)
          {
            return 1;
          }
          if (i3 < i4)
          {
            return -1;
          }
          return 0;
        }
        return 1;
      }
      if (sourceIndexInfo != null)
      {
        return -1;
      }
      return 0;
    }

    /// <summary>
    /// Folds the fields in reverse order (length, width, vocabSelections, sorting), each step
    /// adding the field hash to the shifted running value plus -1640531527. Starting from 0 with
    /// length 5, the first step gives -1640531522. The comparer applies only to the option and
    /// array fields.
    /// </summary>
    public int GetHashCode(IEqualityComparer comp)
    {
      if (this != null)
      {
        int num = 0;
        num = -1640531527 + (this.length + ((num << 6) + (num >> 2)));
        num = -1640531527 + (this.width + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<VocabIndexSelection[]>(comp, this.vocabSelections) + ((num << 6) + (num >> 2)));
        num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<SortInfo>>(comp, this.sorting) + ((num << 6) + (num >> 2)));
        return num;
      }
      return 0;
    }

    /// <summary>
    /// Uses F#'s generic equality comparer, so equal records built with the parameterless Equals
    /// should hash alike.
    /// </summary>
    public sealed override int GetHashCode()
    {
      return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Checks fields in the same order as CompareTo and stops at the first mismatch; two nulls
    /// count as equal.
    /// </summary>
    public bool Equals(DatasetIndexSelection obj, IEqualityComparer comp)
    {
      if (this != null)
      {
        if (obj != null)
        {
          if (!(LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<SortInfo>>(comp, this.sorting, obj.sorting)))
          {
            return false;
          }
          if (!(LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<VocabIndexSelection[]>(comp, this.vocabSelections, obj.vocabSelections)))
          {
            return false;
          }
          if (!(this.width == obj.width))
          {
            return false;
          }
          if (!(this.length == obj.length))
          {
            return false;
          }
          return true;
        }
        return false;
      }
      return !(obj != null);
    }

    /// <summary>
    /// A null argument or one of another type returns false without reaching the typed overload.
    /// </summary>
    public bool Equals(object obj, IEqualityComparer comp)
    {
      DatasetIndexSelection _this = this;
      DatasetIndexSelection obj2;
      DatasetIndexSelection obj3 = obj2 = (obj as DatasetIndexSelection);
      if (obj2 != null)
      {
        return _this.Equals(obj3, comp);
      }
      return false;
    }

    /// <summary>
    /// All three checks must pass: matching dimensions, an in-range sort field or no sort at all,
    /// and a valid entry for every vocab selection. An empty selection array passes the per-vocab
    /// check.
    /// </summary>
    public bool IsValid(Dataset dataset)
    {
      bool _valid = true;
      if (dataset.Width == this.width)
      {
        _valid = (dataset.Length == this.length);
      }
      else
      {
        _valid = false;
      }
      // check the index into each vocab is valid
      bool flag;
      VocabIndexSelection[] vocabSelection = this.vocabSelections;
      bool timeSortsValid;
      // With no sort requested the sort check passes; a negative index fails it.
      if (this.sorting != null)
      {
        if (this.sorting.Value.fieldIndex >= 0)
        {
          timeSortsValid = (this.sorting.Value.fieldIndex < dataset.Width);
        }
        else
        {
          timeSortsValid = false;
        }
      }
      else
      {
        timeSortsValid = true;
      }
      bool flag2 = timeSortsValid;
      flag = true;
      int datasetWidth = dataset.Width;
      // This throws even when the dimension or sort checks have already failed.
      if (vocabSelection == null)
      {
        throw new ArgumentNullException(FormatStringSource.awh(-1288351416));
      }
      int num = 0;
      // Only the loop counter increment is unchecked; other integer arithmetic in this block is
      // overflow-checked.
      checked
      {
        int num2 = vocabSelection.Length - 1;
        while (true)
        {
          int num3 = num2;
          int num4 = num;
          if (num4 > num3)
          {
            break;
          }
          VocabIndexSelection vocabIndexSelection = vocabSelection[num];
          int fieldIndex = vocabIndexSelection.fieldIndex;
          bool flag3;
          // An out-of-range index makes the result false for good, because later entries can only
          // AND with it. A field whose column is not a CompressedColumn passes on its index alone.
          if (fieldIndex >= 0 && fieldIndex < datasetWidth)
          {
            ColumnBase column = dataset.Fields[fieldIndex].Column;
            CompressedColumn compressedColumn = column as CompressedColumn;
            CompressedColumn compressedColumn2;
            if ((compressedColumn2 = compressedColumn) != null)
            {
              CompressedColumn _ = compressedColumn2;
              flag3 = flag && (_.Vocabulary.Length == vocabIndexSelection.vocabLength);
            }
            else
            {
              flag3 = flag;
            }
          }
          else
          {
            flag3 = false;
          }
          flag = flag3;
          num = unchecked(num + 1);
        }
        // Example: width 4 and length 100 on both sides, sort field 2, and one selection at field
        // 4. The selection is out of range, so the result is false.
        if (_valid && flag)
        {
          return flag2;
        }
        return false;
      }
    }

    /// <summary>
    /// Same field order as the comparer overload, but it uses F# generic equality without a
    /// supplied comparer.
    /// </summary>
    public bool Equals(DatasetIndexSelection obj)
    {
      if (this != null)
      {
        if (obj != null)
        {
          if (!(LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<SortInfo>>(this.sorting, obj.sorting)))
          {
            return false;
          }
          if (!(LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<VocabIndexSelection[]>(this.vocabSelections, obj.vocabSelections)))
          {
            return false;
          }
          if (!(this.width == obj.width))
          {
            return false;
          }
          if (!(this.length == obj.length))
          {
            return false;
          }
          return true;
        }
        return false;
      }
      return !(obj != null);
    }

    /// <summary>
    /// Returns false for null or for an object of another type; otherwise it defers to the typed
    /// Equals.
    /// </summary>
    public sealed override bool Equals(object obj)
    {
      DatasetIndexSelection obj2;
      DatasetIndexSelection obj3 = obj2 = (obj as DatasetIndexSelection);
      if (obj2 != null)
      {
        return this.Equals(obj3);
      }
      return false;
    }
  }
}
