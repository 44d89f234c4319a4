// The Invoke bodies of the incoming HTTP request closures declared in IncomingHTTPRequest.cs.
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Morph.Engine.Types;
using Morph.FSContracts;
using Ply;

namespace Morph.Engine
{
	internal static partial class IncomingHTTPRequest
	{
		internal sealed partial class RunClosure
		{
			/// <summary>
			/// A run started with input reads the request through the run's input builder; a run
			/// with none (a desktop run) takes the sample request the action holds, if any.
			/// </summary>
			public override Ply<ActionResult> Invoke(Unit unit)
			{
				FSharpOption<IRunSessionInputContainerBuilder> reader = context.RunSessionConfig.InputDataReader;
				if (reader == null)
				{
					return ToResult(action, action.RequestContainer);
				}
				TaskAwaiter<FSharpOption<IncomingRequestContainer>> awaiter = ReadRequest(context, reader.Value).GetAwaiter();
				return TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<FSharpOption<IncomingRequestContainer>>, FSharpOption<IncomingRequestContainer>>(ref awaiter, new RunContinuation(action, awaiter));
			}
		}

		internal sealed partial class RunContinuation
		{
			public override Ply<ActionResult> Invoke(Unit unit)
			{
				return ToResult(action, awt.GetResult());
			}
		}

		internal sealed partial class ReadRequestClosure
		{
			public override Ply<FSharpOption<IncomingRequestContainer>> Invoke(Unit unit)
			{
				TaskAwaiter<IncomingRequestContainer> awaiter = builder.BuildContainerAsync(context.CancellationToken).GetAwaiter();
				return TplPrimitives.Binder<FSharpOption<IncomingRequestContainer>>.Await<TaskAwaiter<IncomingRequestContainer>, IncomingRequestContainer>(ref awaiter, new ReadRequestContinuation(awaiter));
			}
		}

		internal sealed partial class ReadRequestContinuation
		{
			public override Ply<FSharpOption<IncomingRequestContainer>> Invoke(Unit unit)
			{
				return TplPrimitives.ret(FSharpOption<IncomingRequestContainer>.Some(awt.GetResult()));
			}
		}
	}
}
