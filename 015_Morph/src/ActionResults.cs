/*
 * Builds ActionResult values through factory helpers that fill its four constructor slots (fields,
 * string messages, a Warning array and an optional disposal), using empty arrays and no disposal
 * for whatever the caller does not supply. Fields come from the caller, from an action's first
 * input dataset, or from an import's single dataset. MapFields copies a result with new fields and
 * keeps its other three slots.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.DataDrivers;
using Morph.DataDrivers.Common;
using Morph.FSContracts;
using Morph.Engine.Types;

static class ActionResults
{
  internal static ActionResult CreateWithMessages(string[] v, Field[] ad)
  {
    return new ActionResult(ad, v, new Warning[0] { }, null);
  }

  internal static ActionResult CreateFromFields(Field[] v)
  {
    return new ActionResult(v, new string[0], new Warning[]{}, null);
  }

  internal static ActionResult CreateFromAction(ActionBase v)
  {
    return new ActionResult(v.FirstInput.Dataset.Fields, new string[0], new Warning[] { }, null);
  }

  internal static ActionResult CreateFromActionWithMessages(ActionBase v, string[] ad)
  {
    return new ActionResult(v.FirstInput.Dataset.Fields, ad, new Warning[] { }, null);
  }

  internal static ActionResult CreateFromImport(ImportResult v)
  {
    return new ActionResult(v.SingleDataset(), v.WarningsArray, new Warning[] { }, null);
  }

  internal static ActionResult CreateWithDisposal(Morph.Engine.ActionDisposal v, Field[] ad)
  {
    // Only this helper sets a disposal, wrapping it in Some; the others pass null, which F# treats
    // as None.
    return new ActionResult(ad, new string[0], new Warning[0] { }, FSharpOption<Morph.Engine.ActionDisposal>.Some(v));
  }

  internal static ActionResult CreateWithWarnings(Warning[] v, Field[] ad)
  {
    return new ActionResult(ad, new string[0], v, null);
  }

  internal static ActionResult MapFields(FSharpFunc<Field[], Field[]> v, ActionResult ad)
  {
    return new ActionResult(v.Invoke(ad.fields), ad.warnings, ad.nestedWarnings, ad.disposal);
  }

  internal static ActionResult DefaultResult
  {
    get
    {
      return ActionResultDefaults.EmptyResult;
    }
  }
}
