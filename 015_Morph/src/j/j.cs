/*
 * Defines small function objects and interface implementations for the engine's F# code: string
 * wrappers, license feature lookups, license providers, model and parameter selectors or filters,
 * and task runners for a scheduler. Each capturing type keeps its captured value in a public field
 * that its constructor sets, and each Invoke reads that field at call time. The license lookups
 * all forward to one ClientAppFeatureLicense instance, and both task runners forward a task to a
 * SeparateThreadPoolTaskScheduler. Stateless selectors share one static Instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace j
{
  internal static class FeatureLicenseClosures
  {
    /// <summary>
    /// Splits a curried two-argument string function into two calls. For f "a" "b", Invoke("a")
    /// returns a StringFunc wrapping f "a", and that wrapper's Invoke("b") returns f "a" "b"
    /// unchanged.
    /// </summary>
    [Serializable]
    internal sealed class CurriedStringFunc : FSharpFunc<string, FSharpFunc<string, string>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, string>> clo1;

      [DebuggerNonUserCode]
      internal CurriedStringFunc(FSharpFunc<string, FSharpFunc<string, string>> func)
      {
        this.clo1 = func;
      }

      public override FSharpFunc<string, string> Invoke(string value)
      {
        var inner = this.clo1.Invoke(value);
        return new StringFunc(inner);
      }
    }

    [Serializable]
    internal sealed class StringFunc : FSharpFunc<string, string>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, string> clo2;

      [DebuggerNonUserCode]
      internal StringFunc(FSharpFunc<string, string> func)
      {
        this.clo2 = func;
      }

      /// <summary>
      /// Returns whatever the wrapped function returns, null included, with no transformation.
      /// </summary>
      public override string Invoke(string value)
      {
        var result = this.clo2.Invoke(value);
        return result;
      }
    }

    /// <summary>
    /// Passes each string to the one-argument dfl overload of the captured license and returns its
    /// option as is, so None comes back as null.
    /// </summary>
    [Serializable]
    internal sealed class FeatureStringLookup : FSharpFunc<string, FSharpOption<string>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public Morph.Engine.Licensing.FeatureToken.ClientAppFeatureLicense @this;

      [DebuggerNonUserCode]
      internal FeatureStringLookup(Morph.Engine.Licensing.FeatureToken.ClientAppFeatureLicense license)
      {
        this.@this = license;
      }

      public override FSharpOption<string> Invoke(string value)
      {
        return this.@this.dfl(value);
      }
    }

    /// <summary>
    /// Passes each string to the captured license's gec and returns its optional
    /// token-and-two-strings triple as is.
    /// </summary>
    [Serializable]
    internal sealed class FeatureTokenLookup : FSharpFunc<string, FSharpOption<Tuple<Morph.Engine.Licensing.LicenseToken.LicenseToken, string, string>>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public Morph.Engine.Licensing.FeatureToken.ClientAppFeatureLicense @this;

      [DebuggerNonUserCode]
      internal FeatureTokenLookup(Morph.Engine.Licensing.FeatureToken.ClientAppFeatureLicense license)
      {
        this.@this = license;
      }

      public override FSharpOption<Tuple<Morph.Engine.Licensing.LicenseToken.LicenseToken, string, string>> Invoke(string value)
      {
        return this.@this.gec(value);
      }
    }

    [Serializable]
    internal sealed class FeatureTokenFilter : FSharpFunc<Tuple<Morph.Engine.Licensing.LicenseToken.LicenseToken, string, string>, FSharpOption<Tuple<Morph.Engine.Licensing.LicenseToken.LicenseToken, string, string>>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public Morph.Engine.Licensing.FeatureToken.ClientAppFeatureLicense @this;

      [DebuggerNonUserCode]
      internal FeatureTokenFilter(Morph.Engine.Licensing.FeatureToken.ClientAppFeatureLicense license)
      {
        this.@this = license;
      }
    }

    /// <summary>
    /// Its input type is the payload type of FeatureTokenLookup's result, so a found triple can be
    /// mapped through the three-argument dfl overload.
    /// </summary>
    [Serializable]
    internal sealed class FeatureTokenDescriptor : FSharpFunc<Tuple<Morph.Engine.Licensing.LicenseToken.LicenseToken, string, string>, FSharpOption<string>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public Morph.Engine.Licensing.FeatureToken.ClientAppFeatureLicense @this;

      [DebuggerNonUserCode]
      internal FeatureTokenDescriptor(Morph.Engine.Licensing.FeatureToken.ClientAppFeatureLicense license)
      {
        this.@this = license;
      }

      /// <summary>
      /// Item1, Item2 and Item3 go to dfl in the same positions, so swapping the two string items
      /// would swap the arguments.
      /// </summary>
      public override FSharpOption<string> Invoke(Tuple<Morph.Engine.Licensing.LicenseToken.LicenseToken, string, string> entry)
      {
        var token = entry.Item1;
        var descriptor = entry.Item2;
        var serverUri = entry.Item3;
        return this.@this.dfl(token, descriptor, serverUri);
      }
    }
  }
}

namespace j
{
  /// <summary>
  /// Each provider returns an already completed task and ignores the cancellation token, so
  /// cancelling has no effect on any of them.
  /// </summary>
  internal static class LicenseProviders
  {
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [SpecialName]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class NoLicenseProvider : Morph.Engine.Licensing.Types.ILicenseProvider
    {
      /// <summary>
      /// The result is NoLicense on every call.
      /// </summary>
      Task<Morph.FSContracts.LicensingTypes.LicenseSource> Morph.Engine.Licensing.Types.ILicenseProvider.ObtainLicenseSourceAsync(CancellationToken cancellationToken)
      {
        return Task.FromResult(Morph.FSContracts.LicensingTypes.LicenseSource.NoLicense);
      }
    }
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [SpecialName]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class KeyFilePathProvider : Morph.Engine.Licensing.Types.ILicenseProvider
    {
      /// <summary>
      /// Read on each call, so changing it after construction changes which file later calls load.
      /// </summary>
      public string keyFilePath;
      /// <summary>
      /// LoadLicenseFromFile runs on the calling thread before Task.FromResult, so any exception it
      /// throws escapes this method directly instead of arriving as a faulted task.
      /// </summary>
      Task<Morph.FSContracts.LicensingTypes.LicenseSource> Morph.Engine.Licensing.Types.ILicenseProvider.ObtainLicenseSourceAsync(CancellationToken cancellationToken)
      {
        return Task.FromResult(Morph.FSContracts.LicensingTypes.LicenseSource.NewKeyFile(Morph.CSContracts.Util.LicensingUtil.LoadLicenseFromFile(this.keyFilePath)));
      }
    }
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [SpecialName]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class KeyFileContentProvider : Morph.Engine.Licensing.Types.ILicenseProvider
    {
      public string keyFileContent;
      Task<Morph.FSContracts.LicensingTypes.LicenseSource> Morph.Engine.Licensing.Types.ILicenseProvider.ObtainLicenseSourceAsync(CancellationToken cancellationToken)
      {
        // Builds the same tuple shape that NewKeyFile takes, pairing an fp.cja string with the
        // stored content wrapped as KeyData, so no file is read.
        return Task.FromResult(Morph.FSContracts.LicensingTypes.LicenseSource.NewKeyFile(new ValueTuple<string, Morph.FSContracts.LicensingTypes.KeyFileResult>(fp.cja(-1604464710), Morph.FSContracts.LicensingTypes.KeyFileResult.NewKeyData(this.keyFileContent))));
      }
    }
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [SpecialName]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class ServerLinkErrorProvider : Morph.Engine.Licensing.Types.ILicenseProvider
    {
      Task<Morph.FSContracts.LicensingTypes.LicenseSource> Morph.Engine.Licensing.Types.ILicenseProvider.ObtainLicenseSourceAsync(CancellationToken cancellationToken)
      {
        // Always reports a ServerLinkError token error without performing any retrieval.
        return Task.FromResult(Morph.FSContracts.LicensingTypes.LicenseSource.NewToken(Morph.FSContracts.LicensingTypes.TokenResult.NewTokenError(Morph.FSContracts.LicensingTypes.TokenRetrievalError.ServerLinkError)));
      }
    }
  }
}

namespace j
{
  internal static class ModelClosures
  {
    /// <summary>
    /// Chooser that yields Some for Table instances and None, represented as null, for any other
    /// model object or a null input, since the as cast gives null in both cases.
    /// </summary>
    [Serializable]
    internal sealed class TableSelector : FSharpFunc<Morph.CSContracts.ModelObject, FSharpOption<Morph.CSContracts.Table>>
    {
      [DebuggerNonUserCode]
      internal TableSelector() { }

      /// <summary>
      /// The selector has no state, so one shared instance serves every caller.
      /// </summary>
      internal static readonly ModelClosures.TableSelector Instance = new ModelClosures.TableSelector();

      public override FSharpOption<Morph.CSContracts.Table> Invoke(Morph.CSContracts.ModelObject modelObject)
      {
        var table = modelObject as Morph.CSContracts.Table;
        if (object.ReferenceEquals(table, null) == false)
        {
          var found = table;
          return FSharpOption<Morph.CSContracts.Table>.Some(found);
        }
        return null;
      }
    }
    /// <summary>
    /// Same two-step pattern as CurriedStringFunc: the first argument is applied here and the
    /// partial result is wrapped in FirstStringFunc.
    /// </summary>
    [Serializable]
    internal sealed class FirstCurriedStringFunc : FSharpFunc<string, FSharpFunc<string, string>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, string>> clo1;

      [DebuggerNonUserCode]
      internal FirstCurriedStringFunc(FSharpFunc<string, FSharpFunc<string, string>> func)
      {
        this.clo1 = func;
      }

      public override FSharpFunc<string, string> Invoke(string value)
      {
        var inner = this.clo1.Invoke(value);
        return new FirstStringFunc(inner);
      }
    }
    [Serializable]
    internal sealed class FirstStringFunc : FSharpFunc<string, string>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, string> clo2;

      [DebuggerNonUserCode]
      internal FirstStringFunc(FSharpFunc<string, string> func)
      {
        this.clo2 = func;
      }

      /// <summary>
      /// Forwards the second argument and returns the wrapped function's result unchanged.
      /// </summary>
      public override string Invoke(string value)
      {
        var result = this.clo2.Invoke(value);
        return result;
      }
    }
    /// <summary>
    /// Same two-step pattern, wrapping the partial result in SecondStringFunc.
    /// </summary>
    [Serializable]
    internal sealed class SecondCurriedStringFunc : FSharpFunc<string, FSharpFunc<string, string>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, string>> clo1;

      [DebuggerNonUserCode]
      internal SecondCurriedStringFunc(FSharpFunc<string, FSharpFunc<string, string>> func)
      {
        this.clo1 = func;
      }

      public override FSharpFunc<string, string> Invoke(string value)
      {
        var inner = this.clo1.Invoke(value);
        return new SecondStringFunc(inner);
      }
    }
    [Serializable]
    internal sealed class SecondStringFunc : FSharpFunc<string, string>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, string> clo2;

      [DebuggerNonUserCode]
      internal SecondStringFunc(FSharpFunc<string, string> func)
      {
        this.clo2 = func;
      }

      public override string Invoke(string value)
      {
        var result = this.clo2.Invoke(value);
        return result;
      }
    }
    /// <summary>
    /// Keeps only parameters that are not calculated and whose name is not in the set. With the set
    /// {"a"}, a plain "a" gives false, a plain "b" gives true, and a calculated "b" gives false.
    /// The &amp;&amp; short-circuits, so calculated parameters skip the set lookup.
    /// </summary>
    [Serializable]
    internal sealed class NotOverriddenParameterFilter : FSharpFunc<Morph.CSContracts.Parameters.ParameterBase, bool>
    {
      public FSharpSet<string> overridenParameterNamesSet;

      [DebuggerNonUserCode]
      internal NotOverriddenParameterFilter(FSharpSet<string> names)
      {
        this.overridenParameterNamesSet = names;
      }

      public override bool Invoke(Morph.CSContracts.Parameters.ParameterBase parameter)
      {
        return (parameter.IsCalculated == false) && (global::Microsoft.FSharp.Collections.SetModule.Contains<string>(parameter.Name, overridenParameterNamesSet) == false);
      }
    }
    /// <summary>
    /// SeqModule.Cast converts lazily, so an element of Actions that is not an ActionBase throws
    /// only when the sequence is enumerated, not when Invoke returns.
    /// </summary>
    [Serializable]
    internal sealed class ActionsSelector : FSharpFunc<Morph.CSContracts.ModelObject, IEnumerable<Morph.CSContracts.Actions.ActionBase>>
    {
      [DebuggerNonUserCode]
      internal ActionsSelector() { }

      internal static readonly ModelClosures.ActionsSelector Instance = new ModelClosures.ActionsSelector();

      public override IEnumerable<Morph.CSContracts.Actions.ActionBase> Invoke(Morph.CSContracts.ModelObject modelObject)
      {
        return global::Microsoft.FSharp.Collections.SeqModule.Cast<Morph.CSContracts.Actions.ActionBase>(modelObject.Actions);
      }
    }
    /// <summary>
    /// string.Equals(string, string) compares ordinally and case-sensitively, and two null names
    /// count as equal.
    /// </summary>
    [Serializable]
    internal sealed class ParameterNameMatch : FSharpFunc<Morph.CSContracts.Parameters.ParameterBase, bool>
    {
      public string name;

      [DebuggerNonUserCode]
      internal ParameterNameMatch(string parameterName)
      {
        this.name = parameterName;
      }

      public override bool Invoke(Morph.CSContracts.Parameters.ParameterBase parameter)
      {
        return string.Equals(a: parameter.Name, b: this.name);
      }
    }
    /// <summary>
    /// Uses the same ordinal, case-sensitive test as ParameterNameMatch, so the two give identical
    /// answers for the same name.
    /// </summary>
    [Serializable]
    internal sealed class ParameterNameFilter : FSharpFunc<Morph.CSContracts.Parameters.ParameterBase, bool>
    {
      public string name;

      [DebuggerNonUserCode]
      internal ParameterNameFilter(string parameterName)
      {
        this.name = parameterName;
      }

      public override bool Invoke(Morph.CSContracts.Parameters.ParameterBase parameter)
      {
        return string.Equals(a: parameter.Name, b: this.name);
      }
    }
    /// <summary>
    /// Projects each parameter to its Name, for example to build name lists or sets.
    /// </summary>
    [Serializable]
    internal sealed class ParameterNameSelector : FSharpFunc<Morph.CSContracts.Parameters.ParameterBase, string>
    {
      [DebuggerNonUserCode]
      internal ParameterNameSelector() { }

      internal static readonly ModelClosures.ParameterNameSelector Instance = new ModelClosures.ParameterNameSelector();

      public override string Invoke(Morph.CSContracts.Parameters.ParameterBase parameter)
      {
        return parameter.Name;
      }
    }
  }
}

namespace j
{
  /// <summary>
  /// Both runners hand a task to the scheduler's evo. One reaches the scheduler through a ref cell
  /// and the other holds it directly.
  /// </summary>
  internal static class SchedulerClosures
  {
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [SpecialName]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class SelfTaskRunner
    {
      /// <summary>
      /// A ref cell, so the scheduler can be stored after the runner is built. It is read only when
      /// a task runs.
      /// </summary>
      public FSharpRef<Morph.Engine.SeparateThreadPoolTaskScheduler> self;

      public SelfTaskRunner(FSharpRef<Morph.Engine.SeparateThreadPoolTaskScheduler> scheduler)
      {
        this.self = scheduler;
      }

      /// <summary>
      /// The state must be a Task, since any other object makes the cast throw
      /// InvalidCastException. CheckThis throws if the cell has not been filled yet.
      /// </summary>
      internal void RunTask(object state)
      {
        var task = (Task) state;
        LanguagePrimitives.IntrinsicFunctions.CheckThis(self.contents).evo(task);
      }
    }
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [SpecialName]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class TaskRunner
    {
      public Morph.Engine.SeparateThreadPoolTaskScheduler @this;

      public TaskRunner(Morph.Engine.SeparateThreadPoolTaskScheduler scheduler)
      {
        this.@this = scheduler;
      }

      /// <summary>
      /// Returns null, the runtime value of F# unit, so callers get no result from the call.
      /// </summary>
      internal Unit ExecuteTask(Task task)
      {
        this.@this.evo(task);
        return null;
      }
    }
  }
}
