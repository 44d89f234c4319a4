// The Invoke body of the catalog command continuation declared in
// Morph_12b3f24ecd9c5ee6b2aec7ae88817fff.cs.
using Microsoft.FSharp.Core;
using Morph.Engine.Types;
using Ply;

internal static partial class CatalogCommandRunner
{
    internal sealed partial class CatalogCommandContinuation
    {
        public override Ply<ActionResult> Invoke(Unit unit)
        {
            return BuildCatalogResult(Context, Command, Retry, Awaiter.GetResult());
        }
    }
}
