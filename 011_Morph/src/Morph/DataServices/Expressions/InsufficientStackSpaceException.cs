/*
 * An exception that carries a FormulaLocation, exposed read-only through its Location property.
 */
using Microsoft.FSharp.Core;
using System;
using System.Runtime.CompilerServices;

namespace Morph.DataServices.Expressions;

[Serializable]
[CompilationMapping(SourceConstructFlags.ObjectType)]
public class InsufficientStackSpaceException : Exception
{
    internal FormulaLocation location;

    public FormulaLocation Location => location;
}
