/*
 * Holds the outcome of a cursor-based mail fetch: a new cursor date and the fetched message IDs.
 * Equality, hashing and ordering are written out by hand through F# LanguagePrimitives, so the ID
 * arrays are compared by content, not by reference. Ordering looks at the cursor first and then
 * the IDs. FromMessages turns (id, date) tuples into string IDs through an F# function, and Empty
 * builds a result with no IDs.
 */
using Microsoft.FSharp.Core;

using System;
using System.Collections;
using System.Collections.Generic;

namespace Morph.Engine.Email
{
    /// <summary>
    /// uniform variant of DateTimeOrUidFetchData for IMAP/POP3/EXCHANGE unified in native cursor variant (where given mailbox metastructure was converted to)
    /// </summary>
    [Serializable]
    public sealed class FetchByCursorResult : IEquatable<FetchByCursorResult>, IStructuralEquatable, IComparable<FetchByCursorResult>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Both fields are read-only through properties, and the constructor stores the array as
        /// passed without copying it.
        /// </summary>
        internal DateTime cursor;
        internal string[] messageIds;

        public FetchByCursorResult(DateTime newCursor, string[] fetchedMessageIds)
        {
            cursor = newCursor;
            messageIds = fetchedMessageIds;
        }

        public DateTime NewCursor => cursor;
        public string[] FetchedMessageIds => messageIds;

        public override string ToString() => $"NewCursor: {NewCursor}, FetchedMessageIds.Count: {FetchedMessageIds.Length}";

        /// <summary>
        /// A null argument sorts before any instance. Cursors decide the order first, and only when
        /// cursors are equal are the ID arrays compared element by element.
        /// </summary>
        public int CompareTo(FetchByCursorResult obj)
        {
            if (obj is null)
                return 1;

            int result = DateTime.Compare(cursor, obj.cursor);
            if (result != 0)
                return result;

            return LanguagePrimitives.GenericComparisonWithComparer(LanguagePrimitives.GenericComparer, messageIds, obj.messageIds);
        }

        /// <summary>
        /// Because of the cast, a null argument reaches the null branch and returns 1, while an
        /// object of another type throws InvalidCastException.
        /// </summary>
        public int CompareTo(object obj) => CompareTo((FetchByCursorResult)obj);

        public int CompareTo(object obj, IComparer comp)
        {
            var other = (FetchByCursorResult)obj;
            if (other is null)
                return 1;

            int result = DateTime.Compare(cursor, other.cursor);
            if (result != 0)
                return result;

            return LanguagePrimitives.GenericComparisonWithComparer(comp, messageIds, other.messageIds);
        }

        /// <summary>
        /// Starts from zero and folds in the message ID hash and then the cursor hash. Each step
        /// adds a fixed constant and shifted copies of the running value, so arrays with equal
        /// contents hash alike.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            int hash = 0;
            hash = -1640531527 + (LanguagePrimitives.GenericHashWithComparer(comp, messageIds) + ((hash << 6) + (hash >> 2)));
            hash = -1640531527 + (LanguagePrimitives.GenericHashWithComparer(comp, cursor) + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        public override int GetHashCode() => GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public bool Equals(FetchByCursorResult obj, IEqualityComparer comp)
        {
            if (obj is null)
                return false;

            // Checks the same two fields the hash uses, so results that are equal also hash
            // equally.
            return DateTime.Equals(cursor, obj.cursor)
                && LanguagePrimitives.GenericEqualityWithComparer(comp, messageIds, obj.messageIds);
        }

        public bool Equals(object obj, IEqualityComparer comp) => obj is FetchByCursorResult other && Equals(other, comp);

        public static FetchByCursorResult Empty(DateTime newCursor) => new FetchByCursorResult(newCursor, Array.Empty<string>());

        /// <summary>
        /// For messages [(a, 10:00), (b, 09:00)] the cursor becomes 10:00, taken from the first
        /// element only, and the IDs become converter(a), converter(b) in input order. An empty
        /// array keeps previousCursor, yields no IDs and never invokes the converter. Null messages
        /// throws ArgumentNullException.
        /// </summary>
        public static FetchByCursorResult FromMessages<TMessageId>(
            FSharpFunc<Tuple<TMessageId, DateTime>, string> messageIdConverter, 
            DateTime previousCursor, 
            Tuple<TMessageId, DateTime>[] messages)
        {
            if (null == messages)
                throw new ArgumentNullException(nameof(messages));

            if (messages.Length > 0)
            {
                var latestCursor = messages[0].Item2;

                string[] msgs = new string[messages.Length];

                DateTime cursor = latestCursor;

                for (int i = 0; i < msgs.Length; i++)
                {
                    msgs[i] = messageIdConverter.Invoke(messages[i]);
                }
                return new FetchByCursorResult(cursor, msgs);
            }
            return new FetchByCursorResult(previousCursor, Array.Empty<string>());
        }

        public bool Equals(FetchByCursorResult obj)
        {
            if (obj is null)
                return false;

            // F# ER equality compares the arrays element by element, so two results holding
            // separately allocated but identical ID arrays are equal.
            return DateTime.Equals(cursor, obj.cursor)
                && LanguagePrimitives.GenericEqualityER(messageIds, obj.messageIds);
        }

        public override bool Equals(object obj) => obj is FetchByCursorResult other && Equals(other);
    }
}
