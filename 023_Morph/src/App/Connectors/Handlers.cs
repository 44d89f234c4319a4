/*
 * Supplies reusable F# function objects over IGatewayPushTypeHandler values. Selectors project a
 * handler to its push type, DTO configuration type or configuration type, or turn those values
 * into strings, and pairers build (key, handler) tuples. DuplicateHandlerFinder takes one key
 * together with its group of handlers and yields a message only when more than one handler shares
 * that key. It formats the message through a printf format wrapped in the curried string adapters.
 * Each selector and pairer class keeps one static Instance, so a single object can be shared
 * instead of allocated per use. Two small function classes return their second argument wrapped in
 * Some.
 */
#pragma warning disable 1591
#nullable enable
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces.Triggers;
using Morph.Server.FSLogic.Models.Triggers;

namespace App.Connectors
{
  /// <summary>
  /// PushTypeSelector and PushTypeWithHandlerPairer read the same property, as do the DTO and
  /// configuration selector and pairer pairs, so a key produced by a selector equals the key placed
  /// in the matching pairer's tuple.
  /// </summary>
  internal static class GatewayPushProjections
  {
    [Serializable]
    internal sealed class PushTypeSelector : FSharpFunc<IGatewayPushTypeHandler, GatewayPushType>
    {
      [DebuggerNonUserCode]
      internal PushTypeSelector()
      {
      }

      public override GatewayPushType Invoke(IGatewayPushTypeHandler h)
      {
        return h.GatewayPushType;
      }

      /// <summary>
      /// The class has no fields, so this one instance serves every caller and carries no state
      /// between calls.
      /// </summary>
      internal static readonly PushTypeSelector Instance = new PushTypeSelector();
    }

    [Serializable]
    internal sealed class PushTypeNameSelector : FSharpFunc<GatewayPushType, string>
    {
      [DebuggerNonUserCode]
      internal PushTypeNameSelector()
      {
      }

      public override string Invoke(GatewayPushType t)
      {
        return t.ToString();
      }

      internal static readonly PushTypeNameSelector Instance = new PushTypeNameSelector();
    }

    [Serializable]
    internal sealed class DtoConfigurationTypeSelector : FSharpFunc<IGatewayPushTypeHandler, Type>
    {
      [DebuggerNonUserCode]
      internal DtoConfigurationTypeSelector()
      {
      }

      public override Type Invoke(IGatewayPushTypeHandler h)
      {
        return h.DtoConfigurationType;
      }

      internal static readonly DtoConfigurationTypeSelector Instance = new DtoConfigurationTypeSelector();
    }

    [Serializable]
    internal sealed class TypeFullNameSelector : FSharpFunc<Type, string>
    {
      [DebuggerNonUserCode]
      internal TypeFullNameSelector()
      {
      }

      public override string Invoke(Type t)
      {
        // Type.FullName is null for some types, such as generic type parameters, so this can hand
        // null onward.
        return t.FullName;
      }

      internal static readonly TypeFullNameSelector Instance = new TypeFullNameSelector();
    }

    [Serializable]
    internal sealed class ConfigurationTypeSelector : FSharpFunc<IGatewayPushTypeHandler, Type>
    {
      [DebuggerNonUserCode]
      internal ConfigurationTypeSelector()
      {
      }

      public override Type Invoke(IGatewayPushTypeHandler h)
      {
        return h.ConfigurationType;
      }

      internal static readonly ConfigurationTypeSelector Instance = new ConfigurationTypeSelector();
    }

    [Serializable]
    internal sealed class ConfigurationTypeFullNameSelector : FSharpFunc<Type, string>
    {
      [DebuggerNonUserCode]
      internal ConfigurationTypeFullNameSelector()
      {
      }

      public override string Invoke(Type t)
      {
        // Same body as TypeFullNameSelector: it returns the type's full name, which may be null.
        return t.FullName;
      }

      internal static readonly ConfigurationTypeFullNameSelector Instance = new ConfigurationTypeFullNameSelector();
    }

