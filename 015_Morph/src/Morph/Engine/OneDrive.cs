/*
 * Runs OneDrive command actions for the engine. The context overload of dvh starts
 * RunCommandClosure as a task. That closure resolves the OneDrive connector from the session's
 * shared connectors, the project's connectors and the module parameters. It then builds a driver
 * with the session's file session pool and runs ExecuteCommandClosure inside a try/finally, with
 * DriverDisposer as the finally step. ExecuteCommandClosure forwards to the dvh overload that
 * takes the token and driver. The two-argument dvh turns the returned fields into the action's
 * result, and FieldsAwaitState holds the awaiter for those fields.
 */
using System;
using System.Management.Automation;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;

using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.DataDrivers;
using Morph.DataDrivers.OneDrive;
using Morph.Engine.Types;
using Morph.FSContracts;

namespace Morph.Engine
{
	[CompilationMapping(SourceConstructFlags.Module)]
	static partial class OneDrive
    {
		#region *** OneDriveCommand ***

		/// <summary>
		/// Applies the listings
		/// </summary>
		internal static Ply.Ply<ActionResult> dvh(OneDriveCommandAction action, Field[] resultFields)
		{
			// Only the file and folder listings add the action's own fields; other commands return
			// the driver's fields as they are.
			var fields = action.CommandType == Morph.CSContracts.OneDriveCommandType.ListFiles || action.CommandType == Morph.CSContracts.OneDriveCommandType.ListFolders
						? action.NewFields(resultFields) 
						: resultFields;
			// No logs or warnings are reported; the final ActionResult argument is null.
			return new Ply.Ply<ActionResult>(new ActionResult(fields, new string[0], new Warning[0], null));		
		}

		[CompilationArgumentCounts(new int[] { 1, 1 })]
		internal static Task<ActionResult> dvh(EvaluationContext context, OneDriveCommandAction action)
		{
			// Nothing runs until runAsTask invokes RunCommandClosure; the returned Task completes
			// with the command's ActionResult.
			return Ply.TplPrimitives.runAsTask<ActionResult>(new RunCommandClosure(context, action));
		}


        [Serializable]
        internal sealed class RunCommandClosure : FSharpFunc<Unit, Ply.Ply<ActionResult>>
		{
			public EvaluationContext context;

			public OneDriveCommandAction action;

			[DebuggerNonUserCode]
			internal RunCommandClosure(EvaluationContext context, OneDriveCommandAction action)
			{
				this.context = context;
				this.action = action;
			}

			public override Ply.Ply<ActionResult> Invoke(Unit u)
			{
				// The project and token are read from the context once here and then passed on to
				// the execution closure.
				var project = context.Model.Project;
				var token = context.CancellationToken;
				var connections = (context.RunSessionConfig.SharedConnectorSet);
				// The connector is looked up using the session's shared connector set, the
				// project's own connectors and the module's parameters.
				var odConnection = action.DataConnectorDefinition.GetDataConnector<OneDriveDataConnector>(connections, project.DataConnectors, action.Module.Parameters);
                var driver = new OneDriveDriver(odConnection, context.RunSessionConfig.FileSessionPool);
				// The driver is created before the try, and DriverDisposer receives it, so the driver is
				// released whether the command succeeds, fails or is cancelled.
				return Ply.TplPrimitives.tryFinally<ActionResult>(new ExecuteCommandClosure(context, action, token, driver) ,
					(new DriverDisposer(driver)) );
			} 
		}

        [Serializable]
        internal sealed class ExecuteCommandClosure : FSharpFunc<Unit, Ply.Ply<ActionResult>>
		{
			public EvaluationContext context;

			public OneDriveCommandAction action;

			public CancellationToken token;

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public OneDriveDriver disposable;

			[DebuggerNonUserCode]
			internal ExecuteCommandClosure(EvaluationContext context, OneDriveCommandAction action, CancellationToken token, OneDriveDriver disposable)
			{
				this.context = context;
				this.action = action;
				this.token = token;
				this.disposable = disposable;
			}

			public override Ply.Ply<ActionResult> Invoke(Unit u)
			{
				// Passes the token captured in RunCommandClosure and the driver that
				// DriverDisposer will later release.
				return OneDrive.dvh(context, action, token, disposable );
			}
		}

        [Serializable]
        internal sealed partial class DriverDisposer : FSharpFunc<Unit, Unit>
		{
			/// <summary>
			/// The same driver instance that ExecuteCommandClosure used, held for the finally step.
			/// </summary>
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public OneDriveDriver disposable;

			[DebuggerNonUserCode]
			internal DriverDisposer(OneDriveDriver disposable)
			{
				this.disposable = disposable;
			}
		}

        [Serializable]
        internal sealed partial class FieldsAwaitState : FSharpFunc<Unit, Ply.Ply<ActionResult>>
		{
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public OneDriveCommandAction action;

			/// <summary>
			/// Awaiter for the driver's result fields, kept with the action that turns them into
			/// the final result.
			/// </summary>
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public TaskAwaiter<Field[]> awt;

			[DebuggerNonUserCode]
			internal FieldsAwaitState(OneDriveCommandAction action, TaskAwaiter<Field[]> awt)
			{
				this.action = action;
				this.awt = awt;
			}
		}

		#endregion
	}
}
