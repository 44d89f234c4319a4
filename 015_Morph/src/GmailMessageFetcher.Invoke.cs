// The Invoke bodies of the Gmail fetch closures declared in GmailMessageFetcher.cs, and the
// GmFetchedMessage-to-FetchedMessage mapping they end in.
using System;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.GoogleApi.Gmail.Dto;
using Morph.Engine.Email;
using Ply;

#nullable disable

internal static partial class GmailMessageFetcher
{
	/// <summary>
	/// Each part of the Gmail message becomes an option: null text and a missing date or size give None.
	/// </summary>
	internal static FSharpOption<FetchedMessage> ToFetchedMessage(GmFetchedMessage message, Unit unitVar)
	{
		return FSharpOption<FetchedMessage>.Some(new FetchedMessage(
			OptionModule.OfObj(message.From),
			OptionModule.OfObj(message.Recipient),
			OptionModule.OfObj(message.OtherRecipients),
			OptionModule.OfNullable(message.Received),
			OptionModule.OfObj(message.Subject),
			OptionModule.OfObj(message.TextBody),
			OptionModule.OfObj(message.HtmlBody),
			OptionModule.OfObj(message.MessageId),
			OptionModule.OfNullable(message.Size)));
	}

	/// <summary>
	/// The message as <see cref="ToFetchedMessage(GmFetchedMessage, Unit)"/> maps it, paired with the paths of its
	/// stored attachments.
	/// </summary>
	internal static FSharpOption<Tuple<FetchedMessage, string[]>> ToFetchedMessage(GmFetchedMessage message, string[] attachments, Unit unitVar)
	{
		return FSharpOption<Tuple<FetchedMessage, string[]>>.Some(Tuple.Create(ToFetchedMessage(message, unitVar).Value, attachments));
	}

	internal sealed partial class FetchMessageClosure
	{
		/// <summary>
		/// Fetches the whole message (not only its metadata).
		/// </summary>
		public override Ply<FSharpOption<FetchedMessage>> Invoke(Unit unitVar0)
		{
			TaskAwaiter<GmFetchedMessage> awaiter = Connector.gmailDriver.FetchMessage(Identity, false, Token).GetAwaiter();
			return TplPrimitives.Binder<FSharpOption<FetchedMessage>>.Await<TaskAwaiter<GmFetchedMessage>, GmFetchedMessage>(ref awaiter, new AwaitFetchedMessageClosure(awaiter));
		}
	}

	internal sealed partial class AwaitFetchedMessageClosure
	{
		public override Ply<FSharpOption<FetchedMessage>> Invoke(Unit unitVar0)
		{
			return FetchMessage(Awaiter.GetResult());
		}
	}

	internal sealed partial class MessageExistsClosure
	{
		/// <summary>
		/// ForceFetch is the caller's includeInline flag: when it is not set, image parts do not count as
		/// attachments (the driver's ignoreImages), as FetchWithLabelClosure stores image parts only when it is set.
		/// </summary>
		public override Ply<bool> Invoke(Unit unitVar0)
		{
			TaskAwaiter<bool> awaiter = Connector.gmailDriver.CheckMessageHasAttachments(Identity, !ForceFetch, Token).GetAwaiter();
			return TplPrimitives.Binder<bool>.Await<TaskAwaiter<bool>, bool>(ref awaiter, new AwaitBoolClosure(awaiter));
		}
	}

	internal sealed partial class AwaitBoolClosure
	{
		public override Ply<bool> Invoke(Unit unitVar0)
		{
			return TplPrimitives.ret<bool>(Awaiter.GetResult());
		}
	}

	internal sealed partial class FetchWithLabelClosure
	{
		/// <summary>
		/// LabelName is the folder the attachments are stored in; ForceFetch (the caller's includeInline) is passed
		/// as the driver's fetchImages flag.
		/// </summary>
		public override Ply<FSharpOption<Tuple<FetchedMessage, string[]>>> Invoke(Unit unitVar0)
		{
			TaskAwaiter<ValueTuple<GmFetchedMessage, string[]>> awaiter = Connector.gmailDriver.FetchMessageAndStoreAttachments(Identity, LabelName, ForceFetch, Token).GetAwaiter();
			return TplPrimitives.Binder<FSharpOption<Tuple<FetchedMessage, string[]>>>.Await<TaskAwaiter<ValueTuple<GmFetchedMessage, string[]>>, ValueTuple<GmFetchedMessage, string[]>>(ref awaiter, new AwaitFetchedWithLabelsClosure(awaiter));
		}
	}

	internal sealed partial class AwaitFetchedWithLabelsClosure
	{
		public override Ply<FSharpOption<Tuple<FetchedMessage, string[]>>> Invoke(Unit unitVar0)
		{
			return FetchMessageWithLabels(Awaiter.GetResult());
		}
	}
}
