/*
 * Wraps a one-argument string callback and forwards each message unchanged, completing the
 * two-step call begun by CurriedMessageHandler.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;

[Serializable]
internal sealed class MessageHandler : FSharpFunc<string, Unit>
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public FSharpFunc<string, Unit> callback;

	[DebuggerNonUserCode]
	internal MessageHandler(FSharpFunc<string, Unit> callback)
	{
		this.callback = callback;
	}

	public override Unit Invoke(string message)
	{
		return callback.Invoke(message);
	}
}
