/*
 * Applies the first string to a two-argument curried callback and wraps the returned one-argument
 * function in a MessageHandler, so the second string can follow with a further Invoke.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;

[Serializable]
internal sealed class CurriedMessageHandler : FSharpFunc<string, FSharpFunc<string, Unit>>
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public FSharpFunc<string, FSharpFunc<string, Unit>> curriedCallback;

	[DebuggerNonUserCode]
	internal CurriedMessageHandler(FSharpFunc<string, FSharpFunc<string, Unit>> curriedCallback)
	{
		this.curriedCallback = curriedCallback;
	}

	public override FSharpFunc<string, Unit> Invoke(string message)
	{
		FSharpFunc<string, Unit> next = curriedCallback.Invoke(message);
		return new MessageHandler(next);
	}
}
