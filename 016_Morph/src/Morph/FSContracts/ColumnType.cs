/*
 * Enumerates the column classifications that the type detector can return.
 */
namespace Morph.FSContracts;

using System;
using Microsoft.FSharp.Core;

[CompilationMapping(SourceConstructFlags.ObjectType)]
[Serializable]
public enum ColumnType
  {
    Text = 0,
    Integer = 4,
    Number = 1,
    Date = 2,
    Mixed = 3,
  }
