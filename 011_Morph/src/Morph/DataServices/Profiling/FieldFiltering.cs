/*
 * Marks entries of a selection bit vector for the unique values of a field that match one kind of
 * table metadata. FillSelectionVector branches once on the tag of the metadata selection. It then
 * walks every unique-value index from 0 to uniqueValuesCount - 1 and asks the caller's delegates
 * for that index's cell or occurrence count. When the value qualifies, it sets the same index in
 * selVec to isSelected. Bits of indices that do not match are left as they were, so one vector can
 * collect the results of several calls.
 */
using System;
using Morph.DataServices.Aux;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.FSContracts.Profiling.Views;
using System.Linq.Expressions;
using System.Threading;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using ab = Microsoft.FSharp.Core.StringModule;
namespace Morph.DataServices.Profiling
{
  /// <summary>
  /// F# module of filtering helpers; it keeps no state between calls.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.Module)]
  public static class FieldFiltering
  {
    /// <summary>
    /// Index i must mean the same unique value for selVec, getCellByUniqueValueIndex and
    /// totalCountGetter. Passing isSelected false clears the matched bits instead of setting them.
    /// With uniqueValuesCount 0 or less, every loop is skipped and selVec is unchanged. The field
    /// is read only in the minimum, maximum and text-length cases.
    /// </summary>
    public static void FillSelectionVector(Field field, BitSet selVec, TableMetadataSelection metadataSelection, bool isSelected, int uniqueValuesCount, Func<int, Cell> getCellByUniqueValueIndex, Func<int, int> totalCountGetter)
    {
      int start;
      int stop;
      Cell cell;
      int num;
      Cell.Number objectValue;
      Cell.Text objectValue2;
      string value;
      decimal item;
      // The profile lookups below use a token that can never be cancelled, so they cannot be
      // stopped from here.
      CancellationToken token = CancellationToken.None;
      switch (metadataSelection.Tag)
      {
        case 0:
        case 1:
          start = 0;
          stop = uniqueValuesCount - 1;
          // Each case uses a guarded do-while over 0..stop, the same as a for loop; the guard
          // keeps an empty field from touching index 0.
          if (stop >= start)
          {
            do
            {
              // Selects values whose occurrence count is exactly 1; counts [3, 1, 2, 1] mark
              // indices 1 and 3.
              num = totalCountGetter.Invoke(start);
              if (num == 1)
              {
                selVec.Set(start, isSelected);
              }
              start = start + 1;
            }
            while (start != stop + 1);
          }
          break;
        case 3:
          start = 0;
          stop = uniqueValuesCount - 1;
          if (stop >= start)
          {
            do
            {
              cell = getCellByUniqueValueIndex.Invoke(start);
              // Tag 3 is the Text case of Cell, as the casts in the text-length cases show.
              if (3 == cell.Tag)
              {
                selVec.Set(start, isSelected);
              }
              start = start + 1;
            }
            while (start != stop + 1);
          }
          break;
        case 4:
          start = 0;
          stop = uniqueValuesCount - 1;
          if (stop >= start)
          {
            do
            {
              cell = getCellByUniqueValueIndex.Invoke(start);
              if (0 == cell.Tag)
              {
                selVec.Set(start, isSelected);
              }
              start = start + 1;
            }
            while (start != stop + 1);
          }
          break;
        case 5:
          start = 0;
          stop = uniqueValuesCount - 1;
          if (stop >= start)
          {
            do
            {
              cell = getCellByUniqueValueIndex.Invoke(start);
              // Tag 4 is the Number case; every number cell is marked, whatever its value.
              if (4 == cell.Tag)
              {
                selVec.Set(start, isSelected);
              }
              start = start + 1;
            }
            while (start != stop + 1);
          }
          break;
        case 6:
          start = 0;
          stop = uniqueValuesCount - 1;
          if (stop >= start)
          {
            do
            {
              cell = getCellByUniqueValueIndex.Invoke(start);
              if (4 == cell.Tag)
              {
                objectValue = (Cell.Number)cell;
                item = objectValue.Item;
                if (Helper.isIntegral(item))
                {
                  item = objectValue.Item;
                  selVec.Set(start, isSelected);
                }
              }
              start = start + 1;
            }
            while (start != stop + 1);
          }
          break;
        case 7:
          start = 0;
          stop = uniqueValuesCount - 1;
          if (stop >= start)
          {
            do
            {
              cell = getCellByUniqueValueIndex.Invoke(start);
              if (4 == cell.Tag)
              {
                objectValue = (Cell.Number)cell;
                item = objectValue.Item;
                // Picks numbers with a fractional part. 2.5 truncates to 2, which differs, so it
                // is selected. 3.0 truncates to itself and is skipped, and -1.5 becomes -1, so it
                // is selected too.
                if (!(Math.Truncate(item) == item))
                {
                  item = objectValue.Item;
                  selVec.Set(start, isSelected);
                }
              }
              start = start + 1;
            }
            while (start != stop + 1);
          }
          break;
        case 8:
          // The profile's maximum is wrapped in a Number cell once, before the loop. Each cell is
          // then compared to it with F# structural equality, so only number cells equal to that
          // decimal match.
          cell = Cell.NewNumber(field.GetProfile(token).MaxNumber);
          start = 0;
          stop = uniqueValuesCount - 1;
          if (stop >= start)
          {
            do
            {
              if (getCellByUniqueValueIndex.Invoke(start).Equals(cell, LanguagePrimitives.GenericEqualityComparer))
              {
                selVec.Set(start, isSelected);
              }
              start = start + 1;
            }
            while (start != stop + 1);
          }
          break;
        case 9:
          // Same as the maximum case, but with the profile's minimum number.
          cell = Cell.NewNumber(field.GetProfile(token).MinNumber);
          start = 0;
          stop = uniqueValuesCount - 1;
          if (stop >= start)
          {
            do
            {
              if (getCellByUniqueValueIndex.Invoke(start).Equals(cell, LanguagePrimitives.GenericEqualityComparer))
              {
                selVec.Set(start, isSelected);
              }
              start = start + 1;
            }
            while (start != stop + 1);
          }
          break;
        case 11:
          // Here the variables swap roles: stop holds the target length, start the last index, and
          // num walks the indices. With text lengths 2, 5, 2 and a minimum of 2, indices 0 and 2
          // are set.
          stop = field.GetProfile(token).MinTextLength;
          num = 0;
          start = uniqueValuesCount - 1;
          if (start >= num)
          {
            do
            {
              cell = getCellByUniqueValueIndex.Invoke(num);
              if (3 == cell.Tag)
              {
                objectValue2 = (Cell.Text)cell;
                value = objectValue2.Item;
                if (value.Length == stop)
                {
                  value = objectValue2.Item;
                  selVec.Set(num, isSelected);
                  value = objectValue2.Item;
                  selVec.Set(num, isSelected);
                }
              }
              num = num + 1;
            }
            while (num != start + 1);
          }
          break;
        case 10:
          // Mirrors the minimum-length case with the profile's maximum text length; every text of
          // that length is marked.
          stop = field.GetProfile(token).MaxTextLength;
          num = 0;
          start = uniqueValuesCount - 1;
          if (start >= num)
          {
            do
            {
              cell = getCellByUniqueValueIndex.Invoke(num);
              if (3 == cell.Tag)
              {
                objectValue2 = (Cell.Text)cell;
                value = objectValue2.Item;
                if (value.Length == stop)
                {
                  value = objectValue2.Item;
                  selVec.Set(num, isSelected);
                }
              }
              num = num + 1;
            }
            while (num != start + 1);
          }
          break;
        case 2:
        // Tag 2 and any tag not listed above mark the cells equal to Cell.Nothing.
        default:
          start = 0;
          stop = uniqueValuesCount - 1;
          if (stop >= start)
          {
            do
            {
              cell = getCellByUniqueValueIndex.Invoke(start);
              Cell nothing = Cell.Nothing;
              if (cell.Equals(nothing, LanguagePrimitives.GenericEqualityComparer))
              {
                selVec.Set(start, isSelected);
              }
              start = start + 1;
            }
            while (start != stop + 1);
          }
          break;
      }
    }
  }
}
