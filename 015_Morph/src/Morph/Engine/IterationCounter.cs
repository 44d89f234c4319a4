/*
 * Enforces a cap on a project's total iteration count. Check throws when the stored count plus an
 * increment would pass 30, unless the unlimited flag is set. CheckTransform runs that check and
 * then records one iteration.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Entities;

namespace Morph.Engine
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    internal sealed class IterationCounter
    {
        internal bool unlimited;

        internal Project project;

        internal void Check(int increment)
        {
            if (project.IterationCounter + increment > 30 && unlimited == false)
            {
                throw new Exception("Free edition limits the total number of iterations.");
            }
        }

        internal void CheckTransform()
        {
            // The check runs before the increment, so a refused transform leaves the count
            // unchanged: at 30, Check(1) sees 31 and throws.
            Check(1);
            project.IterationCounter += 1;
        }
    }
}
