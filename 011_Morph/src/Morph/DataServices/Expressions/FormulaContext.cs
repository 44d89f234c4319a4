/*
 * Holds the immutable set of values a formula evaluation runs against: a project, a stack of
 * module locations, named parameter cells, an optional dataset of field infos, the calling module
 * with an optional table and block, and an optional user identity. The constructor stores the
 * eight values and read-only properties expose them, so a different context means building a new
 * instance. Equality, hashing and ordering are structural over those values, so instances can be
 * map keys or be compared directly. Ordering settles on project, call stack and parameters here
 * and hands any remaining tie to FormulaContextComparer.
 */
using System;
using Microsoft.FSharp.Core;

namespace Morph.DataServices.Expressions
{
  /// <summary>
  /// Marked as an F# record type, which lets F# code construct it, pattern-match it and compare it
  /// structurally; the five interfaces supply typed, structural and non-generic forms of equality
  /// and ordering.
  /// </summary>
  [Serializable]
  [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.RecordType)]
  public sealed class FormulaContext : global::System.IEquatable<FormulaContext>, global::System.Collections.IStructuralEquatable, global::System.IComparable<FormulaContext>, global::System.IComparable, global::System.Collections.IStructuralComparable
  {
    /// <summary>
    /// Project the formula is evaluated within; it is checked first in equality and ordering and
    /// folded in last when hashing.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal Morph.FSContracts.Types.Project contextProject;

    /// <summary>
    /// Stack of module locations; F# list equality goes element by element, so two stacks of
    /// different depth are never equal.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::Microsoft.FSharp.Collections.FSharpList<Morph.DataServices.Expressions.ModuleLocation> contextCallStack;

    /// <summary>
    /// Parameters by name; a key mapped to None (null at runtime) is present without a cell, and
    /// equality treats that as different from the key being absent.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::Microsoft.FSharp.Collections.FSharpMap<string, global::Microsoft.FSharp.Core.FSharpOption<Morph.FSContracts.Cell>> contextParameters;

    /// <summary>
    /// Optional field information by name; for equality, None and Some of an empty map are
    /// different values.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal FSharpOption<global::Microsoft.FSharp.Collections.FSharpMap<string, FormulaFieldInfo>> contextDataset;

    /// <summary>
    /// The only field held as a plain string rather than an option, so it may be null; hashing and
    /// both Equals overloads handle it with string's own methods instead of the supplied comparer.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal string contextCallerModule;

    /// <summary>
    /// Optional table of the caller; None and Some of any string are never equal.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::Microsoft.FSharp.Core.FSharpOption<string> contextCallerTable;

    /// <summary>
    /// Optional block of the caller, compared and hashed the same way as the table.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::Microsoft.FSharp.Core.FSharpOption<string> contextCallerBlock;

    /// <summary>
    /// Optional user identity; it takes part in equality and hashing like the other fields, so
    /// contexts that differ only by user are distinct keys.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal global::Microsoft.FSharp.Core.FSharpOption<string> contextUserIdentity;

    /// <summary>
    /// Stores the arguments as given, with no checks; F# lists and maps are immutable, so a caller
    /// holding the same list or map cannot change this context afterwards.
    /// </summary>
    public FormulaContext(global::Morph.FSContracts.Types.Project project, global::Microsoft.FSharp.Collections.FSharpList<Morph.DataServices.Expressions.ModuleLocation> callStack, global::Microsoft.FSharp.Collections.FSharpMap<string, global::Microsoft.FSharp.Core.FSharpOption<Morph.FSContracts.Cell>> parameters, global::Microsoft.FSharp.Core.FSharpOption<global::Microsoft.FSharp.Collections.FSharpMap<string, FormulaFieldInfo>> dataset, string callerModule, global::Microsoft.FSharp.Core.FSharpOption<string> callerTable, global::Microsoft.FSharp.Core.FSharpOption<string> callerBlock, global::Microsoft.FSharp.Core.FSharpOption<string> userIdentity)
    {
      contextProject = project;
      contextCallStack = callStack;
      contextParameters = parameters;
      contextDataset = dataset;
      contextCallerModule = callerModule;
      contextCallerTable = callerTable;
      contextCallerBlock = callerBlock;
      contextUserIdentity = userIdentity;
    }

    /// <summary>
    /// The index in CompilationMapping gives each property's position in the record, 0 through 7,
    /// which F# reflection uses to order the fields; it must stay in step with the constructor's
    /// parameter order.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0)]
    public  global::Morph.FSContracts.Types.Project Project
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return contextProject;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1)]
    public  global::Microsoft.FSharp.Collections.FSharpList<Morph.DataServices.Expressions.ModuleLocation> CallStack
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return contextCallStack;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2)]
    public  global::Microsoft.FSharp.Collections.FSharpMap<string, global::Microsoft.FSharp.Core.FSharpOption<Morph.FSContracts.Cell>> Parameters
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return contextParameters;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3)]
    public  FSharpOption<global::Microsoft.FSharp.Collections.FSharpMap<string, FormulaFieldInfo>> Dataset
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return contextDataset;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4)]
    public  string CallerModule
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return contextCallerModule;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5)]
    public  global::Microsoft.FSharp.Core.FSharpOption<string> CallerTable
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return contextCallerTable;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6)]
    public  global::Microsoft.FSharp.Core.FSharpOption<string> CallerBlock
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return contextCallerBlock;
      }
    }

    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 7)]
    public  FSharpOption<string> UserIdentity
    {
      [global::System.Diagnostics.DebuggerNonUserCode]
      get
      {
        return contextUserIdentity;
      }
    }

    /// <summary>
    /// The text comes from F# printf formatting applied to the whole record, with the format string
    /// taken from FormatStringSource rather than written here.
    /// </summary>
    public override string ToString()
    {
      return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<FormulaContext, string>>(new global::Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<FormulaContext, string>, Unit, string, string, FormulaContext>(FormatStringSource.awh(-1288353767))).Invoke(this);
    }

    /// <summary>
    /// Orders by project, then call stack, then parameters, returning the first non-zero result.
    /// Only when all three tie does FormulaContextComparer.Compare decide, with null as its last
    /// argument. A null argument makes this instance rank higher (result 1). Example: two contexts
    /// with the same project whose stacks differ return the call-stack result, and the parameters
    /// are never compared.
    /// </summary>
    public int CompareTo(FormulaContext obj)
    {
      if (this == null)
        return obj != null ? -1 : 0;
      if (obj == null)
        return 1;    
      // Nested values are compared with GenericComparer here, whereas the IComparer overload
      // passes the caller's comparer through the same steps.
      int num1 = this.contextProject.CompareTo(obj.contextProject, LanguagePrimitives.GenericComparer);
      if (num1 < 0)
        return num1;
      if (num1 > 0)
        return num1;
      int num2 = this.contextCallStack.CompareTo(obj.contextCallStack, LanguagePrimitives.GenericComparer);
      if (num2 < 0)
        return num2;
      if (num2 > 0)
        return num2;
      // Maps go through F# generic comparison rather than a CompareTo method of their own.
      int num3 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpMap<string, FSharpOption<Morph.FSContracts.Cell>>>(LanguagePrimitives.GenericComparer, this.contextParameters, obj.contextParameters);
      if (num3 < 0)
        return num3;
      return num3 > 0 ? num3 : FormulaContextComparer.Compare(this, obj, null);
    }

    /// <summary>
    /// An argument of another type becomes null through the as-cast, so it is ranked below this
    /// instance (result 1) instead of raising.
    /// </summary>
    public int CompareTo(object obj)
    {
      return this.CompareTo(obj as FormulaContext);
    }

    /// <summary>
    /// Follows the same order as the typed overload, but each nested comparison uses comp and the
    /// final tie-break goes to FormulaContextComparer.CompareWithComparer; an argument of another
    /// type again yields 1.
    /// </summary>
    public int CompareTo(object obj, global::System.Collections.IComparer comp)
    {
      FormulaContext obj1 = obj as FormulaContext;
      if (this == null)
        return obj1 != null ? -1 : 0;
      if (obj1 == null)
        return 1;
      int num1 = this.contextProject.CompareTo(obj1.contextProject, comp);
      if (num1 < 0)
        return num1;
      if (num1 > 0)
        return num1;
      int num2 = this.contextCallStack.CompareTo(obj1.contextCallStack, comp);
      if (num2 < 0)
        return num2;
      if (num2 > 0)
        return num2;
      int num3 = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpMap<string, FSharpOption<Morph.FSContracts.Cell>>>(comp, this.contextParameters, obj1.contextParameters);
      if (num3 < 0)
        return num3;
      return num3 > 0 ? num3 : FormulaContextComparer.CompareWithComparer(comp, this, obj1, null);
    }

    /// <summary>
    /// Folds the eight fields into one int, starting from 0 and going from UserIdentity back to
    /// Project. Each step adds the field's hash and the shifted running hash, (hash &lt;&lt; 6) +
    /// (hash &gt;&gt; 2), to -1640531527. Example: with hash at 0 and a UserIdentity hash of 5, the
    /// first step gives -1640531527 + 5 + 0 = -1640531522, which is then shifted and added to the
    /// CallerBlock hash. For the same comparer, contexts that are equal feed in equal field hashes
    /// and so get equal results.
    /// </summary>
    public int GetHashCode(global::System.Collections.IEqualityComparer comp)
    {
      if (this == null)
        return 0;
      int hash = 0;
      hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, this.contextUserIdentity) + ((hash << 6) + (hash >> 2)));
      hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, this.contextCallerBlock) + ((hash << 6) + (hash >> 2)));
      hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, this.contextCallerTable) + ((hash << 6) + (hash >> 2)));
      // The null test keeps a missing module name from throwing, and a null name adds 0.
      hash = -1640531527 + ((this.contextCallerModule == null ? 0 : this.contextCallerModule.GetHashCode()) + ((hash << 6) + (hash >> 2)));
      hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<global::Microsoft.FSharp.Collections.FSharpMap<string, FormulaFieldInfo>>>(comp, this.contextDataset) + ((hash << 6) + (hash >> 2)));
      hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpMap<string, FSharpOption<Morph.FSContracts.Cell>>>(comp, this.contextParameters) + ((hash << 6) + (hash >> 2)));
      hash = -1640531527 + (this.contextCallStack.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
      hash = -1640531527 + (this.contextProject.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
      return hash;
    }

    /// <summary>
    /// Uses F#'s generic equality comparer, so the parameterless hash agrees with the structural
    /// hash that F# code requests.
    /// </summary>
    public  sealed override int GetHashCode()
    {
      return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Checks the fields in declaration order and stops at the first mismatch; a null obj is
    /// unequal, and the caller's comparer is applied to every field except CallerModule.
    /// </summary>
    public bool Equals(FormulaContext obj, global::System.Collections.IEqualityComparer comp)
    {
      if (this == null)
        return obj == null;
      if (obj == null)
        return false;
      if (!this.contextProject.Equals(obj.contextProject, comp))
        return false;
      if (!this.contextCallStack.Equals(obj.contextCallStack, comp))
        return false;
      if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<global::Microsoft.FSharp.Collections.FSharpMap<string, FSharpOption<Morph.FSContracts.Cell>>>(comp, this.contextParameters, obj.contextParameters))
        return false;
      if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<global::Microsoft.FSharp.Collections.FSharpMap<string, FormulaFieldInfo>>>(comp, this.contextDataset, obj.contextDataset))
        return false;
      // Uses ordinal string equality whatever comp is, which matches the plain GetHashCode used
      // for this field.
      if (!string.Equals(this.contextCallerModule, obj.contextCallerModule))
        return false;
      if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, this.contextCallerTable, obj.contextCallerTable))
        return false;
      if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, this.contextCallerBlock, obj.contextCallerBlock))
        return false;
      return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<FSharpOption<string>>(comp, this.contextUserIdentity, obj.contextUserIdentity);
    }

    /// <summary>
    /// Anything that is not a FormulaContext, including null, is unequal.
    /// </summary>
    public bool Equals(object obj, global::System.Collections.IEqualityComparer comp)
    {
      var local = obj as FormulaContext;
      return local == null ? false : this.Equals(local, comp);
    }

    /// <summary>
    /// Checks the same fields in the same order as the comparer overload, but each nested check
    /// uses F#'s equivalence-relation equality, under which a floating-point NaN equals itself.
    /// </summary>
    public bool Equals(FormulaContext obj)
    {
      if (this == null)
        return obj == null;
      // The conditions are short-circuited ors, so evaluation stops at the first field that
      // differs and later fields are not compared.
      if (obj == null || !this.contextProject.Equals(obj.contextProject) || (!LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Microsoft.FSharp.Collections.FSharpList<Morph.DataServices.Expressions.ModuleLocation>>(this.contextCallStack, obj.contextCallStack) || !LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<global::Microsoft.FSharp.Collections.FSharpMap<string, FSharpOption<Morph.FSContracts.Cell>>>(this.contextParameters, obj.contextParameters)) || (!LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<global::Microsoft.FSharp.Collections.FSharpMap<string, FormulaFieldInfo>>>(this.contextDataset, obj.contextDataset) || !string.Equals(this.contextCallerModule, obj.contextCallerModule) || (!LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(this.contextCallerTable, obj.contextCallerTable) || !LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(this.contextCallerBlock, obj.contextCallerBlock))))
        return false;
      return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<string>>(this.contextUserIdentity, obj.contextUserIdentity);
    }

    /// <summary>
    /// A null or differently typed argument is unequal; otherwise the call goes to the typed Equals
    /// and its equivalence-relation checks.
    /// </summary>
    public  sealed override bool Equals(object obj)
    {
      var local = obj as FormulaContext;
      return local == null ? false : this.Equals(local);
    }
  }
}
