/*
 * Turns Gmail fetch results into engine FetchedMessage options wrapped in Ply values, and defines
 * closure classes that carry the state for fetch and existence checks. A null message becomes
 * None, which is the null FSharpOption, and is not an error. The closures hold a provider, a
 * message identity, a cancellation token and optional flags, or a task awaiter whose result feeds
 * these conversions.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.GoogleApi.Gmail.Dto;
using Morph.Engine.Email;

internal static partial class GmailMessageFetcher
{
	/// <summary>
	/// A null message yields None; otherwise ToFetchedMessage converts it with its second argument
	/// set to null, and the option is wrapped directly in a Ply.
	/// </summary>
	internal static Ply.Ply<FSharpOption<FetchedMessage>> FetchMessage(GmFetchedMessage message)
	{
		FSharpOption<FetchedMessage> result;
		if (message == null)
		{
			result = null;
		}
		else
		{
			result = ToFetchedMessage(message, null);
		}
		return new Ply.Ply<FSharpOption<FetchedMessage>>(result);
	}

	/// <summary>
	/// Same as FetchMessage, but the labels returned with the message are passed on and kept in the
	/// resulting tuple.
	/// </summary>
	internal static Ply.Ply<FSharpOption<Tuple<FetchedMessage, string[]>>> FetchMessageWithLabels(ValueTuple<GmFetchedMessage, string[]> fetched)
	{
		GmFetchedMessage message = fetched.Item1;
		string[] labels = fetched.Item2;
		FSharpOption<Tuple<FetchedMessage, string[]>> result;
		if (message == null)
		{
			result = null;
		}
		else
		{
			result = ToFetchedMessage(message, labels, null);
		}
		return new Ply.Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>(result);
	}

	[Serializable]
	internal sealed partial class FetchMessageClosure : FSharpFunc<Unit, Ply.Ply<FSharpOption<FetchedMessage>>>
	{
		/// <summary>
		/// Provider, message identity and cancellation token captured for a deferred single-message
		/// fetch.
		/// </summary>
		public GmailMessageProvider Connector;

		public GmailMessageIdentity Identity;

		public CancellationToken Token;

		[DebuggerNonUserCode]
		internal FetchMessageClosure(GmailMessageProvider connector, GmailMessageIdentity identity, CancellationToken token)
		{
			Connector = connector;
			Identity = identity;
			Token = token;
		}
	}

	[Serializable]
	internal sealed partial class AwaitBoolClosure : FSharpFunc<Unit, Ply.Ply<bool>>
	{
		/// <summary>
		/// Holds the awaiter of a Boolean task, so its result can be read when the closure runs.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public TaskAwaiter<bool> Awaiter;

		[DebuggerNonUserCode]
		internal AwaitBoolClosure(TaskAwaiter<bool> awaiter)
		{
			Awaiter = awaiter;
		}
	}

	[Serializable]
	internal sealed partial class MessageExistsClosure : FSharpFunc<Unit, Ply.Ply<bool>>
	{
		/// <summary>
		/// Captures what an existence check needs; ForceFetch is carried through with the provider,
		/// identity and token.
		/// </summary>
		public GmailMessageProvider Connector;

		public GmailMessageIdentity Identity;

		public bool ForceFetch;

		public CancellationToken Token;

		[DebuggerNonUserCode]
		internal MessageExistsClosure(GmailMessageProvider connector, GmailMessageIdentity identity, bool forceFetch, CancellationToken token)
		{
			Connector = connector;
			Identity = identity;
			ForceFetch = forceFetch;
			Token = token;
		}
	}

	[Serializable]
	internal sealed partial class FetchWithLabelClosure : FSharpFunc<Unit, Ply.Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>>
	{
		/// <summary>
		/// Captures a fetch that also names a label, along with the ForceFetch flag and
		/// cancellation token.
		/// </summary>
		public GmailMessageProvider Connector;

		public GmailMessageIdentity Identity;

		public string LabelName;

		public bool ForceFetch;

		public CancellationToken Token;

		[DebuggerNonUserCode]
		internal FetchWithLabelClosure(GmailMessageProvider connector, GmailMessageIdentity identity, string labelName, bool forceFetch, CancellationToken token)
		{
			Connector = connector;
			Identity = identity;
			LabelName = labelName;
			ForceFetch = forceFetch;
			Token = token;
		}
	}

	[Serializable]
	internal sealed partial class AwaitFetchedWithLabelsClosure : FSharpFunc<Unit, Ply.Ply<FSharpOption<Tuple<FetchedMessage, string[]>>>>
	{
		/// <summary>
		/// Awaiter for a task giving the raw message and its labels, the pair that
		/// FetchMessageWithLabels converts.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public TaskAwaiter<ValueTuple<GmFetchedMessage, string[]>> Awaiter;

		[DebuggerNonUserCode]
		internal AwaitFetchedWithLabelsClosure(TaskAwaiter<ValueTuple<GmFetchedMessage, string[]>> awaiter)
		{
			Awaiter = awaiter;
		}
	}

	[Serializable]
	internal sealed partial class AwaitFetchedMessageClosure : FSharpFunc<Unit, Ply.Ply<FSharpOption<FetchedMessage>>>
	{
		/// <summary>
		/// Awaiter for a task giving the raw message that FetchMessage converts.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public TaskAwaiter<GmFetchedMessage> Awaiter;

		[DebuggerNonUserCode]
		internal AwaitFetchedMessageClosure(TaskAwaiter<GmFetchedMessage> awaiter)
		{
			Awaiter = awaiter;
		}
	}
}
