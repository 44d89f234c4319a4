using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Morph.CSContracts;
using Morph.Engine.Email;

/// <summary>
/// Field-by-field ordering, hashing and equality for AfterFetchContext and FetchedMessage. Each
/// comparison returns at the first field that differs, so the field order sets the sort order.
/// </summary>
internal static class RecordComparer {
  /// <summary>
  /// Takes a filter comparison already computed by the caller and compares the remaining fields
  /// with LanguagePrimitives.GenericComparer. The Unit argument carries no data.
  /// </summary>
  internal static int Compare(AfterFetchContext left, AfterFetchContext right, int filterResult, Unit unit) {
    // A positive filterResult is returned unchanged, and no other field is read.
    if (filterResult > 0) {
      return filterResult;
    }
    
        int searchModeResult, fetchIdResult, attachmentResult;
    IComparer comparer = LanguagePrimitives.GenericComparer;
    {
      MessagesSearchMode searchMode;
      MessagesSearchMode otherSearchMode;
      searchMode = left.SearchModeValue;
      otherSearchMode = right.SearchModeValue;
      searchModeResult = searchMode.CompareTo(otherSearchMode, comparer);
    }
    if (searchModeResult < 0) {
      return searchModeResult;
    }
    if (searchModeResult > 0) {
      return searchModeResult;
    }
    {
      bool fetchId;
      bool otherFetchId;
      fetchId = left.FetchMessageIdValue;
      otherFetchId = right.FetchMessageIdValue;
      // Maps false to 0 and true to 1, so false sorts first and the result is always -1, 0 or 1.
      fetchIdResult = (fetchId ? 1 : 0) - (otherFetchId ? 1 : 0);
    }
    if (fetchIdResult < 0) {
      return fetchIdResult;
    }
    if (fetchIdResult > 0) {
      return fetchIdResult;
    }
    // F# generic comparison orders None before any Some value.
    attachmentResult = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<FetchOptions>>(LanguagePrimitives.GenericComparer, left.AttachmentOptionsValue, right.AttachmentOptionsValue);
    if (attachmentResult < 0) {
      return attachmentResult;
    }
    if (attachmentResult > 0) {
      return attachmentResult;
    }
    {
      AfterFetchEmailOption afterFetch;
      AfterFetchEmailOption otherAfterFetch;
      afterFetch = left.AfterFetchValue;
      otherAfterFetch = right.AfterFetchValue;
      // Compares the enum's underlying int values and yields -1, 0 or 1 instead of their
      // difference, so a subtraction cannot overflow.
      return ((int) afterFetch > (int) otherAfterFetch ? 1 : 0) - ((int) afterFetch < (int) otherAfterFetch ? 1 : 0);
    }
  }

  /// <summary>
  /// Same field order as the overload above, with Filter compared first and every field compared
  /// through the supplied comparer.
  /// </summary>
  internal static int Compare(IComparer comparer, AfterFetchContext left, AfterFetchContext right, Unit unit) {
    
        int filterResult, searchModeResult, fetchIdResult, attachmentResult;
    {
      MessagesFilter filter;
      MessagesFilter otherFilter;
      filter = left.FilterValue;
      otherFilter = right.FilterValue;
      filterResult = filter.CompareTo(otherFilter, comparer);
    }
    if (filterResult < 0) {
      return filterResult;
    }
    if (filterResult > 0) {
      return filterResult;
    }
    {
      MessagesSearchMode searchMode;
      MessagesSearchMode otherSearchMode;
      searchMode = left.SearchModeValue;
      otherSearchMode = right.SearchModeValue;
      searchModeResult = searchMode.CompareTo(otherSearchMode, comparer);
    }
    if (searchModeResult < 0) {
      return searchModeResult;
    }
    if (searchModeResult > 0) {
      return searchModeResult;
    }
    {
      bool fetchId;
      bool otherFetchId;
      fetchId = left.FetchMessageIdValue;
      otherFetchId = right.FetchMessageIdValue;
      fetchIdResult = (fetchId ? 1 : 0) - (otherFetchId ? 1 : 0);
    }
    if (fetchIdResult < 0) {
      return fetchIdResult;
    }
    if (fetchIdResult > 0) {
      return fetchIdResult;
    }
    attachmentResult = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<FSharpOption<FetchOptions>>(comparer, left.AttachmentOptionsValue, right.AttachmentOptionsValue);
    if (attachmentResult < 0) {
      return attachmentResult;
    }
    if (attachmentResult > 0) {
      return attachmentResult;
    }
    {
      AfterFetchEmailOption afterFetch;
      AfterFetchEmailOption otherAfterFetch;
      afterFetch = left.AfterFetchValue;
      otherAfterFetch = right.AfterFetchValue;
      return ((int) afterFetch > (int) otherAfterFetch ? 1 : 0) - ((int) afterFetch < (int) otherAfterFetch ? 1 : 0);
    }
  }

}
