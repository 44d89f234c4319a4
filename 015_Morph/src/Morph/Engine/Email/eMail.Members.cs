using Microsoft.FSharp.Core;

namespace Morph.Engine.Email
{
    /// <summary>The names under which the IMAP search reads a filter: its read state, sender and subject parts.</summary>
    public sealed partial class MessagesFilter
    {
        internal MessagesReadStateFilter SeenFilter => readStateFilter;
        internal FSharpOption<string> FromFilter => senderFilter;
        internal FSharpOption<string> SubjectFilter => subjectFilter;
    }

    /// <summary>The seen-flag names of the read states: seen is Read, not seen is Unread.</summary>
    public sealed partial class MessagesReadStateFilter
    {
        internal bool IsSeen => IsRead;
        internal bool IsNotSeen => IsUnread;
    }
}
