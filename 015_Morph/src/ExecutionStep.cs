using System;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Collections;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Ply;
using Morph.FSContracts;
using Morph.FSContracts.Catalog;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using Morph.CSContracts.Errors;
using Morph.DataServices;
using Morph.DataServices.Aux;
using Morph.Engine;
using Morph.Engine.Types;

/// <summary>
/// A queued step whose children run in list order, depth-first.
/// </summary>
[Serializable]
[CompilationMapping(SourceConstructFlags.ObjectType)]
internal sealed class ExecutionStep : ActionItem
{
   internal ActionBase Action;

   internal FSharpList<ActionItem> Children;

   internal int Priority;

   internal bool Visited;

   internal bool IsVisited()
   {
      return Visited;
   }

   internal void Run()
   {
      // Set before the children run, so IsVisited already reports true while they execute.
      Visited = true;
      FSharpList<ActionItem> current = GetChildren();
      FSharpList<ActionItem> tail = current.TailOrNull;
      // The empty list terminator has a null tail, so the loop stops after the last real element.
      while (tail != null)
      {
         ActionItem item = current.HeadOrDefault;
         if (item is ExecutionStep)
         {
            ((ExecutionStep)item).Run();
         }
         else if (item is ActionRef)
         {
            ((ActionRef)item).Execute();
         }
         else
         {
            // Only nested steps and action references can run; any other item fails.
            Helper.systemfail<Unit>(StringLookup.LookupString(-1667720487));
         }
         current = tail;
         tail = current.TailOrNull;
      }
   }

   internal ActionBase GetAction()
   {
      return Action;
   }

   internal FSharpList<ActionItem> GetChildren()
   {
      return Children;
   }

   internal void SetChildren(FSharpList<ActionItem> value)
   {
      Children = value;
   }

   internal int GetPriority()
   {
      return Priority;
   }

   internal void SetPriority(int value)
   {
      Priority = value;
   }

   // The constructor and the members its callers use: ActionGraphBuilder builds a step per shared node with
   // depth 0 and raises Depth along the graph; ActionRunner groups the steps by that depth (OutputIndex).
   internal ExecutionStep(ActionBase action, FSharpList<ActionItem> children, int priority)
   {
      Action = action;
      Children = children;
      Priority = priority;
   }

   internal FSharpList<ActionItem> Inputs => Children;

   internal FSharpList<ActionItem> Dependencies => Children;

   internal int Depth
   {
      get { return Priority; }
      set { Priority = value; }
   }

   internal int OutputIndex => Priority;

   /// <summary>
   /// A shared step whose run did not leave a valid output drops its action's output; its run
   /// errors stay for the session's end state.
   /// </summary>
   internal void Invalidate()
   {
      Action.FirstOutput.Dataset = null;
   }
}
