using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.DataDrivers.Ntfy;
using Morph.DataServices;
using Morph.DataServices.Expressions;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;

internal static partial class NtfyActions
{
	internal static Ply.Ply<ActionResult> CompletedResult(Field[] flds, string msgText)
	{
		return new Ply.Ply<ActionResult>(new ActionResult(flds, Array.Empty<string>(), Array.Empty<Warning>(), null));
	}

	internal static Task<ActionResult> RunNtfyAction(EvaluationContext ec, SendNtfyMessageAction ac)
	{
		return Ply.TplPrimitives.runAsTask<ActionResult>(new NtfyActionRunner(ec, ac));
	}

	[Serializable]
	internal sealed class NtfySendClosure : FSharpFunc<Unit, Ply.Ply<ActionResult>>
	{
		public EvaluationContext Context;

		public SendNtfyMessageAction Action;

		public Field[] Fields;

		public ParameterCollection Parameters;

		public ModelMetaDataset Metadataset;

		public NtfyDriver Driver;

		internal NtfySendClosure(EvaluationContext context, SendNtfyMessageAction action, Field[] fields, ParameterCollection parameters, ModelMetaDataset metadataset, NtfyDriver driver)
		{
			Context = context;
			Action = action;
			Fields = fields;
			Parameters = parameters;
			Metadataset = metadataset;
			Driver = driver;
		}

		public override Ply.Ply<ActionResult> Invoke(Unit unit)
		{
			return NtfyActions.SendNtfyMessage(Context, Action, Fields, Parameters, Metadataset, Driver);
		}
	}

	[Serializable]
	internal sealed class NtfyActionRunner : FSharpFunc<Unit, Ply.Ply<ActionResult>>
	{
		public EvaluationContext Context;

		public SendNtfyMessageAction Action;

		internal NtfyActionRunner(EvaluationContext context, SendNtfyMessageAction action)
		{
			Context = context;
			Action = action;
		}

		public override Ply.Ply<ActionResult> Invoke(Unit unit)
		{
			Tuple<Dataset, Field[], int> properties = Action.Properties;
			Field[] flds = properties.Item2;
			ParameterCollection pars = Action.Module.Parameters;
			ModelMetaDataset firstInput = Action.FirstInput;

			// The connector is required even when UseConnector is false. In that case the driver
			// is created without it.
			NtfyDataConnector ntfyConnector = Context.RequireConnector<NtfyDataConnector>(Action);
			NtfyDriver ndd;
			if (Action.UseConnector)
			{
				ndd = new NtfyDriver(ntfyConnector);
			}
			else
			{
				ndd = new NtfyDriver((NtfyDataConnector)null);
			}

			// tryFinally makes the disposer run whether the send completes or fails.
			return Ply.TplPrimitives.tryFinally<ActionResult>(
				new NtfySendClosure(Context, Action, flds, pars, firstInput, ndd),
				new NtfyDriverDisposer(ndd));
		}
	}

	[Serializable]
	internal sealed partial class NtfyDriverDisposer : FSharpFunc<Unit, Unit>
	{
		public NtfyDriver Driver;

		internal NtfyDriverDisposer(NtfyDriver driver)
		{
			Driver = driver;
		}
	}

	[Serializable]
	internal sealed partial class NtfyFieldsClosure : FSharpFunc<Unit, Ply.Ply<ActionResult>>
	{
		public Field[] Fields;

		public System.Runtime.CompilerServices.TaskAwaiter<string> Awaiter;

		internal NtfyFieldsClosure(Field[] fields, System.Runtime.CompilerServices.TaskAwaiter<string> awaiter)
		{
			Fields = fields;
			Awaiter = awaiter;
		}
	}
}
