using System;
using Microsoft.FSharp.Core;
using Morph.Engine.Email;

/// <summary>
/// Builds fetch-by-cursor results from the messages returned by a message finder.
/// </summary>
internal static partial class CursorFetchFactory
{
    /// <summary>
    /// Wraps the given messages into a result that covers the data up to the given time.
    /// </summary>
    internal static Ply.Ply<FetchByCursorResult> FetchByCursorAt<TFolder, TMessageId>(
        IMessagesFinder<TFolder, TMessageId> finder,
        DateTime scrapeTillDate,
        Tuple<TMessageId, DateTime>[] messages)
    {
        // The result is wrapped in an already-completed Ply, so no asynchronous work happens here
        // and the messages array is passed through as given.
        return new Ply.Ply<FetchByCursorResult>(
            FetchByCursorResult.FromMessages<TMessageId>(SelectMessageId(finder), scrapeTillDate, messages));
    }

    /// <summary>
    /// Wraps the given messages into a result that covers the data up to the finder's current time.
    /// </summary>
    internal static Ply.Ply<FetchByCursorResult> FetchByCursorNow<TFolder, TMessageId>(
        IMessagesFinder<TFolder, TMessageId> finder,
        Tuple<TMessageId, DateTime>[] messages)
    {
        // The coverage time is read from the finder's clock at call time, so two calls with the
        // same messages can yield different coverage times.
        return new Ply.Ply<FetchByCursorResult>(
            FetchByCursorResult.FromMessages<TMessageId>(SelectMessageId(finder), finder.GetCurrentTime(), messages));
    }

    /// <summary>
    /// Wraps the given messages into a result that covers the data up to the given time.
    /// </summary>
    internal static Ply.Ply<FetchByCursorResult> FetchByCursorWithTime<TFolder, TMessageId>(
        DateTime scrapeTillDate,
        IMessagesFinder<TFolder, TMessageId> finder,
        Tuple<TMessageId, DateTime>[] messages)
    {
        // Same as FetchByCursorAt with the parameters reordered; the time comes first so it can be
        // partially applied before the finder and messages.
        return new Ply.Ply<FetchByCursorResult>(
            FetchByCursorResult.FromMessages<TMessageId>(SelectMessageId(finder), scrapeTillDate, messages));
    }

    /// <summary>
    /// Adapts the finder's id formatter into an F# function over (id, time) pairs; the time part of
    /// each pair is ignored here.
    /// </summary>
    private static FSharpFunc<Tuple<TMessageId, DateTime>, string> SelectMessageId<TFolder, TMessageId>(
        IMessagesFinder<TFolder, TMessageId> finder)
    {
        return FSharpFunc<Tuple<TMessageId, DateTime>, string>.FromConverter(
            message => finder.MessageIdToString(message.Item1));
    }
}