    [Serializable]
    internal sealed class PushTypeWithHandlerPairer : FSharpFunc<IGatewayPushTypeHandler, Tuple<GatewayPushType, IGatewayPushTypeHandler>>
    {
      [DebuggerNonUserCode]
      internal PushTypeWithHandlerPairer()
      {
      }

      public override Tuple<GatewayPushType, IGatewayPushTypeHandler> Invoke(IGatewayPushTypeHandler h)
      {
        // The key goes first and the handler itself is kept, so the handler is still available
        // after keying.
        return new Tuple<GatewayPushType, IGatewayPushTypeHandler>(h.GatewayPushType, h);
      }

      internal static readonly PushTypeWithHandlerPairer Instance = new PushTypeWithHandlerPairer();
    }

    [Serializable]
    internal sealed class DtoConfigurationTypeWithHandlerPairer : FSharpFunc<IGatewayPushTypeHandler, Tuple<Type, IGatewayPushTypeHandler>>
    {
      [DebuggerNonUserCode]
      internal DtoConfigurationTypeWithHandlerPairer()
      {
      }

      public override Tuple<Type, IGatewayPushTypeHandler> Invoke(IGatewayPushTypeHandler h)
      {
        // The key is the DTO configuration type, not the push type used by
        // PushTypeWithHandlerPairer.
        return new Tuple<Type, IGatewayPushTypeHandler>(h.DtoConfigurationType, h);
      }

      internal static readonly DtoConfigurationTypeWithHandlerPairer Instance = new DtoConfigurationTypeWithHandlerPairer();
    }

    [Serializable]
    internal sealed class ConfigurationTypeWithHandlerPairer : FSharpFunc<IGatewayPushTypeHandler, Tuple<Type, IGatewayPushTypeHandler>>
    {
      [DebuggerNonUserCode]
      internal ConfigurationTypeWithHandlerPairer()
      {
      }

      public override Tuple<Type, IGatewayPushTypeHandler> Invoke(IGatewayPushTypeHandler h)
      {
        return new Tuple<Type, IGatewayPushTypeHandler>(h.ConfigurationType, h);
      }

      internal static readonly ConfigurationTypeWithHandlerPairer Instance = new ConfigurationTypeWithHandlerPairer();
    }

    /// <summary>
    /// Last stage of the curried chain; it only forwards the final string argument to the wrapped
    /// function.
    /// </summary>
    [Serializable]
    internal sealed class PartialStringFunc : FSharpFunc<string, string>
    {
      [DebuggerNonUserCode]
      internal PartialStringFunc(FSharpFunc<string, string> inner)
      {
        this.Inner = inner;
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, string> Inner;

      /// <summary>
      /// No work of its own: the result is whatever the wrapped function returns.
      /// </summary>
      public override string Invoke(string arg)
      {
        return this.Inner.Invoke(arg);
      }
    }

    [Serializable]
    internal sealed class CurriedStringFunc2 : FSharpFunc<string, FSharpFunc<string, string>>
    {
      [DebuggerNonUserCode]
      internal CurriedStringFunc2(FSharpFunc<string, FSharpFunc<string, string>> inner)
      {
        this.Inner = inner;
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, string>> Inner;

      /// <summary>
      /// Applies one argument to the wrapped function and wraps the returned stage, so the next
      /// call also goes through an adapter.
      /// </summary>
      public override FSharpFunc<string, string> Invoke(string arg)
      {
        FSharpFunc<string, string> next = this.Inner.Invoke(arg);
        return new PartialStringFunc(next);
      }
    }

    [Serializable]
    internal sealed class CurriedStringFunc3 : FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>
    {
      [DebuggerNonUserCode]
      internal CurriedStringFunc3(FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> inner)
      {
        this.Inner = inner;
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> Inner;

      /// <summary>
      /// Applying the first of three strings yields a CurriedStringFunc2, which in turn yields a
      /// PartialStringFunc, so three calls in a row produce the final string.
      /// </summary>
      public override FSharpFunc<string, FSharpFunc<string, string>> Invoke(string arg)
      {
        FSharpFunc<string, FSharpFunc<string, string>> next = this.Inner.Invoke(arg);
        return new CurriedStringFunc2(next);
      }
    }

