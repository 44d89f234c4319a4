/*
 * Wraps F# string functions in forwarding objects and compares a stored hash with a supplied one.
 * The curried wrapper applies the first argument and wraps the partial function it gets back,
 * while the detector reports its result through a ref cell shared with its creator.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;

namespace ChangeTracking
{
  internal static class CurriedFunctions
  {
    [Serializable]
    internal sealed class StringFunctionAdapter : FSharpFunc<string, string>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, string> InnerFunction;
      [DebuggerNonUserCode]
      internal StringFunctionAdapter(FSharpFunc<string, string> InnerFunction)
      {
        this.InnerFunction = InnerFunction;
      }
      /// <summary>
      /// Forwards the argument to the wrapped function and returns its result unchanged.
      /// </summary>
      public override string Invoke(string arg20)
      {
        return this.InnerFunction.Invoke(arg20);
      }
    }

    [Serializable]
    internal sealed class CurriedStringFunction : FSharpFunc<string, FSharpFunc<string, string>>
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<string, FSharpFunc<string, string>> OuterFunction;
      [DebuggerNonUserCode]
      internal CurriedStringFunction(FSharpFunc<string, FSharpFunc<string, string>> OuterFunction)
      {
        this.OuterFunction = OuterFunction;
      }
      public override FSharpFunc<string, string> Invoke(string arg10)
      {
        FSharpFunc<string, string> pipeInput = this.OuterFunction.Invoke(arg10);
        // The second argument later goes through the adapter's Invoke.
        return new CurriedFunctions.StringFunctionAdapter(pipeInput);
      }
    }


    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [SpecialName]
    [CompilationMapping(SourceConstructFlags.Closure)]
    internal sealed class ChangeDetector
    {
      public int hashcode;
      /// <summary>
      /// The ref cell is shared, so its holders see every write.
      /// </summary>
      public FSharpRef<bool> _shouldNotify;
      public ChangeDetector(int hashcode, FSharpRef<bool> _shouldNotify)
      { this.hashcode = hashcode; this._shouldNotify = _shouldNotify; }

      internal int Invoke(string _arg1, int existingValue)
      {
        // For example, with hashcode 7, an existingValue of 7 stores false and 9 stores true; the
        // string is ignored.
        this._shouldNotify.contents = existingValue != this.hashcode;
        return this.hashcode;
      }

    }


  }

}
