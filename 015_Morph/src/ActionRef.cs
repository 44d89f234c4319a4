/*
 * Holds an optional execution step and a list of actions; Execute runs only the step, and the two
 * getters return the stored fields.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

[Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
internal sealed partial class ActionRef : ActionItem {
  internal FSharpOption<ExecutionStep> OptionalAction;
  internal FSharpList<Morph.CSContracts.Actions.ActionBase> Actions;

  internal FSharpList<Morph.CSContracts.Actions.ActionBase> GetActions() {
    return this.Actions;
  }

  internal FSharpOption<ExecutionStep> GetOptionalAction() {
    return this.OptionalAction;
  }

  internal void Execute() {
    FSharpOption<ExecutionStep> option = this.OptionalAction;
    // F# represents None as null, so when no step is stored Execute does nothing.
    if (option == null) {
      return;
    }
    
        FSharpOption<ExecutionStep> step = option;
    step.Value.Run();
  }
}
