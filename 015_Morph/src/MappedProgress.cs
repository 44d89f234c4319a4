/*
 * Adapts an IProgress<T1> into an IProgress<T0>: each reported value goes through Mapper and then
 * on to Target.
 */
using System;
using Microsoft.FSharp.Core;

#nullable disable
#pragma warning disable 109

[CompilationMapping(SourceConstructFlags.ObjectType)]
[Serializable]
internal sealed partial class MappedProgress<T0, T1> : IProgress<T0>
{
  internal IProgress<T1> Target;
  internal FSharpFunc<T0, T1> Mapper;

  void IProgress<T0>.Report(T0 arg) => this.Target.Report(this.Mapper.Invoke(arg));
}
