/*
 * A serializable graph edge with an optional destination hub and a list of actions; failing the
 * pipe passes the failure on to its hub, if one is set.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Morph.CSContracts.Actions;

namespace Morph.Engine
{
  [Serializable]
  public class Pipe : GraphElement
  {
    internal FSharpOption<Hub> destination;
    internal FSharpList<ActionBase> actions;

    public void Fail()
    {
      OptionModule.Iterate(FuncConvert.FromAction<Hub>(hub => hub.Fail()), destination);
    }

  }
}
