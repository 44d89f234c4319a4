// The Invoke bodies of the closures declared in NtfyActions.cs.
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;
using Morph.DataDrivers.Ntfy;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;

internal static partial class NtfyActions
{
	/// <summary>
	/// Sends the message with the driver and, once Ntfy has answered, gives the action's fields
	/// unchanged.
	/// </summary>
	internal static Ply.Ply<ActionResult> SendNtfyMessage(EvaluationContext context, SendNtfyMessageAction action, Field[] fields, ParameterCollection parameters, ModelMetaDataset metadataset, NtfyDriver driver)
	{
		TaskAwaiter<string> awaiter = driver.SendMessage(action, parameters, metadataset, context.CancellationToken).GetAwaiter();
		return Ply.TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<string>, string>(ref awaiter, new NtfyFieldsClosure(fields, awaiter));
	}

	partial class NtfyDriverDisposer
	{
		/// <summary>
		/// The finally part of the driver's use block: disposes the driver when there is one.
		/// </summary>
		public override Unit Invoke(Unit unitVar)
		{
			if (Driver != null)
				Driver.Dispose();
			return null;
		}
	}

	partial class NtfyFieldsClosure
	{
		public override Ply.Ply<ActionResult> Invoke(Unit unitVar)
		{
			return CompletedResult(Fields, Awaiter.GetResult());
		}
	}
}
