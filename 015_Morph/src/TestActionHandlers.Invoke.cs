// The Invoke of the TestA result thunk, which stood nowhere: a TestA action yields no columns whatever
// the context or action (as the other version's Test.GetOutputFields, Morph/Engine/Action_Test.cs, gives
// them), with no warnings and no disposal.
using Microsoft.FSharp.Core;
using Ply;
using Morph.DataServices;
using Morph.Engine.Types;
using Morph.CSContracts.Errors;

static partial class TestActionHandlers
{
    internal sealed partial class DefaultActionResultThunk
    {
        public override Ply<ActionResult> Invoke(Unit unit)
        {
            return new Ply<ActionResult>(new ActionResult(DatasetModule.empty.Fields, new string[0], new Warning[0], null));
        }
    }
}
