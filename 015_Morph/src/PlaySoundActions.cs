using System;
using System.Diagnostics;
using System.Media;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;
using Ply;

#nullable disable
#pragma warning disable 109

[CompilationMapping(SourceConstructFlags.Module)]
internal static class PlaySoundActions
{
  /// <summary>
  /// Completes a step with the given fields and no warnings.
  /// </summary>
  [Serializable]
  internal sealed class FieldsResultWorkflow : FSharpFunc<Unit, Ply<ActionResult>>
  {
    public Field[] Fields;

    [DebuggerNonUserCode]
    internal FieldsResultWorkflow(Field[] rf) => this.Fields = rf;

    public override Ply<ActionResult> Invoke([In] Unit unitVar0) => Ply.TplPrimitives.ret<ActionResult>(new ActionResult(this.Fields, Array.Empty<string>(), Array.Empty<Warning>(), null));
  }

  [Serializable]
  internal sealed class PlaySoundWorkflow : FSharpFunc<Unit, Ply<ActionResult>>
  {
    public PlaySoundAction Action;
    public EvaluationContext Context;

    [DebuggerNonUserCode]
    internal PlaySoundWorkflow(EvaluationContext ctx, PlaySoundAction sound)
    {
      this.Context = ctx;
      this.Action = sound;
    }

    /// <summary>
    /// Plays the sound and returns the input fields unchanged; the dataset itself is never altered.
    /// </summary>
    public override Ply<ActionResult> Invoke([In] Unit unitVar0)
    {
      Tuple<Dataset, Field[], int> properties = this.Action.Properties;
      Field[] fields = properties.Item2;
      Ply<Unit> unitVar;
      if (this.Action.CustomSound)
      {
        string filePath = this.Action.FilePath.GetAbsolutePathValue(this.Action.Project, this.Context.Model.Parameters, this.Action.FirstInput);
        // Play starts asynchronous playback, so the step finishes without waiting for the sound to
        // end.
        new SoundPlayer(filePath).Play();
        unitVar = Ply.TplPrimitives.zero;
      }
      else
      {
        switch (this.Action.SystemSound)
        {
          case SystemSoundType.Beep:
            SystemSounds.Beep.Play();
            unitVar = Ply.TplPrimitives.zero;
            break;
          case SystemSoundType.Asterisk:
            SystemSounds.Asterisk.Play();
            unitVar = Ply.TplPrimitives.zero;
            break;
          case SystemSoundType.Exclamation:
            SystemSounds.Exclamation.Play();
            unitVar = Ply.TplPrimitives.zero;
            break;
          case SystemSoundType.Hand:
            SystemSounds.Hand.Play();
            unitVar = Ply.TplPrimitives.zero;
            break;
          case SystemSoundType.Question:
            SystemSounds.Question.Play();
            unitVar = Ply.TplPrimitives.zero;
            break;
          default:
            // An unknown sound kind is reported as a system failure.
            Helper.systemfail<Unit>(StringLookup.LookupString(-1667736381));
            unitVar = Ply.TplPrimitives.zero;
            break;
        }
      }
      // The result is built only after the sound branch has run.
      return Ply.TplPrimitives.combine<ActionResult>(unitVar, new FieldsResultWorkflow(fields));
    }
  }

  [CompilationArgumentCounts(new int[] {1, 1})]
  internal static Task<ActionResult> RunPlaySound([In] EvaluationContext ctx, [In] PlaySoundAction sound) => Ply.TplPrimitives.runAsTask<ActionResult>(new PlaySoundWorkflow(ctx, sound));
}
