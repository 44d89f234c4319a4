/*
 * Evaluates a model's parameters, collects their errors and warnings, checks their validation
 * rules and works out which parameters depend on which. EvaluateWithInfos clears every parameter's
 * Result and evaluates plain parameters one by one through EvaluateParameter. It then evaluates
 * calculated parameters together with their dependencies, merges duplicate infos per parameter
 * and, only when no evaluation error occurred, runs each parameter's validation rules.
 * EvaluatedParameterInfo records carry the outcome for each parameter, and Evaluate flattens them
 * into error and warning arrays. Separately, BuildDependencyMap links each parameter to the
 * calculated parameters whose formulas use it, and CollectDependentParameters follows those links
 * transitively.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Morph;

namespace Morph.Engine
{
  public static partial class Parameters
  {
    #region formatting

    /// <summary>
    /// Builds an F# format object from the format string at run time and applies it to one
    /// argument. The type parameter sets the function shape the format is parsed into, so each
    /// specifier such as %s or %+A must suit the argument passed.
    /// </summary>
    static string Sprintf<T1>(string format, T1 arg1)
    {
      return PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<T1, string>, Unit, string, string>(format)).Invoke(arg1);
    }

    /// <summary>
    /// Two-argument form: InvokeFast applies the curried formatter to both arguments in one call
    /// instead of invoking it twice.
    /// </summary>
    static string Sprintf<T1, T2>(string format, T1 arg1, T2 arg2)
    {
      return FSharpFunc<T1, T2>.InvokeFast(
        PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<T1, FSharpFunc<T2, string>>, Unit, string, string>(format)),
        arg1, arg2);
    }

    /// <summary>
    /// Three-argument form, used for messages that combine a name, an index and a reason;
    /// InvokeFast applies the curried formatter to all three arguments.
    /// </summary>
    static string Sprintf<T1, T2, T3>(string format, T1 arg1, T2 arg2, T3 arg3)
    {
      return FSharpFunc<T1, T2>.InvokeFast(
        PrintfModule.PrintFormatToStringThen(new PrintfFormat<FSharpFunc<T1, FSharpFunc<T2, FSharpFunc<T3, string>>>, Unit, string, string>(format)),
        arg1, arg2, arg3);
    }

    #endregion
    #region evaluation of parameters

    /// <summary>
    /// Evaluates one plain parameter in place. Returns None (null) on success, or Some of the
    /// formatted message and the raw runtime message on failure; EvaluateParameterArray turns that
    /// pair into a ParameterError.
    /// </summary>
    internal static FSharpOption<Tuple<string, string>> EvaluateParameter(Morph.CSContracts.Parameters.ParameterBase p)
    {
      // An override wins over evaluation: it becomes the Result and any earlier Error is cleared,
      // without Evaluate being called at all.
      if (p.ResultOverride != null)
      {
        p.Result = p.ResultOverride;
        p.Error = null;
        return null;
      }

      switch (p)
      {
        case Morph.CSContracts.Parameters.IParameterCanBeEvaluated pce:
          // On success the value is wrapped as Some and stored with Error cleared, so after a
          // normal return Result and Error never both hold a value.
          var evaluationResult = pce.Evaluate();
          if (!evaluationResult.IsError)
          {
            p.Result = FSharpOption<Morph.FSContracts.Cell>.Some(evaluationResult.ResultValue);
            p.Error = null;
            return null;
          }

          var runtimeEvent = evaluationResult.ErrorValue;
          // The formatted text names the parameter and embeds the event message; the raw message
          // is also returned on its own as the second tuple item.
          string errType = Sprintf("Could not evaluate %s. Error type and reason: %s", p.Name, runtimeEvent.Message);

          p.Error = FSharpOption<CSContracts.Errors.Error>.Some(new CSContracts.Errors.Error(errType));
          // Result is cleared on failure, so a failed parameter carries only its Error.
          p.Result = null;

          return FSharpOption<Tuple<string, string>>.Some(new Tuple<string, string>(errType, runtimeEvent.Message));

        // A parameter that has no override and does not implement IParameterCanBeEvaluated reaches
        // Helper.systemfail; its Result and Error are left untouched on this path.
        default: return Morph.FSContracts.Helper.systemfail<FSharpOption<Tuple<string, string>>>("Trying to evaluate a parameter, `{}`, that is yet not evaluatable");
      }
    }

    /// <summary>
    /// Matches names by ordinal, case-sensitive comparison; an empty sequence gives false.
    /// </summary>
    internal static bool HasParameterNamed(IEnumerable<Morph.CSContracts.Parameters.ParameterBase> refParams, string parameterName)
    {
      return refParams.Any(p => string.Equals(p.Name, parameterName));
    }

    /// <summary>
    /// Turns the names in acc into reference messages for parameter p and drops names that need
    /// none. A name absent from refParams yields a not-yet-listed message. A name found in both
    /// refParams and calculatedParams yields a self-reference message when it equals p.Name, and a
    /// circular-reference message otherwise. Any other name is dropped. Example: refParams {A, B},
    /// calculatedParams {A}, p = A and acc [A, C, B] give [self-reference for A, not-yet-listed for
    /// C], in acc's order. Only chain's emptiness is read.
    /// </summary>
    internal static FSharpList<string> ChooseRuleMessages<T>(IEnumerable<Morph.CSContracts.Parameters.ParameterBase> refParams,
      IEnumerable<Morph.CSContracts.Parameters.ParameterBase> calculatedParams, Morph.CSContracts.Parameters.ParameterBase p, FSharpList<string> acc, FSharpList<T> chain)
    {
      FSharpList<string> result = ListModule.Choose(FSharpFunc<string, FSharpOption<string>>.FromConverter(parameterName =>
      {
        if (!HasParameterNamed(refParams, parameterName))
        {
          return FSharpOption<string>.Some(Sprintf(
            "Trying to referece a parameter (%s) from a parameter (%s) that is not yet in the parameters list. This reference will be ignored.",
            parameterName,
            p.Name));
        }

        if (HasParameterNamed(calculatedParams, parameterName))
        {
          if (string.Equals(p.Name, parameterName))
          {
            return FSharpOption<string>.Some(Sprintf("Self reference is not allowed. Parameter being self-referenced: %s", p.Name));
          }

          return FSharpOption<string>.Some(Sprintf(
            "Referenced-Refering circular reference. Referenced (%s) is being evaluated by the parametr (%s) refering to it.",
            p.Name,
            parameterName));
        }

        return null;
      }), acc);

      // TailOrNull is null only for the empty F# list, so an empty chain returns the messages as
      // they are. Any non-empty chain, even one of a single element, gets one extra looked-up
      // message about p placed first.
      if (chain.TailOrNull == null)
      {
        return result;
      }

      return FSharpList<string>.Cons(Sprintf(StringLookup.LookupString(-1667717252), p.Name), result);
    }

    /// <summary>
    /// Returns the parameter, field and nested-formula names a formula uses, in that tuple order.
    /// Each comes from an F# set, so every list is sorted ascending and holds no duplicates.
    /// </summary>
    internal static Tuple<FSharpList<string>, FSharpList<string>, FSharpList<string>> GetFormulaDependencies(Model model, string formula)
    {
      Morph.DataServices.Expressions.FormulaMetaInfo metaInfo = Morph.Engine.Expressions.Formula.getMetaInfoForRootFormula(null, model, formula);
      return new Tuple<FSharpList<string>, FSharpList<string>, FSharpList<string>>(
        SetModule.ToList(metaInfo.Parameters),
        SetModule.ToList(metaInfo.Fields),
        SetModule.ToList(metaInfo.NestedFormulas));
    }

    /// <summary>
    /// Merges infos that share a parameter (by F# generic equality of the key) into one info each,
    /// keeping the order in which the parameters first appear. Warnings in a group are concatenated
    /// and deduplicated. Errors are concatenated and deduplicated by Message, keeping the first
    /// error with each message. The validation error is reset to None, so this must run before
    /// AttachValidationErrors. Example: two infos for A with warnings [w1] and [w1, w2], each with
    /// one error whose message is m, merge into one info with warnings [w1, w2] and a single error
    /// m.
    /// </summary>
    internal static EvaluatedParameterInfo[] GroupAndDistinctEvaluated(EvaluatedParameterInfo[] infos)
    {
      Tuple<Morph.CSContracts.Parameters.ParameterBase, EvaluatedParameterInfo[]>[] groups = ArrayModule.GroupBy(
        FSharpFunc<EvaluatedParameterInfo, Morph.CSContracts.Parameters.ParameterBase>.FromConverter(info => info.parameter), infos);

      EvaluatedParameterInfo[] array = new EvaluatedParameterInfo[groups.Length];
      for (int i = 0; i < array.Length; i = i + 1)
      {
        Morph.CSContracts.Parameters.ParameterBase parameter = groups[i].Item1;
        EvaluatedParameterInfo[] group = groups[i].Item2;
        string[] warnings = ArrayModule.Distinct(ArrayModule.Collect(
          FSharpFunc<EvaluatedParameterInfo, string[]>.FromConverter(info => info.warnings), group));
        CSContracts.Errors.ParameterError[] errors = ArrayModule.DistinctBy(
          FSharpFunc<CSContracts.Errors.ParameterError, string>.FromConverter(error => error.Message),
          ArrayModule.Collect(FSharpFunc<EvaluatedParameterInfo, CSContracts.Errors.ParameterError[]>.FromConverter(info => info.evaluationErrors), group));
        array[i] = new EvaluatedParameterInfo(parameter, warnings, errors, null);
      }

      return array;
    }

    /// <summary>
    /// Evaluates calculated parameter p after its dependencies and returns infos for p and for
    /// whatever EvaluateParameterDependencies reports, with p's info first. evaluatedParameters is
    /// passed on unchanged; EvaluateParameterList starts it as the one-element list [p].
    /// </summary>
    internal static FSharpList<EvaluatedParameterInfo> EvaluateParameterWithDependencies(IEnumerable<Morph.CSContracts.Parameters.ParameterBase> parameters,
      Model model, Morph.CSContracts.Parameters.ParameterBase p, FSharpList<Morph.CSContracts.Parameters.ParameterBase> evaluatedParameters)
    {
      try
      {
        FSharpList<EvaluatedParameterInfo> dependencyInfos = EvaluateParameterDependencies(parameters, model, evaluatedParameters, p, p.Value);
        // When any dependency failed, p is not executed. It gets an info with no warnings and no
        // errors, so the failure is reported only on the dependency, and p's Result stays as it
        // was.
        if (dependencyInfos.Any(info => info.HasEvaluationError))
        {
          return FSharpList<EvaluatedParameterInfo>.Cons(
            new EvaluatedParameterInfo(p, Array.Empty<string>(), Array.Empty<CSContracts.Errors.ParameterError>(), null),
            dependencyInfos);
        }

        // When p already reports IsEvaluated, no info for p is added and only the dependency infos
        // are returned, so its formula is not executed a second time.
        if (!p.IsEvaluated)
        {
          // The formula text in p.Value is parsed against the model and executed; the resulting
          // cell becomes p's Result, and the parser's warning messages go into p's info.
          var gf = Morph.Engine.Expressions.Formula.parseGlobal(null, model, p.Value);
          Morph.FSContracts.Cell cell = gf.Execute();
          p.Result = FSharpOption<Morph.FSContracts.Cell>.Some(cell);
          return FSharpList<EvaluatedParameterInfo>.Cons(
            new EvaluatedParameterInfo(p, DataServices.Expressions.FormulaModule.getWarningMessages(gf.MetaInfo), Array.Empty<CSContracts.Errors.ParameterError>(), null),
            dependencyInfos);
        }

        return dependencyInfos;
      }
      catch (Exception e)
      {
        // Any exception from the dependencies, parsing or execution replaces the whole outcome.
        // The list then holds only p's info, with one Evaluation-sourced error whose formatted
        // text comes first and raw exception message second; infos already collected for
        // dependencies are dropped.
        CSContracts.Errors.ParameterError[] errors = new CSContracts.Errors.ParameterError[]
        {
          new CSContracts.Errors.ParameterError(
            Sprintf(StringLookup.LookupString(-1667718972), p.Name, e.Message),
            e.Message,
            p.Name,
            CSContracts.Errors.ParameterError.Source.Evaluation),
        };
        return FSharpList<EvaluatedParameterInfo>.Cons(
          new EvaluatedParameterInfo(p, Array.Empty<string>(), errors, null),
          FSharpList<EvaluatedParameterInfo>.Empty);
      }
    }

    /// <summary>
    /// Immutable outcome for one parameter: the parameter, its warning texts, its evaluation errors
    /// and at most one validation error. Equality and hashing are structural over all four fields,
    /// which ListModule.Distinct in EvaluateParameterList relies on to remove repeated infos.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class EvaluatedParameterInfo :
      IEquatable<EvaluatedParameterInfo>,
      IStructuralEquatable
    {
      public EvaluatedParameterInfo(Morph.CSContracts.Parameters.ParameterBase parameter, string[] warnings, CSContracts.Errors.ParameterError[] evaluationErrors, FSharpOption<CSContracts.Errors.ParameterError> validationError)
      {
        this.parameter = parameter;
        this.warnings = warnings;
        this.evaluationErrors = evaluationErrors;
        this.validationError = validationError;
      }

      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly Morph.CSContracts.Parameters.ParameterBase parameter;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly string[] warnings;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly CSContracts.Errors.ParameterError[] evaluationErrors;
      /// <summary>
      /// None (null) means the parameter passed its validation rules or they were not run.
      /// AttachValidationErrors fills it; every other constructor call here passes None.
      /// </summary>
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly FSharpOption<CSContracts.Errors.ParameterError> validationError;

      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public Morph.CSContracts.Parameters.ParameterBase Parameter
      {
        [System.Diagnostics.DebuggerNonUserCode]
        get { return this.parameter; }
      }

      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public string[] Warnings
      {
        [System.Diagnostics.DebuggerNonUserCode]
        get { return this.warnings; }
      }

      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public CSContracts.Errors.ParameterError[] EvaluationErrors
      {
        [System.Diagnostics.DebuggerNonUserCode]
        get { return this.evaluationErrors; }
      }

      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public FSharpOption<CSContracts.Errors.ParameterError> ValidationError
      {
        [System.Diagnostics.DebuggerNonUserCode]
        get { return this.validationError; }
      }

      public override string ToString()
      {
        // %+A prints the record with its field names and values.
        return Sprintf("%+A", this);
      }

      /// <summary>
      /// Folds the field hashes from the last field to the first. Each step adds the new hash to
      /// shifted copies of the running value plus a fixed constant, and the comparer decides how
      /// arrays and options are hashed.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          int num = 0;
          num = -1640531527 + (comp.GetHashCode(this.validationError) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (comp.GetHashCode(this.evaluationErrors) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (comp.GetHashCode(this.warnings) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (comp.GetHashCode(this.parameter) + ((num << 6) + (num >> 2)));
          return num;
        }
        return 0;
      }

      /// <summary>
      /// Uses the F# generic comparer, under which arrays hash by content, which matches the
      /// structural Equals.
      /// </summary>
      public sealed override int GetHashCode()
      {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Compares fields in declaration order and stops at the first unequal one.
      /// </summary>
      public bool Equals(EvaluatedParameterInfo obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (comp.Equals(this.parameter, obj.parameter))
            {
              if (comp.Equals(this.warnings, obj.warnings))
              {
                if (comp.Equals(this.evaluationErrors, obj.evaluationErrors))
                {
                  return comp.Equals(this.validationError, obj.validationError);
                }
                return false;
              }
              return false;
            }
            return false;
          }
          return false;
        }
        return obj == null;
      }

      /// <summary>
      /// Any object that is not an EvaluatedParameterInfo, including null, is unequal.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        EvaluatedParameterInfo evaluatedParameterInfo = obj as EvaluatedParameterInfo;
        if (evaluatedParameterInfo != null)
        {
          return this.Equals(evaluatedParameterInfo, comp);
        }
        return false;
      }

      /// <summary>
      /// True for a non-empty evaluation error array; a validation error does not count.
      /// </summary>
      public bool HasEvaluationError
      {
        get { return !ArrayModule.IsEmpty(this.evaluationErrors); }
      }

      /// <summary>
      /// Evaluation errors take precedence: when there are any, the validation error is not
      /// returned. Otherwise the result is the validation error alone, or an empty array.
      /// </summary>
      public CSContracts.Errors.ParameterError[] GetAllParameterErrors()
      {
        if (ArrayModule.IsEmpty(this.evaluationErrors))
        {
          var fSharpOption = this.validationError;
          if (fSharpOption != null)
          {
            FSharpOption<CSContracts.Errors.ParameterError> fSharpOption2 = fSharpOption;
            return new CSContracts.Errors.ParameterError[]
            {
              fSharpOption2.Value,
            };
          }
          return Array.Empty<CSContracts.Errors.ParameterError>();
        }
        return this.evaluationErrors;
      }

      /// <summary>
      /// The same field-by-field check as the comparer overload, using F# generic equality, so two
      /// infos whose arrays have equal contents are equal.
      /// </summary>
      public bool Equals(EvaluatedParameterInfo obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Morph.CSContracts.Parameters.ParameterBase>(this.parameter, obj.parameter))
            {
              if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<string[]>(this.warnings, obj.warnings))
              {
                if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<CSContracts.Errors.ParameterError[]>(this.evaluationErrors, obj.evaluationErrors))
                {
                  return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<FSharpOption<CSContracts.Errors.ParameterError>>(this.validationError, obj.validationError);
                }
                return false;
              }
              return false;
            }
            return false;
          }
          return false;
        }
        return obj == null;
      }

      public sealed override bool Equals(object obj)
      {
        EvaluatedParameterInfo evaluatedParameterInfo = obj as EvaluatedParameterInfo;
        if (evaluatedParameterInfo != null)
        {
          return this.Equals(evaluatedParameterInfo);
        }
        return false;
      }
    }

    /// <summary>
    /// Public entry point that resets and evaluates every parameter in model and returns one info
    /// per parameter, calculated parameters first, then plain ones.
    /// </summary>
    public static EvaluatedParameterInfo[] EvaluateWithInfos(Model model)
    {
      IEnumerable<Morph.CSContracts.Parameters.ParameterBase> parameters = model.Parameters;
      // Clearing each Result first means values left from an earlier run are not carried into this
      // one.
      foreach (Morph.CSContracts.Parameters.ParameterBase p in parameters)
      {
        p.Result = null;
      }

      // Partition returns the matching items first, so Item1 holds the calculated parameters and
      // Item2 the plain ones.
      parameters = model.Parameters;
      Tuple<FSharpList<Morph.CSContracts.Parameters.ParameterBase>, FSharpList<Morph.CSContracts.Parameters.ParameterBase>> tuple = ListModule.Partition(
        FSharpFunc<Morph.CSContracts.Parameters.ParameterBase, bool>.FromConverter(p => p.IsCalculated),
        SeqModule.ToList(parameters));
      FSharpList<Morph.CSContracts.Parameters.ParameterBase> plainParameters = tuple.Item2;
      FSharpList<Morph.CSContracts.Parameters.ParameterBase> calculatedParameters = tuple.Item1;

      // Plain parameters are evaluated before calculated ones, so their Results are already set
      // when calculated formulas execute.
      EvaluatedParameterInfo[] plainInfos = EvaluateParameterArray(ListModule.ToArray(plainParameters));
      EvaluatedParameterInfo[] calculatedInfos = EvaluateParameterList(model, calculatedParameters);

      // Validation only adds to these infos, and only when none of them carries an evaluation
      // error.
      return AttachValidationErrors(model, ArrayModule.Append(calculatedInfos, plainInfos));
    }

    /// <summary>
    /// Runs EvaluateWithInfos and flattens the outcome. Each info contributes its evaluation
    /// errors, or its validation error when it has none, and every warning text becomes a Warning
    /// located at "Runtime".
    /// </summary>
    public static Tuple<CSContracts.Errors.Error[], CSContracts.Errors.Warning[]> Evaluate(Model model)
    {
      EvaluatedParameterInfo[] evaluations = EvaluateWithInfos(model);
      // ParameterError arrays are read as sequences of Error here, so each ParameterError is
      // reported directly as an Error.
      CSContracts.Errors.Error[] errors = evaluations
        .SelectMany<EvaluatedParameterInfo, CSContracts.Errors.Error>(v => v.GetAllParameterErrors())
        .ToArray();

      CSContracts.Errors.Warning[] warnings = evaluations
        .SelectMany(v => v.Warnings)
        .Select(w => new CSContracts.Errors.Warning(w, CSContracts.Locations.Location.Of("Runtime")))
        .ToArray();

      return new Tuple<CSContracts.Errors.Error[], CSContracts.Errors.Warning[]>(errors, warnings);
    }
    #endregion
    #region dependencies

    /// <summary>
    /// One node of the dependency graph: a parameter and the nodes of the calculated parameters
    /// whose formulas use it. The field is readonly, but the list it holds is mutable, and
    /// RegisterDependencies adds to it after construction.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class ParameterDependency :
      IEquatable<ParameterDependency>,
      IStructuralEquatable
    {
      public ParameterDependency(Morph.CSContracts.Parameters.ParameterBase parameter, List<ParameterDependency> usedIn)
      {
        this.parameter = parameter;
        this.usedIn = usedIn;
      }

      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly Morph.CSContracts.Parameters.ParameterBase parameter;
      [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
      internal readonly List<ParameterDependency> usedIn;

      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public Morph.CSContracts.Parameters.ParameterBase Parameter
      {
        [System.Diagnostics.DebuggerNonUserCode]
        get { return this.parameter; }
      }

      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public List<ParameterDependency> UsedIn
      {
        [System.Diagnostics.DebuggerNonUserCode]
        get { return this.usedIn; }
      }

      public override string ToString()
      {
        return Sprintf("%+A", this);
      }

      /// <summary>
      /// Hashes usedIn and then parameter with the same shift-and-add fold as
      /// EvaluatedParameterInfo.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this != null)
        {
          int num = 0;
          num = -1640531527 + (comp.GetHashCode(this.usedIn) + ((num << 6) + (num >> 2)));
          num = -1640531527 + (comp.GetHashCode(this.parameter) + ((num << 6) + (num >> 2)));
          return num;
        }
        return 0;
      }

      public sealed override int GetHashCode()
      {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Field-by-field comparison; a non-null instance never equals null.
      /// </summary>
      public bool Equals(ParameterDependency obj, IEqualityComparer comp)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (comp.Equals(this.parameter, obj.parameter))
            {
              return comp.Equals(this.usedIn, obj.usedIn);
            }
            return false;
          }
          return false;
        }
        return obj == null;
      }

      public bool Equals(object obj, IEqualityComparer comp)
      {
        ParameterDependency parameterDependency = obj as ParameterDependency;
        if (parameterDependency != null)
        {
          return this.Equals(parameterDependency, comp);
        }
        return false;
      }

      public bool Equals(ParameterDependency obj)
      {
        if (this != null)
        {
          if (obj != null)
          {
            if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Morph.CSContracts.Parameters.ParameterBase>(this.parameter, obj.parameter))
            {
              return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<List<ParameterDependency>>(this.usedIn, obj.usedIn);
            }
            return false;
          }
          return false;
        }
        return obj == null;
      }

      public sealed override bool Equals(object obj)
      {
        ParameterDependency parameterDependency = obj as ParameterDependency;
        if (parameterDependency != null)
        {
          return this.Equals(parameterDependency);
        }
        return false;
      }
    }

    /// <summary>
    /// Adds the edges for one parameter: the node of a calculated param is appended to the usedIn
    /// list of each parameter its formula names, and plain parameters add nothing. Example: if B's
    /// formula reads A and C, B's node is appended to A.usedIn and to C.usedIn.
    /// </summary>
    internal static void RegisterDependencies(Model mspm, FSharpMap<string, ParameterDependency> paramMap, Morph.CSContracts.Parameters.ParameterBase param)
    {
      if (param.IsCalculated)
      {
        try
        {
          var p = MapModule.Find(param.Name, paramMap);
          var fi = Morph.Engine.Expressions.Formula.getMetaInfo(null, mspm, param.Value);
          foreach (string name in fi.Parameters)
          {
            // MapModule.Find throws when a name is not a key of the map. That exception, like one
            // from reading the formula, is swallowed, so edges added before it stay and the rest
            // of this parameter's names are skipped.
            var usedParam = MapModule.Find(name, paramMap);
            usedParam.usedIn.Add(p);
          }
        }
        catch (Exception)
        {
        }
      }
    }

    /// <summary>
    /// Builds the name-to-node map in two passes. Every node is created first, so the second pass
    /// can link to any parameter wherever it sits in model.Parameters.
    /// </summary>
    internal static FSharpMap<string, ParameterDependency> BuildDependencyMap(Model model)
    {
      Morph.CSContracts.Parameters.ParameterBase[] array = SeqModule.ToArray<Morph.CSContracts.Parameters.ParameterBase>(model.Parameters);
      FSharpMap<string, ParameterDependency> paramMap;
      Tuple<string, ParameterDependency>[] t = new Tuple<string, ParameterDependency>[array.Length];
      int j = 0;
      for (; j < t.Length; j = j + 1)
      {
        Morph.CSContracts.Parameters.ParameterBase p = array[j];
        t[j] = new Tuple<string, ParameterDependency>(p.Name, new ParameterDependency(p, new List<ParameterDependency>()));
      }

      // With duplicate names, the map keeps the node of the later parameter, and both passes then
      // resolve that name to the same node.
      paramMap = MapModule.OfArray(t);
      j = 0;
      for (; j < array.Length; j = j + 1)
      {
        RegisterDependencies(model, paramMap, array[j]);
      }

      return paramMap;
    }

    /// <summary>
    /// Returns the name of p plus every name reachable through usedIn, that is, every parameter
    /// that uses p directly or indirectly.
    /// </summary>
    internal static FSharpSet<string> CollectDependentNames(ParameterDependency p)
    {
      return CollectDependentNamesInto(p, SetModule.Empty<string>());
    }

    /// <summary>
    /// Depth-first walk that threads one visited set through all calls; a name already in the set
    /// stops the walk, which ends cycles. Example: A is used in B, B in C and C in A; starting at A
    /// gives {A, B, C}, and the visit back to A from C returns at once.
    /// </summary>
    private static FSharpSet<string> CollectDependentNamesInto(ParameterDependency p, FSharpSet<string> visited)
    {
      if (visited.Contains(p.parameter.Name))
      {
        return visited;
      }

      FSharpSet<string> result = visited.Add(p.parameter.Name);
      foreach (ParameterDependency p2 in p.usedIn)
      {
        result = CollectDependentNamesInto(p2, result);
      }

      return result;
    }

    /// <summary>
    /// For the given names, returns each parameter affected by them, including the named ones
    /// themselves, as one sorted array without duplicates. Names not in the model are skipped, so
    /// an empty or wholly unknown input gives an empty array.
    /// </summary>
    public static string[] CollectDependentParameters(Model model, string[] parameterNames)
    {
      FSharpMap<string, ParameterDependency> mspm = BuildDependencyMap(model);

      // resolve input
      FSharpSet<string>[] choose = ArrayModule.Choose(FSharpFunc<string, FSharpOption<FSharpSet<string>>>.FromConverter(parameterName =>
      {
        FSharpOption<ParameterDependency> found = MapModule.TryFind(parameterName, mspm);
        return found != null ? FSharpOption<FSharpSet<string>>.Some(CollectDependentNames(found.Value)) : null;
      }), parameterNames);
      return SetModule.ToArray(SetModule.UnionMany(choose));
    }
    #endregion

    /// <summary>
    /// Runs the Then part of a rule whose If part was true and returns a message, a hint and
    /// warnings. An Expression Then is parsed and executed, with any exception turned into an Error
    /// cell; a Constant Then becomes a cell from the raw text. Item1 and Item2 are Some on every
    /// return, so whenever validation runs, any rule that reaches this method gives its parameter a
    /// validation error.
    /// </summary>
    internal static Tuple<FSharpOption<string>, FSharpOption<string>, string[]> ApplyThenExpression(int idx, string parameterName, Model mspm, Morph.CSContracts.Actions.Rule rule, string[] conditionWarnings)
    {
      Tuple<Morph.FSContracts.Cell, string[]> tuple;
      switch (rule.Then.Type)
      {
        case Morph.CSContracts.TypifiedExpressionType.Expression:
          try
          {
            var gf = Morph.Engine.Expressions.Formula.parseGlobal(null, mspm, rule.Then.Value);
            tuple = new Tuple<Morph.FSContracts.Cell, string[]>(gf.Execute(), DataServices.Expressions.FormulaModule.getWarningMessages(gf.MetaInfo));
          }
          catch (Exception e)
          {
            tuple = new Tuple<Morph.FSContracts.Cell, string[]>(Morph.FSContracts.Cell.NewError(e.Message), Array.Empty<string>());
          }

          break;
        case Morph.CSContracts.TypifiedExpressionType.Constant:
          tuple = new Tuple<Morph.FSContracts.Cell, string[]>(Morph.FSContracts.Cell.New(rule.Then.Value), Array.Empty<string>());
          break;

        default:
          tuple = Morph.FSContracts.Helper.systemfail<Tuple<Morph.FSContracts.Cell, string[]>>("Unreachable!");
          break;
      }

      Morph.FSContracts.Cell item = tuple.Item1;
      // Warnings from the Then part come first, followed by those from the If part.
      string[] messages = ArrayModule.Append(tuple.Item2, conditionWarnings);

      // An Error cell, whether produced by the formula or by a caught exception, becomes a message
      // naming the one-based rule index and the parameter, with the error text as the hint.
      if (item is Morph.FSContracts.Cell.Error cError)
      {
        var error = cError.Item;
        string value = Sprintf("Error in rule #%d (%s) -- reason : %s", idx, parameterName, error);
        return new Tuple<FSharpOption<string>, FSharpOption<string>, string[]>(FSharpOption<string>.Some(value), FSharpOption<string>.Some(error), messages);
      }

      // Otherwise the cell's content becomes the hint, and the looked-up message is formatted with
      // the parameter name and that content.
      string arg = Sprintf(StringLookup.LookupString(-1667718777), parameterName, item.Content);
      return new Tuple<FSharpOption<string>, FSharpOption<string>, string[]>(FSharpOption<string>.Some(arg), FSharpOption<string>.Some(item.Content), messages);
    }

    /// <summary>
    /// Checks one validation rule for parameterName; idx is the rule's one-based position and is
    /// used only in messages. Returns (None, None, warnings) when the rule passes, and Some message
    /// and hint otherwise.
    /// </summary>
    internal static Tuple<FSharpOption<string>, FSharpOption<string>, string[]> EvaluateRuleCondition(int idx, string parameterName, Model mspm, Morph.CSContracts.Actions.Rule rule)
    {
      try
      {
        var gf = Morph.Engine.Expressions.Formula.parseGlobal(null, mspm, rule.If);
        string[] warnings = DataServices.Expressions.FormulaModule.getWarningMessages(gf.MetaInfo);
        // A condition that does not mention the parameter it validates is rejected before it
        // executes, with a looked-up message and hint.
        if (!SetModule.Contains(parameterName, gf.MetaInfo.Parameters))
        {
          string notReferenced = Sprintf(StringLookup.LookupString(-1667718740), parameterName, idx);
          return new Tuple<FSharpOption<string>, FSharpOption<string>, string[]>(
            FSharpOption<string>.Some(notReferenced), FSharpOption<string>.Some(StringLookup.LookupString(-1667718849)), warnings);
        }

        Morph.FSContracts.Cell cell = gf.Execute();
        // Only a Boolean cell decides the rule: false means the rule passes, and true hands over
        // to ApplyThenExpression together with the condition's warnings.
        if (cell is Morph.FSContracts.Cell.Boolean booleanCell)
        {
          if (!booleanCell.Item)
          {
            return new Tuple<FSharpOption<string>, FSharpOption<string>, string[]>(null, null, warnings);
          }

          return ApplyThenExpression(idx, parameterName, mspm, rule, warnings);
        }

        // A cell of any other type counts as a failure, even though the formula ran.
        string notBoolean = Sprintf(
          "It cannot be determined if value of parameter `%s` is valid. The type of rule expression for the 'Then' part of the rule is not boolean.", parameterName);
        return new Tuple<FSharpOption<string>, FSharpOption<string>, string[]>(
          FSharpOption<string>.Some(notBoolean), FSharpOption<string>.Some(StringLookup.LookupString(-1667718493)), warnings);
      }
      catch (Exception e)
      {
        // A parse or execution failure uses the same text as both message and hint, and the
        // condition's warnings are dropped.
        string failure = Sprintf(StringLookup.LookupString(-1667718435), parameterName, idx, e.Message);
        return new Tuple<FSharpOption<string>, FSharpOption<string>, string[]>(
          FSharpOption<string>.Some(failure), FSharpOption<string>.Some(failure), Array.Empty<string>());
      }
    }

    /// <summary>
    /// Evaluates every rule of param, even after one fails, and folds the outcomes into one. The
    /// message and hint come from the first rule that produced them; EvaluateRuleCondition sets
    /// both or neither, so they belong to the same rule. Each rule's warnings are prepended, so
    /// later rules come first: rules with warnings [a] and [b] give [b, a]. A parameter with no
    /// rules gives (None, None, []).
    /// </summary>
    internal static Tuple<FSharpOption<string>, FSharpOption<string>, string[]> EvaluateValidationRules(Model mspm, Morph.CSContracts.Parameters.ParameterBase param)
    {
      Morph.CSContracts.Actions.Rule[] rules = SeqModule.ToArray<Morph.CSContracts.Actions.Rule>(param.ValidationRules);
      Tuple<FSharpOption<string>, FSharpOption<string>, string[]>[] outcomes = new Tuple<FSharpOption<string>, FSharpOption<string>, string[]>[rules.Length];
      for (int i = 0; i < rules.Length; i = i + 1)
      {
        outcomes[i] = EvaluateRuleCondition(i + 1, param.Name, mspm, rules[i]);
      }

      // The ?? operator works here because F# represents None as null.
      return outcomes.Aggregate(
        new Tuple<FSharpOption<string>, FSharpOption<string>, string[]>(null, null, Array.Empty<string>()),
        (acc, outcome) => new Tuple<FSharpOption<string>, FSharpOption<string>, string[]>(
          acc.Item1 ?? outcome.Item1,
          acc.Item2 ?? outcome.Item2,
          ArrayModule.Append(outcome.Item3, acc.Item3)));
    }

    /// <summary>
    /// Evaluates each plain parameter with EvaluateParameter and wraps the outcome in an info with
    /// no warnings. A failure becomes one Evaluation-sourced ParameterError, built from the
    /// formatted message and the raw message.
    /// </summary>
    internal static EvaluatedParameterInfo[] EvaluateParameterArray(Morph.CSContracts.Parameters.ParameterBase[] parameters)
    {
      if (parameters == null) throw new ArgumentNullException("array");
      EvaluatedParameterInfo[] array = new EvaluatedParameterInfo[parameters.Length];
      for (int i = 0; i < array.Length; i = i + 1)
      {
        Morph.CSContracts.Parameters.ParameterBase p = parameters[i];
        FSharpOption<Tuple<string, string>> fSharpOption = EvaluateParameter(p);
        CSContracts.Errors.ParameterError[] array2;
        if (fSharpOption != null)
        {
          string item = fSharpOption.Value.Item2;
          string item2 = fSharpOption.Value.Item1;
          array2 = new CSContracts.Errors.ParameterError[]
          {
            new CSContracts.Errors.ParameterError(item2, item, p.Name, CSContracts.Errors.ParameterError.Source.Evaluation),
          };
        }
        else
        {
          array2 = Array.Empty<CSContracts.Errors.ParameterError>();
        }

        array[i] = new EvaluatedParameterInfo(p, Array.Empty<string>(), array2, null);
      }

      return array;
    }

    /// <summary>
    /// Evaluates each calculated parameter with its dependencies and concatenates all returned
    /// infos. One parameter can appear in several of these lists, so exact duplicate infos are
    /// removed by structural equality, and GroupAndDistinctEvaluated merges the rest per parameter.
    /// </summary>
    internal static EvaluatedParameterInfo[] EvaluateParameterList(Model mspm, FSharpList<Morph.CSContracts.Parameters.ParameterBase> paramList)
    {
      return GroupAndDistinctEvaluated(
        ListModule.ToArray(
          ListModule.Distinct(
            ListModule.Collect(
              FSharpFunc<Morph.CSContracts.Parameters.ParameterBase, FSharpList<EvaluatedParameterInfo>>.FromConverter(p =>
                EvaluateParameterWithDependencies(paramList, mspm, p,
                  FSharpList<Morph.CSContracts.Parameters.ParameterBase>.Cons(p, FSharpList<Morph.CSContracts.Parameters.ParameterBase>.Empty))),
              paramList))));
    }

    /// <summary>
    /// Adds validation outcomes, but only when no info has an evaluation error; otherwise the array
    /// comes back unchanged and no rules run.
    /// </summary>
    internal static EvaluatedParameterInfo[] AttachValidationErrors(Model mspm, EvaluatedParameterInfo[] all)
    {
      if (all.SelectMany(v => v.evaluationErrors).Any())
      {
        return all;
      }

      EvaluatedParameterInfo[] array = new EvaluatedParameterInfo[all.Length];
      int i = 0;
      for (; i < array.Length; i = i + 1)
      {
        EvaluatedParameterInfo originalInfo = all[i];
        Tuple<FSharpOption<string>, FSharpOption<string>, string[]> tuple = EvaluateValidationRules(mspm, originalInfo.parameter);
        string[] item = tuple.Item3;
        FSharpOption<string> item2 = tuple.Item1;
        FSharpOption<string> item3 = tuple.Item2;
        FSharpOption<CSContracts.Errors.ParameterError> validationError;
        // A failing rule becomes one Validation-sourced ParameterError; when no hint is given, the
        // message doubles as the hint.
        if (item2 != null)
        {
          string e = item2.Value;
          string hint;
          if (item3 != null)
          {
            hint = item3.Value;
          }
          else
          {
            hint = e;
          }

          validationError = FSharpOption<CSContracts.Errors.ParameterError>.Some(
            new CSContracts.Errors.ParameterError(e, hint, originalInfo.parameter.Name, CSContracts.Errors.ParameterError.Source.Validation));
        }
        else
        {
          validationError = null;
        }

        // Validation warnings are placed before the evaluation warnings, and the evaluation errors
        // are kept as they were.
        array[i] = new EvaluatedParameterInfo(originalInfo.parameter, ArrayModule.Append(item, originalInfo.warnings), originalInfo.evaluationErrors, validationError);
      }

      return array;
    }
  }
}
