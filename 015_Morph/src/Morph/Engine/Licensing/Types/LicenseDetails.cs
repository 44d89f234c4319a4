/*
 * Models a licence as one of eight cases. Free carries nothing, Plus carries a Version,
 * CommandLine carries a CommandLineWorkerRestriction, and Professional and the four server
 * editions each carry an expiry DateTime. Values are made only through the static Free property
 * and the New* factories, each of which builds a nested subclass whose constructor fixes the
 * integer tag. Comparison, hashing and equality all switch on that tag and, when two values share
 * it, cast both to the matching subclass to reach the payload. GetExpirationDate uses the same
 * switch to pull out a date, and ToString and the debugger display use FSharp.Core printing.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using Microsoft.FSharp.Core;

using static Microsoft.FSharp.Core.ExtraTopLevelOperators;

namespace Morph.Engine.Licensing.Types
{
  /// <summary>
  /// Licence edition as a closed set of eight cases. CaseTag picks the case, and each nested
  /// subclass carries that case's single value. Equality, hashing and ordering all look at the tag
  /// first and then at the case value.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [DebuggerDisplay("{__DebugDisplay(),nq}")]
  [CompilationMapping(SourceConstructFlags.SumType)]
  public class LicenseDetails : IEquatable<LicenseDetails>, IStructuralEquatable, IComparable<LicenseDetails>, IComparable, IStructuralComparable
  {
    /// <summary>
    /// Case number from 0 (Free) to 7 (ServerStarter), set once by the constructor. Tag, the Is*
    /// properties and every switch in this class read it, so each subclass must pass the number
    /// that matches its own case or the casts in those switches would fail.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal readonly Int32 CaseTag;

    /// <summary>
    /// Internal, so code outside the assembly cannot make a value with an arbitrary tag.
    /// FreeInstance calls it directly with 0, and each nested case class calls it with its own
    /// fixed number.
    /// </summary>
    [DebuggerNonUserCode]
    internal LicenseDetails(Int32 v) { CaseTag = v; }

    /// <summary>
    /// Returns the one shared FreeInstance instead of building a new object. Free has no payload,
    /// so it equals, compares and hashes by its tag alone.
    /// </summary>
    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static LicenseDetails Free
    {
      [DebuggerNonUserCode]
      [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
      get { return FreeInstance; }
    }

    /// <summary>
    /// Each Is* property tests Tag against the same number its subclass constructor passes to the
    /// base, so the property and the casts in the switches always agree about which case a value
    /// is.
    /// </summary>
    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Boolean IsFree { [DebuggerNonUserCode] get { return Tag == 0; } }

    /// <summary>
    /// Builds a Plus case. Between two Plus values, this Version alone decides equality and order.
    /// </summary>
    [DebuggerNonUserCode]
    [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
    public static LicenseDetails NewPlus(Version item) { return new Plus(item); }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Boolean IsPlus { [DebuggerNonUserCode] get { return Tag == 1; } }

    /// <summary>
    /// The DateTime is the Professional expiry. GetExpirationDate returns it, and two Professional
    /// values order by it, earlier first.
    /// </summary>
    [DebuggerNonUserCode]
    [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
    public static LicenseDetails NewProfessional(DateTime item) { return new Professional(item); }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Boolean IsProfessional { [DebuggerNonUserCode] get { return Tag == 2; } }

    /// <summary>
    /// The restriction decides comparison, equality and hashing between CommandLine values through
    /// its own overloads. Only its ExpirtationDate case gives GetExpirationDate a date.
    /// </summary>
    [DebuggerNonUserCode]
    [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
    public static LicenseDetails NewCommandLine(CommandLineWorkerRestriction item) { return new CommandLine(item); }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Boolean IsCommandLine { [DebuggerNonUserCode] get { return Tag == 3; } }

    /// <summary>
    /// The Enterprise, Teams, Basic and Starter factories wrap an expiry the same way and differ
    /// only in tags 4, 5, 6 and 7. Between two different server editions, that tag decides the
    /// order, not the date.
    /// </summary>
    [DebuggerNonUserCode]
    [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
    public static LicenseDetails NewServerEnterprise(DateTime item) { return new ServerEnterprise(item); }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Boolean IsServerEnterprise { [DebuggerNonUserCode] get { return Tag == 4; } }

    [DebuggerNonUserCode]
    [CompilationMapping(SourceConstructFlags.UnionCase, 5)]
    public static LicenseDetails NewServerForTeams(DateTime item) { return new ServerForTeams(item); }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Boolean IsServerForTeams { [DebuggerNonUserCode] get { return Tag == 5; } }

    [DebuggerNonUserCode]
    [CompilationMapping(SourceConstructFlags.UnionCase, 6)]
    public static LicenseDetails NewServerBasic(DateTime item) { return new ServerBasic(item); }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Boolean IsServerBasic { [DebuggerNonUserCode] get { return Tag == 6; } }

    // The starter server edition, which the web console's admin dashboard names beside the other server editions.
    [DebuggerNonUserCode]
    [CompilationMapping(SourceConstructFlags.UnionCase, 7)]
    public static LicenseDetails NewServerStarter(DateTime item) { return new ServerStarter(item); }

    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Boolean IsServerStarter { [DebuggerNonUserCode] get { return Tag == 7; } }

    /// <summary>
    /// Same value as CaseTag, exposed publicly. The switches below test it against 1 to 7, so tag 0
    /// falls through to the path after each switch.
    /// </summary>
    [DebuggerNonUserCode]
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public Int32 Tag { [DebuggerNonUserCode] get { return CaseTag; } }

    /// <summary>
    /// Used by the DebuggerDisplay attributes. It formats the value with FSharp.Core's %A
    /// structured printing, so the debugger shows the case name and its payload.
    /// </summary>
    [SpecialName]
    [DebuggerNonUserCode]
    internal Object __DebugDisplay() { return PrintFormatToString(new PrintfFormat<FSharpFunc<LicenseDetails, String>, Unit, String, String, String>("%+0.8A")).Invoke(this); }
    /// <summary>
    /// Uses the same FSharp.Core structured printing as the debugger view, so the text comes from
    /// the case name and payload rather than from a hand-written format.
    /// </summary>
    public override String ToString() { return PrintFormatToString(new PrintfFormat<FSharpFunc<LicenseDetails, String>, Unit, String, String, LicenseDetails>("%+A")).Invoke(this); }

    #region System.IComparable<LicenseDetails> Members

    /// <summary>
    /// Orders by tag first, then by payload within one case. Free against Plus gives 0 - 1 = -1.
    /// Two Professional values give DateTime.Compare's sign, negative for the earlier expiry. Two
    /// Free values hit no case in the switch and give 0.
    /// </summary>
    public Int32 CompareTo(LicenseDetails obj)
    {
      if (this != null) {
        if (obj != null) {
          IComparer v;
          var c1 = CaseTag;
          var c2 = obj.CaseTag;
          if (c1 == c2) {
            // Casting both sides to one subclass is valid here only because the tags were just
            // found equal.
            switch (Tag) {
              case 1:
                var l = (Plus)this;
                var r = (Plus)obj;
                // Plus goes through FSharp.Core's generic comparison, so Version's own ordering
                // decides. For example, 1.2 sorts before 1.10 because the components compare as
                // numbers.
                return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Version>(Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer, l.Version, r.Version);
              case 2:
                var l_1 = (Professional)this;
                var r_1 = (Professional)obj;
                v = Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                // DateTime.Compare looks only at ticks, so two expiries with the same ticks but a
                // different Kind compare as equal.
                return DateTime.Compare(l_1.ProfessionalExpiry, r_1.ProfessionalExpiry);
              case 3:
                var l_2 = (CommandLine)this;
                var r_2 = (CommandLine)obj;
                v = Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                var l_3 = l_2.Restriction;
                var r_3 = r_2.Restriction;
                // CommandLine hands the comparison to the restriction's own CompareTo overload
                // that takes a comparer.
                return l_3.CompareTo((object)r_3, v);
              case 4:
                var l_4 = (ServerEnterprise)this;
                var r_4 = (ServerEnterprise)obj;
                v = Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                return DateTime.Compare(l_4.EnterpriseExpiry, r_4.EnterpriseExpiry);
              case 5:
                var l_5 = (ServerForTeams)this;
                var r_5 = (ServerForTeams)obj;
                v = Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                return DateTime.Compare(l_5.TeamsExpiry, r_5.TeamsExpiry);
              case 6:
                var l_6 = (ServerBasic)this;
                var r_6 = (ServerBasic)obj;
                v = Microsoft.FSharp.Core.LanguagePrimitives.GenericComparer;
                return DateTime.Compare(l_6.BasicExpiry, r_6.BasicExpiry);
              case 7:
                return DateTime.Compare(((ServerStarter)this).StarterExpiry, ((ServerStarter)obj).StarterExpiry);
            }
            // Reached only for tag 0, so any two Free values are equal in order.
            return 0;
          }
          // Tags lie in 0..7, so the difference is at most ±7 and cannot overflow. For example,
          // Plus (1) against ServerBasic (6) gives -5.
          return c1 - c2;
        }
        // A non-null value compared with null gives 1, so null sorts before every LicenseDetails.
        return 1;
      }
      return obj == null ? 0 : -1;
    }

    /// <summary>
    /// The cast throws InvalidCastException when obj is another type. A null argument passes the
    /// cast, and the typed overload then returns 1.
    /// </summary>
    public Int32 CompareTo(Object obj) { return CompareTo((LicenseDetails)obj); }

    /// <summary>
    /// Same ordering as the typed CompareTo, except that the caller's comparer reaches the Plus and
    /// CommandLine payloads. Dates still go through DateTime.Compare and ignore comp.
    /// </summary>
    public Int32 CompareTo(Object obj, IComparer comp)
    {
      // The cast runs first, so an argument that is not a LicenseDetails throws before any tag is
      // read.
      var tobj = (LicenseDetails)obj;
      if (this != null) {
        if ((LicenseDetails)obj != null) {
          var c1 = CaseTag;
          var c2 = tobj.CaseTag;
          if (c1 == c2) {
            switch (Tag) {
              case 1:
                var l = (Plus)this;
                var r = (Plus)tobj;
                return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Version>(comp, l.Version, r.Version);
              case 2:
                var l_1 = (Professional)this;
                var r_1 = (Professional)tobj;
                return DateTime.Compare(l_1.ProfessionalExpiry, r_1.ProfessionalExpiry);
              case 3:
                var l_2 = (CommandLine)this;
                var r_2 = (CommandLine)tobj;
                var l_3 = l_2.Restriction;
                var r_3 = r_2.Restriction;
                return l_3.CompareTo((object)r_3, comp);
              case 4:
                var l_4 = (ServerEnterprise)this;
                var r_4 = (ServerEnterprise)tobj;
                return DateTime.Compare(l_4.EnterpriseExpiry, r_4.EnterpriseExpiry);
              case 5:
                var l_5 = (ServerForTeams)this;
                var r_5 = (ServerForTeams)tobj;
                return DateTime.Compare(l_5.TeamsExpiry, r_5.TeamsExpiry);
              case 6:
                var l_6 = (ServerBasic)this;
                var r_6 = (ServerBasic)tobj;
                return DateTime.Compare(l_6.BasicExpiry, r_6.BasicExpiry);
              case 7:
                return DateTime.Compare(((ServerStarter)this).StarterExpiry, ((ServerStarter)tobj).StarterExpiry);
            }
            return 0;
          }
          return c1 - c2;
        }
        return 1;
      }
      return (LicenseDetails)obj == null ? 0 : -1;
    }

    #endregion

    #region System.Collections.IStructuralEquatable Members

    /// <summary>
    /// For a case with a payload, num starts at the tag and is mixed as (num &lt;&lt; 6) + (num
    /// &gt;&gt; 2). The payload's hash under comp and a fixed constant are then added. Plus gives
    /// 64 + 0 = 64, ServerForTeams gives 320 + 1 = 321, and ServerStarter gives 448 + 1 = 449.
    /// These seven mixed values are all distinct, so two cases whose payloads hash alike still get
    /// different hashes.
    /// </summary>
    public Int32 GetHashCode(IEqualityComparer comp)
    {
      if (this != null) {
        var num = 0;
        switch (Tag) {
          case 1:
            var x = (Plus)this;
            num = 1;
            num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Version>(comp, x.Version) + ((num << 6) + (num >> 2)));
            return num;
          case 2:
            var x_1 = (Professional)this;
            num = 2;
            num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(comp, x_1.ProfessionalExpiry) + ((num << 6) + (num >> 2)));
            return num;
          case 3:
            var x_2 = (CommandLine)this;
            num = 3;
            num = -1640531527 + (x_2.Restriction.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            return num;
          case 4:
            var x_3 = (ServerEnterprise)this;
            num = 4;
            num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(comp, x_3.EnterpriseExpiry) + ((num << 6) + (num >> 2)));
            return num;
          case 5:
            var x_4 = (ServerForTeams)this;
            num = 5;
            num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(comp, x_4.TeamsExpiry) + ((num << 6) + (num >> 2)));
            return num;
          case 6:
            var x_5 = (ServerBasic)this;
            num = 6;
            num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(comp, x_5.BasicExpiry) + ((num << 6) + (num >> 2)));
            return num;
          case 7:
            num = 7;
            num = -1640531527 + (Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(comp, ((ServerStarter)this).StarterExpiry) + ((num << 6) + (num >> 2)));
            return num;
        }
        // Reached only for tag 0, so Free hashes to 0.
        return CaseTag;
      }
      return 0;
    }

    /// <summary>
    /// Delegates to the comparer overload with FSharp.Core's generic equality comparer, so
    /// dictionaries and hash sets get the tag-mixed hash above.
    /// </summary>
    public sealed override Int32 GetHashCode() { return GetHashCode(Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer); }

    /// <summary>
    /// True only when the tags match and the payloads match. Free equals Free because tag 0 hits no
    /// case and returns true. Version goes through comp, CommandLine through the restriction's
    /// comparer-taking Equals, and dates through DateTime.Equals, which ignores comp and compares
    /// ticks.
    /// </summary>
    public Boolean Equals(LicenseDetails obj, IEqualityComparer comp)
    {
      if (this != null) {
        if (obj != null) {
          var c1 = CaseTag;
          var c2 = obj.CaseTag;
          if (c1 == c2) {
            switch (Tag) {
              case 1:
                var l = (Plus)this;
                var r = (Plus)obj;
                return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Version>(comp, l.Version, r.Version);
              case 2:
                var l_1 = (Professional)this;
                var r_1 = (Professional)obj;
                return DateTime.Equals(l_1.ProfessionalExpiry, r_1.ProfessionalExpiry);
              case 3:
                var l_2 = (CommandLine)this;
                var r_2 = (CommandLine)obj;
                var l_3 = l_2.Restriction;
                var r_3 = r_2.Restriction;
                return l_3.Equals((CommandLineWorkerRestriction)r_3, comp);
              case 4:
                var l_4 = (ServerEnterprise)this;
                var r_4 = (ServerEnterprise)obj;
                return DateTime.Equals(l_4.EnterpriseExpiry, r_4.EnterpriseExpiry);
              case 5:
                var l_5 = (ServerForTeams)this;
                var r_5 = (ServerForTeams)obj;
                return DateTime.Equals(l_5.TeamsExpiry, r_5.TeamsExpiry);
              case 6:
                var l_6 = (ServerBasic)this;
                var r_6 = (ServerBasic)obj;
                return DateTime.Equals(l_6.BasicExpiry, r_6.BasicExpiry);
              case 7:
                return DateTime.Equals(((ServerStarter)this).StarterExpiry, ((ServerStarter)obj).StarterExpiry);
            }
            return true;
          }
          return false;
        }
        return false;
      }
      return obj == null;
    }

    /// <summary>
    /// Anything that is not a LicenseDetails, null included, gives false rather than an exception.
    /// </summary>
    public Boolean Equals(Object obj, IEqualityComparer comp)
    {
      var y = obj as LicenseDetails;
      return y == null ? false : Equals(y, comp);
    }

    #endregion

    /// <summary>
    /// Returns the expiry for dated cases. It returns null, which FSharpOption uses for None, for
    /// Free, for Plus and for a CommandLine whose restriction is not the ExpirtationDate case. For
    /// example, NewServerBasic(d) gives Some d, while NewPlus(v) gives None.
    /// </summary>
    internal FSharpOption<DateTime> GetExpirationDate()
    {
      // The case labels are not in tag order, but each maps to its own subclass, so the order of
      // the labels has no effect.
      switch (Tag) {
        default:
          return null;
        case 3:
          var l = (CommandLine)this;
          var l_1 = l.Restriction;
          // A type test on the restriction picks the dated case. Any other restriction case leaves
          // the CommandLine without an expiry.
          if (l_1 is CommandLineWorkerRestriction.ExpirtationDate) {
            var l_2 = (CommandLineWorkerRestriction.ExpirtationDate)l_1;
            return FSharpOption<DateTime>.Some(l_2.date);
          }
          return null;
        case 5:
          var l_3 = (ServerForTeams)this;
          return FSharpOption<DateTime>.Some(l_3.TeamsExpiry);
        case 4:
          var l_4 = (ServerEnterprise)this;
          return FSharpOption<DateTime>.Some(l_4.EnterpriseExpiry);
        case 6:
          var l_5 = (ServerBasic)this;
          return FSharpOption<DateTime>.Some(l_5.BasicExpiry);
        case 7:
          return FSharpOption<DateTime>.Some(((ServerStarter)this).StarterExpiry);
        case 2:
          var l_6 = (Professional)this;
          return FSharpOption<DateTime>.Some(l_6.ProfessionalExpiry);
      }
    }

    #region System.IEquatable<LicenseDetails> Members

    /// <summary>
    /// Follows the same rules as the comparer overload but takes no comparer. Version uses
    /// FSharp.Core's generic equality, the restriction uses its own Equals, and dates use
    /// DateTime.Equals.
    /// </summary>
    public Boolean Equals(LicenseDetails obj)
    {
      if (this != null) {
        if (obj != null) {
          var c1 = CaseTag;
          var c2 = obj.CaseTag;
          if (c1 == c2) {
            switch (Tag) {
              case 1:
                var l = (Plus)this;
                var r = (Plus)obj;
                return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Version>(l.Version, r.Version);
              case 2:
                var l_1 = (Professional)this;
                var r_1 = (Professional)obj;
                return DateTime.Equals(l_1.ProfessionalExpiry, r_1.ProfessionalExpiry);
              case 3:
                var l_2 = (CommandLine)this;
                var r_2 = (CommandLine)obj;
                return l_2.Restriction.Equals(r_2.Restriction);
              case 4:
                var l_3 = (ServerEnterprise)this;
                var r_3 = (ServerEnterprise)obj;
                return DateTime.Equals(l_3.EnterpriseExpiry, r_3.EnterpriseExpiry);
              case 5:
                var l_4 = (ServerForTeams)this;
                var r_4 = (ServerForTeams)obj;
                return DateTime.Equals(l_4.TeamsExpiry, r_4.TeamsExpiry);
              case 6:
                var l_5 = (ServerBasic)this;
                var r_5 = (ServerBasic)obj;
                return DateTime.Equals(l_5.BasicExpiry, r_5.BasicExpiry);
              case 7:
                return DateTime.Equals(((ServerStarter)this).StarterExpiry, ((ServerStarter)obj).StarterExpiry);
            }
            return true;
          }
          return false;
        }
        return false;
      }
      return obj == null;
    }

    /// <summary>
    /// Sealed, so subclasses cannot change equality. Null and other types give false.
    /// </summary>
    public sealed override Boolean Equals(Object obj)
    {
      var y = obj as LicenseDetails;
      return y == null ? false : Equals(y);
    }

    #endregion

    /// <summary>
    /// Case 3. Its payload is held in Restriction and read publicly through Item.
    /// </summary>
    [DebuggerTypeProxy(typeof(CommandLineDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [Serializable]
    [SpecialName]
    public class CommandLine : LicenseDetails
    {
      /// <summary>
      /// Set only by the constructor. The comparison, equality, hash and GetExpirationDate switches
      /// read it after a tag check.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly CommandLineWorkerRestriction Restriction;
      [DebuggerNonUserCode]
      internal CommandLine(CommandLineWorkerRestriction v) : base(3) { Restriction = v; }

      /// <summary>
      /// Public read-only access to the payload. Every case class exposes its single value under
      /// the name Item.
      /// </summary>
      [DebuggerNonUserCode]
      [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
      public CommandLineWorkerRestriction Item { [DebuggerNonUserCode] get { return Restriction; } }
    }

    /// <summary>
    /// Case 1, holding the Version that decides equality and order between Plus values.
    /// </summary>
    [DebuggerTypeProxy(typeof(PlusDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [Serializable]
    [SpecialName]
    public class Plus : LicenseDetails
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly System.Version Version;
      [DebuggerNonUserCode]
      internal Plus(System.Version v) : base(1) { Version = v; }

      [DebuggerNonUserCode]
      [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
      public System.Version Item { [DebuggerNonUserCode] get { return Version; } }
    }

    /// <summary>
    /// Case 2, holding its expiry in ProfessionalExpiry.
    /// </summary>
    [DebuggerTypeProxy(typeof(ProfessionalDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [Serializable]
    [SpecialName]
    public class Professional : LicenseDetails
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly DateTime ProfessionalExpiry;
      [DebuggerNonUserCode]
      internal Professional(DateTime v) : base(2) { ProfessionalExpiry = v; }

      [DebuggerNonUserCode]
      [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
      public DateTime Item { [DebuggerNonUserCode] get { return ProfessionalExpiry; } }
    }

    /// <summary>
    /// Case 6, holding its expiry in BasicExpiry.
    /// </summary>
    [DebuggerTypeProxy(typeof(ServerBasicDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [Serializable]
    [SpecialName]
    public class ServerBasic : LicenseDetails
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly DateTime BasicExpiry;
      [DebuggerNonUserCode]
      internal ServerBasic(DateTime v) : base(6) { BasicExpiry = v; }

      [DebuggerNonUserCode]
      [CompilationMapping(SourceConstructFlags.Field, 6, 0)]
      public DateTime Item { [DebuggerNonUserCode] get { return BasicExpiry; } }
    }

    /// <summary>
    /// Case 4, holding its expiry in EnterpriseExpiry.
    /// </summary>
    [DebuggerTypeProxy(typeof(ServerEnterpriseDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [Serializable]
    [SpecialName]
    public class ServerEnterprise : LicenseDetails
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly DateTime EnterpriseExpiry;
      [DebuggerNonUserCode]
      internal ServerEnterprise(DateTime v) : base(4) { EnterpriseExpiry = v; }

      [DebuggerNonUserCode]
      [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
      public DateTime Item { [DebuggerNonUserCode] get { return EnterpriseExpiry; } }
    }

    /// <summary>
    /// Case 5, holding its expiry in TeamsExpiry.
    /// </summary>
    [DebuggerTypeProxy(typeof(ServerForTeamsDebugView))]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [Serializable]
    [SpecialName]
    public class ServerForTeams : LicenseDetails
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly DateTime TeamsExpiry;
      [DebuggerNonUserCode]
      internal ServerForTeams(DateTime v) : base(5) { TeamsExpiry = v; }

      [DebuggerNonUserCode]
      [CompilationMapping(SourceConstructFlags.Field, 5, 0)]
      public DateTime Item { [DebuggerNonUserCode] get { return TeamsExpiry; } }
    }

    /// <summary>
    /// Case 7, built by NewServerStarter. Like the other server editions, it carries only an expiry
    /// date.
    /// </summary>
    [Serializable]
    [SpecialName]
    public class ServerStarter : LicenseDetails
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly DateTime StarterExpiry;
      [DebuggerNonUserCode]
      internal ServerStarter(DateTime v) : base(7) { StarterExpiry = v; }

      [DebuggerNonUserCode]
      [CompilationMapping(SourceConstructFlags.Field, 7, 0)]
      public DateTime Item { [DebuggerNonUserCode] get { return StarterExpiry; } }
    }

    /// <summary>
    /// Created once during type initialisation and returned by Free. Equality does not depend on
    /// this shared reference, because Free values are compared by tag.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly LicenseDetails FreeInstance = new LicenseDetails(0);

    /// <summary>
    /// Each debug view wraps one case instance and is named in that case's DebuggerTypeProxy
    /// attribute, so the debugger shows the view in place of the raw object. The wrapped Value
    /// field is itself hidden from browsing.
    /// </summary>
    [SpecialName]
    internal sealed class ServerEnterpriseDebugView
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal ServerEnterprise Value;
      [DebuggerNonUserCode]
      public ServerEnterpriseDebugView(ServerEnterprise v) { Value = v; }
    }

    [SpecialName]
    internal sealed class PlusDebugView
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal Plus Value;
      [DebuggerNonUserCode]
      public PlusDebugView(Plus v) { Value = v; }
    }

    [SpecialName]
    internal sealed class CommandLineDebugView
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal CommandLine Value;
      [DebuggerNonUserCode]
      public CommandLineDebugView(CommandLine v) { Value = v; }
    }

    [SpecialName]
    internal sealed class ProfessionalDebugView
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal Professional Value;
      [DebuggerNonUserCode]
      public ProfessionalDebugView(Professional v) { Value = v; }
    }

    [SpecialName]
    internal sealed class ServerBasicDebugView
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal ServerBasic Value;
      [DebuggerNonUserCode]
      public ServerBasicDebugView(ServerBasic v) { Value = v; }
    }

    [SpecialName]
    internal sealed class ServerForTeamsDebugView
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal ServerForTeams Value;
      [DebuggerNonUserCode]
      public ServerForTeamsDebugView(ServerForTeams v) { Value = v; }
    }
  }
}
