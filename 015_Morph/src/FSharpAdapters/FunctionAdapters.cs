/*
 * Wraps small pieces of C# logic as FSharpFunc objects so that F# library functions can take them
 * wherever a function value is expected. Each class overrides Invoke, and any value it captures
 * sits in a public field that its constructor sets. One adapter narrows a model object to an
 * optional Table. Another exposes a model object's actions as a typed sequence, and two act as
 * predicates on a captured parameter name. The nested string functions are curried: applying the
 * outer one to a first string returns an invoker object that waits for the second string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;

#nullable disable
namespace FSharpAdapters
{
  internal static class FunctionAdapters
  {
    [Serializable]
    internal sealed class TableOptionCast : FSharpFunc<ModelObject, FSharpOption<Table>>
    {
      internal TableOptionCast()
      {
      }

      /// <summary>
      /// A Table gives Some; anything else gives null, which is how F# represents None at runtime,
      /// so F# callers see None.
      /// </summary>
      public override FSharpOption<Table> Invoke(ModelObject modelObject)
      {
        if (modelObject is Table table)
          return FSharpOption<Table>.Some(table);
        return null;
      }
    }

    [Serializable]
    internal sealed class NestedStringFunction : FSharpFunc<string, FSharpFunc<string, string>>
    {
      public FSharpFunc<string, FSharpFunc<string, string>> innerFunction;

      internal NestedStringFunction(FSharpFunc<string, FSharpFunc<string, string>> innerFunction)
      {
        this.innerFunction = innerFunction;
      }

      /// <summary>
      /// Applies the wrapped curried function to the first string and wraps the partial result, so
      /// a call f "a" "b" reaches innerFunction with "a" first and then "b".
      /// </summary>
      public override FSharpFunc<string, string> Invoke(string text)
      {
        FSharpFunc<string, string> partial = this.innerFunction.Invoke(text);
        return new FunctionAdapters.StringFunctionInvoker(partial);
      }
    }

    [Serializable]
    internal sealed class StringFunctionInvoker : FSharpFunc<string, string>
    {
      public FSharpFunc<string, string> innerFunction;

      internal StringFunctionInvoker(FSharpFunc<string, string> innerFunction)
      {
        this.innerFunction = innerFunction;
      }

      /// <summary>
      /// Forwards the second string to the partially applied function and returns its result
      /// unchanged.
      /// </summary>
      public override string Invoke(string text)
      {
        return this.innerFunction.Invoke(text);
      }
    }

    [Serializable]
    internal sealed class NestedStringFunctionAlt : FSharpFunc<string, FSharpFunc<string, string>>
    {
      public FSharpFunc<string, FSharpFunc<string, string>> innerFunction;

      internal NestedStringFunctionAlt(FSharpFunc<string, FSharpFunc<string, string>> innerFunction)
      {
        this.innerFunction = innerFunction;
      }

      public override FSharpFunc<string, string> Invoke(string text)
      {
        FSharpFunc<string, string> partial = this.innerFunction.Invoke(text);
        return new FunctionAdapters.StringFunctionInvokerAlt(partial);
      }
    }

    [Serializable]
    internal sealed class StringFunctionInvokerAlt : FSharpFunc<string, string>
    {
      public FSharpFunc<string, string> innerFunction;

      internal StringFunctionInvokerAlt(FSharpFunc<string, string> innerFunction)
      {
        this.innerFunction = innerFunction;
      }

      /// <summary>
      /// Forwards the second string to the partially applied function, the same way as
      /// StringFunctionInvoker.
      /// </summary>
      public override string Invoke(string text)
      {
        return this.innerFunction.Invoke(text);
      }
    }

    [Serializable]
    internal sealed class ActionsSequenceSelector : FSharpFunc<ModelObject, IEnumerable<ActionBase>>
    {
      internal ActionsSequenceSelector()
      {
      }

      /// <summary>
      /// SeqModule.Cast converts each element only as the sequence is enumerated, so an element
      /// that is not an ActionBase fails during enumeration rather than here.
      /// </summary>
      public override IEnumerable<ActionBase> Invoke(ModelObject modelObject)
      {
        return SeqModule.Cast<ActionBase>(modelObject.Actions);
      }
    }

    [Serializable]
    internal sealed class ParameterNameMatcher : FSharpFunc<ParameterBase, bool>
    {
      public string name;

      internal ParameterNameMatcher(string name)
      {
        this.name = name;
      }

      /// <summary>
      /// The static string.Equals compares ordinally and is case-sensitive; a null parameter Name
      /// matches only when the captured name is also null.
      /// </summary>
      public override bool Invoke(ParameterBase parameter)
      {
        return string.Equals(parameter.Name, this.name);
      }
    }

    [Serializable]
    internal sealed class ParameterNameMatcherAlt : FSharpFunc<ParameterBase, bool>
    {
      public string name;

      internal ParameterNameMatcherAlt(string name)
      {
        this.name = name;
      }

      /// <summary>
      /// Uses the same ordinal, case-sensitive comparison as ParameterNameMatcher.
      /// </summary>
      public override bool Invoke(ParameterBase parameter)
      {
        return string.Equals(parameter.Name, this.name);
      }
    }
  }
}
