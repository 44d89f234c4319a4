using System;
using Microsoft.FSharp.Core;

#nullable disable

internal sealed partial class MappedProgress<T0, T1>
{
  /// <summary>
  /// Forwards every report to target, mapped through mapper.
  /// </summary>
  internal MappedProgress(IProgress<T1> target, FSharpFunc<T0, T1> mapper)
  {
    this.Target = target;
    this.Mapper = mapper;
  }
}
