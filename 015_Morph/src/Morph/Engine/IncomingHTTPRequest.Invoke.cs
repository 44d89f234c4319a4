// The Invoke bodies of the incoming request steps declared in IncomingHTTPRequest.cs.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Morph.Engine.Types;
using Morph.FSContracts;
using Ply;

namespace Morph.Engine
{
	internal static partial class IncomingHTTPRequest
	{
		/// <summary>
		/// The request the run session's input reader builds (a server run); without a reader, the action's own
		/// request container (none: an empty result).
		/// </summary>
		partial class RunClosure
		{
			public override Ply<ActionResult> Invoke(Unit unit)
			{
				FSharpOption<IRunSessionInputContainerBuilder> reader = context.RunSessionConfig.InputDataReader;
				if (reader == null)
				{
					return IncomingHTTPRequest.ToResult(action, action.RequestContainer);
				}
				TaskAwaiter<FSharpOption<IncomingRequestContainer>> awaiter = IncomingHTTPRequest.ReadRequest(context, reader.Value).GetAwaiter();
				return TplPrimitives.Binder<ActionResult>.Await<TaskAwaiter<FSharpOption<IncomingRequestContainer>>, FSharpOption<IncomingRequestContainer>>(ref awaiter, new RunContinuation(action, awaiter));
			}
		}

		partial class RunContinuation
		{
			public override Ply<ActionResult> Invoke(Unit unit)
			{
				return IncomingHTTPRequest.ToResult(action, awt.GetResult());
			}
		}

		partial class ReadRequestClosure
		{
			public override Ply<FSharpOption<IncomingRequestContainer>> Invoke(Unit unit)
			{
				TaskAwaiter<IncomingRequestContainer> awaiter = builder.BuildContainerAsync(context.CancellationToken).GetAwaiter();
				return TplPrimitives.Binder<FSharpOption<IncomingRequestContainer>>.Await<TaskAwaiter<IncomingRequestContainer>, IncomingRequestContainer>(ref awaiter, new ReadRequestContinuation(awaiter));
			}
		}

		partial class ReadRequestContinuation
		{
			public override Ply<FSharpOption<IncomingRequestContainer>> Invoke(Unit unit)
			{
				return new Ply<FSharpOption<IncomingRequestContainer>>(FSharpOption<IncomingRequestContainer>.Some(awt.GetResult()));
			}
		}

		/// <summary>
		/// The items of the request record that become columns, each under its own name: the ones the server puts
		/// there (021 IncomingHttpRequestDecomposer), as no file names other columns for them.
		/// </summary>
		internal static readonly IDictionary<string, string> RequestItemColumns = new Dictionary<string, string>
		{
			{ "requestIp", "requestIp" },
			{ "requestUrl", "requestUrl" },
			{ "requestHttpMethod", "requestHttpMethod" },
			{ "requestIdentity", "requestIdentity" },
		};
	}
}
