/*
 * Identifies one stored mutable state by connector id, state type id and an optional dynamic id.
 * Keys are built from a type id given directly or from the serializer's type id for a state
 * instance or type. ToString and FromString turn the type and dynamic parts into an escaped text
 * form; the connector id stays outside that text. Equality and hashing use all three parts, so
 * keys can index dictionaries.
 */
using System;
using System.Linq;
using Morph.CSContracts.MutableStates;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.MutableStateProvider
{
    public class MutableStateCompositeKey : IEquatable<MutableStateCompositeKey>
    {
        /// <summary>
        /// A key whose connector id equals this tag counts as a shared-memory key rather than one
        /// tied to a real connector.
        /// </summary>
        public static readonly Guid GlobalMemoryTag = Guid.Parse("beef2137-1543-abcd-aaaa-111111111010");

        public MutableStateCompositeKey(Guid connectorId, string staticTypeId, string dynamicId)
        {
            DynamicId = dynamicId;
            StaticTypeId = staticTypeId;
            ConnectorId = connectorId;
        }

        public string StaticTypeId { get; }

        public string DynamicId { get; }

        public Guid ConnectorId { get; }

        public bool IsSharedMemoryKey => ConnectorId == GlobalMemoryTag;

        public static MutableStateCompositeKey ForTypeId(Guid connectorId, string typeId, string itemDynamicId)
        {
            return new MutableStateCompositeKey(connectorId, typeId, itemDynamicId);
        }

        public static MutableStateCompositeKey ForMutableState(MutableState itemState, Guid connectorId, string itemDynamicId)
        {
            string typeId = MutableStateSerializer.GetStateTypeId(itemState);
            return new MutableStateCompositeKey(connectorId, typeId, itemDynamicId);
        }

        public static MutableStateCompositeKey ForMutableStateType<TMutableState>(Guid connectorId, string dynamicId)
            where TMutableState : MutableState
        {
            return new MutableStateCompositeKey(connectorId, MutableStateSerializer.GetStateTypeId<TMutableState>(), dynamicId);
        }

        public static MutableStateCompositeKey FromString(Guid connectorId, string source)
        {
            // Unescapes the whole text first, reversing the Uri.EscapeDataString step in ToString,
            // before the per-segment split and unescape.
            source = Uri.UnescapeDataString(source ?? String.Empty);

            string[] segments = StringUtil.SplitAndUnescape(source, '-').ToArray();
            // Only exactly two segments yield a dynamic id; a single segment such as "A" gives
            // type "A" with a null dynamic id.
            return new MutableStateCompositeKey(connectorId, segments[0], segments.Length == 2 ? segments[1] : null);
        }

        private string ToJoinedString(char separatorChar)
        {
            // A null or whitespace dynamic id is left out, so such a key's text is the type id
            // alone and parses back with a null dynamic id.
            string[] segments = String.IsNullOrWhiteSpace(DynamicId)
                ? new[] { this.StaticTypeId }
                : new[] { this.StaticTypeId, this.DynamicId };

            return StringUtil.JoinAndEscape(separatorChar, segments);
        }

        public override string ToString()
        {
            return Uri.EscapeDataString(ToJoinedString('-'));
        }

        public bool Equals(MutableStateCompositeKey other)
        {
            if (ReferenceEquals(null, other))
                return false;
            if (ReferenceEquals(this, other))
                return true;

            // The connector id is compared too, so equal text forms under different connectors are
            // different keys.
            return StaticTypeId == other.StaticTypeId && DynamicId == other.DynamicId && ConnectorId.Equals(other.ConnectorId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != this.GetType())
                return false;

            return Equals((MutableStateCompositeKey)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the same three fields Equals compares, with null strings hashing as
                // zero, so equal keys hash alike.
                var hashCode = (StaticTypeId != null ? StaticTypeId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DynamicId != null ? DynamicId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ ConnectorId.GetHashCode();
                return hashCode;
            }
        }
    }
}
