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
/// Options for fetching e-mail attachments. Equality, ordering and hashing all cover Mode, Filter
/// and Enabled, and Filter is compared ordinally, so values that are equal also hash alike.
/// </summary>
[Serializable]
[CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
internal sealed class FetchOptions : IEquatable<FetchOptions>, IStructuralEquatable, IComparable<FetchOptions>, IComparable, IStructuralComparable
{
   [DebuggerBrowsable(DebuggerBrowsableState.Never)]
   internal FetchEmailAttachmentsMode ModeValue;

   [DebuggerBrowsable(DebuggerBrowsableState.Never)]
   internal string FilterText;

   [DebuggerBrowsable(DebuggerBrowsableState.Never)]
   internal bool IsEnabled;

   internal FetchOptions(FetchEmailAttachmentsMode mode, string filter, bool enabled)
   {
      ModeValue = mode;
      FilterText = filter;
      IsEnabled = enabled;
   }

   [CompilationMapping(SourceConstructFlags.Field, 0)]
   internal FetchEmailAttachmentsMode Mode
   {
      [DebuggerNonUserCode]
      get
         { return ModeValue; }
   }

   [CompilationMapping(SourceConstructFlags.Field, 1)]
   internal string Filter
   {
      [DebuggerNonUserCode]
      get
         { return FilterText; }
   }

   [CompilationMapping(SourceConstructFlags.Field, 2)]
   internal bool Enabled
   {
      [DebuggerNonUserCode]
      get
         { return IsEnabled; }
   }

   public override string ToString()
   {
      PrintfFormat<FSharpFunc<FetchOptions, string>, Unit, string, string, FetchOptions> pattern = 
         new PrintfFormat<FSharpFunc<FetchOptions, string>, Unit, string, string, FetchOptions>(StringLookup.LookupString(-1667707898));
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<FetchOptions, string>>(pattern).Invoke(this);
   }

   public int CompareTo(FetchOptions obj)
   {
      if (this != null)
      {
         if (obj != null)
         {
            // Yields -1, 0 or 1 from the mode values without subtracting them, so the result
            // cannot overflow.
            int num = (ModeValue > obj.ModeValue ? 1 : 0) - (ModeValue < obj.ModeValue ? 1 : 0);
            if (num < 0)
            {
               return num;
            }
            if (num > 0)
            {
               return num;
            }
            // Ordinal and case-sensitive; a null filter sorts before any non-null one.
            int num2 = String.CompareOrdinal(FilterText, obj.FilterText);
            if (num2 < 0)
            {
               return num2;
            }
            if (num2 > 0)
            {
               return num2;
            }
            // A disabled instance sorts before an enabled one when mode and filter match.
            return (IsEnabled ? 1 : 0) - (obj.IsEnabled ? 1 : 0);
         }
         return 1;
      }
      if (obj != null)
      {
         return -1;
      }
      return 0;
   }

   public int CompareTo(object obj)
   {
      // A non-null argument of another type throws InvalidCastException. A null argument compares
      // as smaller, so this returns 1.
      return CompareTo((FetchOptions)obj);
   }

   public int CompareTo(object obj, IComparer comp)
   {
      FetchOptions other = (FetchOptions)obj;
      if (this != null)
      {
         if (other != null)
         {
            int num = (ModeValue > other.ModeValue ? 1 : 0) - (ModeValue < other.ModeValue ? 1 : 0);
            if (num < 0)
            {
               return num;
            }
            if (num > 0)
            {
               return num;
            }
            int num2 = String.CompareOrdinal(FilterText, other.FilterText);
            if (num2 < 0)
            {
               return num2;
            }
            if (num2 > 0)
            {
               return num2;
            }
            return (IsEnabled ? 1 : 0) - (other.IsEnabled ? 1 : 0);
         }
         return 1;
      }
      if (other != null)
      {
         return -1;
      }
      return 0;
   }

   public int GetHashCode(IEqualityComparer comp)
   {
      if (this != null)
      {
         int num = 0;
         // Fields are folded in reverse declaration order. Reordering these steps changes every
         // hash, but equality stays the same.
         num = -1640531527 + ((IsEnabled ? 1 : 0) + ((num << 6) + (num >> 2)));
         // A null filter contributes 0, which matches String.Equals treating two nulls as equal.
         int filterHash = FilterText == null ? 0 : FilterText.GetHashCode();
         num = -1640531527 + (filterHash + ((num << 6) + (num >> 2)));
         num = -1640531527 + ((int)ModeValue + ((num << 6) + (num >> 2)));
         return num;
      }
      return 0;
   }

   public sealed override int GetHashCode()
   {
      return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
   }

   internal bool MatchesOther(FetchOptions obj, IEqualityComparer comp)
   {
      if (this != null)
      {
         if (obj != null)
         {
            if (ModeValue == obj.ModeValue)
            {
               if (String.Equals(FilterText, obj.FilterText))
               {
                  return IsEnabled == obj.IsEnabled;
               }
               return false;
            }
            return false;
         }
         return false;
      }
      return !(obj != null);
   }

   public bool Equals(object obj, IEqualityComparer comp)
   {
      FetchOptions tpd = this;
      FetchOptions tpd2 = obj as FetchOptions;
      if (tpd2 != null)
      {
         return tpd.MatchesOther(tpd2, comp);
      }
      return false;
   }

   public bool Equals(FetchOptions obj)
   {
      if (this != null)
      {
         if (obj != null)
         {
            if (ModeValue == obj.ModeValue)
            {
               if (String.Equals(FilterText, obj.FilterText))
               {
                  return IsEnabled == obj.IsEnabled;
               }
               return false;
            }
            return false;
         }
         return false;
      }
      return !(obj != null);
   }

   public sealed override bool Equals(object obj)
   {
      FetchOptions tpd = obj as FetchOptions;
      if (tpd != null)
      {
         return Equals(tpd);
      }
      return false;
   }
}