    /// <summary>
    /// Turns one key group into an optional diagnostic; a group with at most one handler gives
    /// None, so only conflicts produce a message.
    /// </summary>
    [Serializable]
    internal sealed class DuplicateHandlerFinder<TKey> : FSharpFunc<Tuple<TKey, IEnumerable<IGatewayPushTypeHandler>>, FSharpOption<string>>
    {
      /// <summary>
      /// Label printed before the '=' in the message.
      /// </summary>
      public string name;
      /// <summary>
      /// Renders the group's key as text for the message.
      /// </summary>
      public FSharpFunc<TKey, string> keyToString;

      [DebuggerNonUserCode]
      internal DuplicateHandlerFinder(string name, FSharpFunc<TKey, string> keyToString)
      {
        this.name = name;
        this.keyToString = keyToString;
      }

      public override FSharpOption<string> Invoke(Tuple<TKey, IEnumerable<IGatewayPushTypeHandler>> tupledArg)
      {
        TKey k = tupledArg.Item1;
        IEnumerable<IGatewayPushTypeHandler> hs = tupledArg.Item2;
        // Materialises the group once, so the length check and the indexed loop do not enumerate
        // the sequence twice.
        IGatewayPushTypeHandler[] handlers = SeqModule.ToArray<IGatewayPushTypeHandler>(hs);
        // Zero or one handler is no conflict; null is how F# represents None.
        if (handlers.Length <= 1)
        {
          return null;
        }
        string[] typeNames = new string[handlers.Length];
        for (int i = 0; i < typeNames.Length; i = i + 1)
        {
          // Uses each handler's runtime type name rather than the key, so the message names the
          // conflicting implementations.
          typeNames[i] = handlers[i].GetType().FullName;
        }
        // Joins the type names with ", ", e.g. "X.A, X.B".
        string handlerNames = StringModule.Concat(", ", (IEnumerable<string>)typeNames);
        // Builds a formatter that needs three strings, one for each %s in the pattern.
        FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>> format = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>>((PrintfFormat<FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>, Unit, string, string, Tuple<string, string, string>>)new PrintfFormat<FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>, Unit, string, string, Tuple<string, string, string>>("%s=%s handlers=[%s]"));
        string keyText = keyToString.Invoke(k);
        // Applies name, key text and handler names in that order; e.g. name "PushType", key text
        // "Foo" and handlers of types X.A and X.B give "PushType=Foo handlers=[X.A, X.B]".
        return FSharpOption<string>.Some(((FSharpFunc<string, FSharpFunc<string, string>>)((FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, string>>>)new CurriedStringFunc3(format)).Invoke(name)).Invoke(keyText).Invoke(handlerNames));
      }
    }
  }

  internal static class AuthorizationStateMachines
  {
    /// <summary>
    /// Ignores its first argument and returns Some of the second, whatever that string is.
    /// </summary>
    [Serializable]
    internal sealed class SomeSecondArgument : OptimizedClosures.FSharpFunc<string, string, FSharpOption<string>>
    {
      [DebuggerNonUserCode]
      internal SomeSecondArgument()
      {
      }

      public override FSharpOption<string> Invoke(string unused, string v)
      {
        return FSharpOption<string>.Some(v);
      }

      internal static readonly SomeSecondArgument Instance = new SomeSecondArgument();
    }
  }

  internal static class WebHookDispatchHelpers
  {
    /// <summary>
    /// Same behaviour as AuthorizationStateMachines.SomeSecondArgument: it returns Some of the
    /// second argument and ignores the first.
    /// </summary>
    [Serializable]
    internal sealed class SomeSecondArgumentFunc : OptimizedClosures.FSharpFunc<string, string, FSharpOption<string>>
    {
      [DebuggerNonUserCode]
      internal SomeSecondArgumentFunc()
      {
      }

      public override FSharpOption<string> Invoke(string unused, string v)
      {
        return FSharpOption<string>.Some(v);
      }

      internal static readonly SomeSecondArgumentFunc Instance = new SomeSecondArgumentFunc();
    }
  }
}
#pragma warning restore 1591
