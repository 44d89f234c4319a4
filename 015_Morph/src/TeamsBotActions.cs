/*
 * Runs a Teams bot action as a task by chaining F# closure objects that keep their state in public
 * fields. TeamsBotActionStart reads the fields from the action's properties, gets the
 * TeamsBotDataConnector from the evaluation context and builds a TeamsBotDriver. It then runs
 * TeamsBotActionRun inside tryFinally, with DriverFinalizer as the finally step, so the finalizer
 * is invoked for that driver whether the run succeeds or throws.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.DataDrivers.TeamsBot;
using Morph.Engine;
using Morph.Engine.Types;
using Ply;

internal static partial class TeamsBotActions
{
  /// <summary>
  /// Wraps the fields in an already completed Ply whose string and warning arrays are empty and
  /// whose last argument is null.
  /// </summary>
  internal static Ply<ActionResult> CreateActionResult(Field[] fields, string message)
  {
    return new Ply<ActionResult>(
      new ActionResult(fields, Array.Empty<string>(), Array.Empty<Warning>(), null)
    );
  }

  internal static System.Threading.Tasks.Task<ActionResult> RunTeamsBotAction(EvaluationContext context, TeamsBotAction action)
  {
    // Converts the Ply pipeline that starts at TeamsBotActionStart into a Task.
    return TplPrimitives.runAsTask<ActionResult>(new TeamsBotActionStart(context, action));
  }

  [Serializable]
  internal sealed class TeamsBotActionRun : FSharpFunc<Unit, Ply<ActionResult>>
  {
    public EvaluationContext Context;
    public TeamsBotAction BotAction;
    public Field[] Fields;
    public TeamsBotDriver Driver;

    internal TeamsBotActionRun(EvaluationContext context, TeamsBotAction botAction, Field[] fields, TeamsBotDriver driver)
    {
      Context = context;
      BotAction = botAction;
      Fields = fields;
      Driver = driver;
    }

    /// <summary>
    /// Hands the captured context, action, fields and driver to RunWithDriver.
    /// </summary>
    public override Ply<ActionResult> Invoke(Unit unit)
    {
      return RunWithDriver(Context, BotAction, Fields, Driver);
    }
  }

  [Serializable]
  internal sealed class TeamsBotActionStart : FSharpFunc<Unit, Ply<ActionResult>>
  {
    public EvaluationContext Context;
    public TeamsBotAction BotAction;

    internal TeamsBotActionStart(EvaluationContext context, TeamsBotAction botAction)
    {
      Context = context;
      BotAction = botAction;
    }

    public override Ply<ActionResult> Invoke(Unit unit)
    {
      var properties = BotAction.Properties;
      // Item2 of the properties tuple holds the fields that are passed on to the run.
      var fields = properties.Item2;
      var conn = Context.RequireConnector<TeamsBotDataConnector>(BotAction);
      var driver = new TeamsBotDriver(conn);
      return TplPrimitives.tryFinally<ActionResult>(
        new TeamsBotActionRun(Context, BotAction, fields, driver),
        new DriverFinalizer(driver));
    }
  }

  [Serializable]
  internal sealed partial class DriverFinalizer : FSharpFunc<Unit, Unit>
  {
    /// <summary>
    /// The driver created in TeamsBotActionStart, kept for the finally step.
    /// </summary>
    public TeamsBotDriver Driver;

    internal DriverFinalizer(TeamsBotDriver driver)
    {
      Driver = driver;
    }
  }

  [Serializable]
  internal sealed partial class TeamsBotAwaitContinuation : FSharpFunc<Unit, Ply<ActionResult>>
  {
    public Field[] Fields;
    /// <summary>
    /// Awaiter of the string task whose result this continuation consumes together with Fields.
    /// </summary>
    public TaskAwaiter<string> Awaiter;

    internal TeamsBotAwaitContinuation(Field[] fields, TaskAwaiter<string> awaiter)
    {
      Fields = fields;
      Awaiter = awaiter;
    }
  }
}
