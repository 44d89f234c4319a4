/*
 * Defines two data types for license handling. CustomerInfo is a four-field customer record with
 * structural equality, hashing and ordering. KeyError is a closed set of five key-problem cases
 * told apart by an integer tag. CustomerInfo orders field by field as number, name, email, then
 * the multi-account flag, and its hash mixes the same fields in the reverse order. KeyError keeps
 * one shared instance for each of its two payload-free cases and nested subclasses for the three
 * that carry an exception or text; its equality and hashing switch on the tag first, then cast to
 * the subclass to reach the payload.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;

namespace Morph.Engine.Licensing.Types
{
    /// <summary>
    /// Describes a deserialized Customer Info from Morph license
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class CustomerInfo : IEquatable<CustomerInfo>, IStructuralEquatable, IComparable<CustomerInfo>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// First key in ordering and the last field mixed into the hash; a null value is accepted,
        /// hashes as 0, and sorts before every non-null string under ordinal comparison.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string customerNumber;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string customerName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string customerEmail;

        /// <summary>
        /// Last tie-breaker in ordering and the first value mixed into the hash, where it
        /// contributes 1 or 0.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool isMultiAccountKey;

        /// <summary>
        /// Stores the arguments as given, with no checks, so any string may be null or empty.
        /// </summary>
        public CustomerInfo(string number, string name, string email, bool isMultiAccountKey)
        {
            customerNumber = number;
            customerName = name;
            customerEmail = email;
            this.isMultiAccountKey = isMultiAccountKey;
        }

        [CompilationMapping(SourceConstructFlags.Field, 0)]
        public string Number
        {
            [DebuggerNonUserCode]
            get { return customerNumber; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 1)]
        public string Name
        {
            [DebuggerNonUserCode]
            get { return customerName; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 2)]
        public string Email
        {
            [DebuggerNonUserCode]
            get { return customerEmail; }
        }

        [CompilationMapping(SourceConstructFlags.Field, 3)]
        public bool IsMultiAccountKey
        {
            [DebuggerNonUserCode]
            get { return isMultiAccountKey; }
        }

        public override string ToString()
        {
            // Renders the record through an F# printf format fetched from StringLookup by key;
            // KeyError.ToString asks for the same key.
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<CustomerInfo, string>, Unit, string, string, CustomerInfo>(StringLookup.LookupString(-1667707898))).Invoke(this);
        }

        /// <summary>
        /// Orders lexicographically by number, then name, then email, then flag, and returns at the
        /// first field that differs. A null argument sorts before any instance.
        /// </summary>
        public int CompareTo(CustomerInfo obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    // Ordinal comparison is case-sensitive and culture-independent, so "Z" sorts
                    // before "a", and the result may be any signed value, not only -1 or 1.
                    int numberOrder = string.CompareOrdinal(customerNumber, obj.customerNumber);
                    if (numberOrder < 0)
                    {
                        return numberOrder;
                    }
                    if (numberOrder > 0)
                    {
                        return numberOrder;
                    }
                    int nameOrder = string.CompareOrdinal(customerName, obj.customerName);
                    if (nameOrder < 0)
                    {
                        return nameOrder;
                    }
                    if (nameOrder > 0)
                    {
                        return nameOrder;
                    }
                    int emailOrder = string.CompareOrdinal(customerEmail, obj.customerEmail);
                    if (emailOrder < 0)
                    {
                        return emailOrder;
                    }
                    if (emailOrder > 0)
                    {
                        return emailOrder;
                    }
                    // Converts the flags to 0 or 1 and subtracts, so false sorts before true:
                    // this=true, other=false gives 1 - 0 = 1, and equal flags give 0.
                    bool thisFlag = isMultiAccountKey;
                    bool otherFlag = obj.isMultiAccountKey;
                    return (thisFlag ? 1 : 0) - (otherFlag ? 1 : 0);
                }
                // Any instance compares greater than null.
                return 1;
            }
            if (obj != null)
            {
                return -1;
            }
            return 0;
        }

        public int CompareTo(object obj)
        {
            // The cast throws InvalidCastException for an argument of another type. A null
            // argument passes through and yields 1.
            return CompareTo((CustomerInfo)obj);
        }

        /// <summary>
        /// The comparer argument is not consulted, so the result always matches
        /// CompareTo(CustomerInfo).
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            CustomerInfo other = (CustomerInfo)obj;
            if (this != null)
            {
                if ((CustomerInfo)obj != null)
                {
                    int numberOrder = string.CompareOrdinal(customerNumber, other.customerNumber);
                    if (numberOrder < 0)
                    {
                        return numberOrder;
                    }
                    if (numberOrder > 0)
                    {
                        return numberOrder;
                    }
                    int nameOrder = string.CompareOrdinal(customerName, other.customerName);
                    if (nameOrder < 0)
                    {
                        return nameOrder;
                    }
                    if (nameOrder > 0)
                    {
                        return nameOrder;
                    }
                    int emailOrder = string.CompareOrdinal(customerEmail, other.customerEmail);
                    if (emailOrder < 0)
                    {
                        return emailOrder;
                    }
                    if (emailOrder > 0)
                    {
                        return emailOrder;
                    }
                    bool thisFlag = isMultiAccountKey;
                    bool otherFlag = other.isMultiAccountKey;
                    return (thisFlag ? 1 : 0) - (otherFlag ? 1 : 0);
                }
                return 1;
            }
            if ((CustomerInfo)obj != null)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Folds the four fields into one int. Each step adds a fixed seed, the field's hash and a
        /// shifted mix of the running value (hash &lt;&lt; 6 plus hash &gt;&gt; 2). Overflow wraps
        /// silently. The comparer is not used: strings use their own GetHashCode, which agrees with
        /// the ordinal string equality used by Equals.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int hash = 0;
                // With hash starting at 0 the shift term is 0, so a true flag gives -1640531527 +
                // 1 = -1640531526 and a false flag leaves the seed alone.
                hash = -1640531527 + ((isMultiAccountKey ? 1 : 0) + ((hash << 6) + (hash >> 2)));
                int emailSeed = -1640531527;
                string fieldValue = customerEmail;
                int emailHash;
                // Null fields hash as 0, matching Equals, which treats two nulls as equal.
                if (fieldValue == null)
                {
                    emailHash = 0;
                }
                else
                {
                    emailHash = ((object)fieldValue).GetHashCode();
                }
                hash = emailSeed + (emailHash + ((hash << 6) + (hash >> 2)));
                int nameSeed = -1640531527;
                fieldValue = customerName;
                int nameHash;
                if (fieldValue == null)
                {
                    nameHash = 0;
                }
                else
                {
                    nameHash = ((object)fieldValue).GetHashCode();
                }
                hash = nameSeed + (nameHash + ((hash << 6) + (hash >> 2)));
                int numberSeed = -1640531527;
                fieldValue = customerNumber;
                int numberHash;
                if (fieldValue == null)
                {
                    numberHash = 0;
                }
                else
                {
                    numberHash = ((object)fieldValue).GetHashCode();
                }
                hash = numberSeed + (numberHash + ((hash << 6) + (hash >> 2)));
                return hash;
            }
            return 0;
        }

        public sealed override int GetHashCode()
        {
            // Delegates to the comparer overload, whose result doesn't depend on the comparer.
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Same result as Equals(CustomerInfo). Strings match only when ordinally identical,
        /// including case, and two nulls count as equal. A null argument gives false.
        /// </summary>
        public bool Equals(CustomerInfo obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (string.Equals(customerNumber, obj.customerNumber))
                    {
                        if (string.Equals(customerName, obj.customerName))
                        {
                            if (string.Equals(customerEmail, obj.customerEmail))
                            {
                                return isMultiAccountKey == obj.isMultiAccountKey;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }
            return obj == null;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            CustomerInfo self = this;
            // An argument that is null or of another type yields false without calling the typed
            // overload.
            CustomerInfo other = obj as CustomerInfo;
            if (other != null)
            {
                return self.Equals(other, comp);
            }
            return false;
        }

        /// <summary>
        /// Builds a new instance with three empty strings and a false flag on every access.
        /// Separate results are Equals-equal but are not the same reference.
        /// </summary>
        public static CustomerInfo Emtpy => new CustomerInfo(string.Empty, string.Empty, string.Empty, isMultiAccountKey: false);

        /// <summary>
        /// Checks fields in ordering order and stops at the first mismatch; all four must match for
        /// true.
        /// </summary>
        public bool Equals(CustomerInfo obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    if (string.Equals(customerNumber, obj.customerNumber))
                    {
                        if (string.Equals(customerName, obj.customerName))
                        {
                            if (string.Equals(customerEmail, obj.customerEmail))
                            {
                                return isMultiAccountKey == obj.isMultiAccountKey;
                            }
                            return false;
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }
            return obj == null;
        }

        public sealed override bool Equals(object obj)
        {
            // Null or non-CustomerInfo arguments return false, so Equals never throws on a type
            // mismatch.
            CustomerInfo other = obj as CustomerInfo;
            if (other != null)
            {
                return Equals(other);
            }
            return false;
        }
    }

    /// <summary>
    /// Enumerates potential problems with keys
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public class KeyError : IEquatable<KeyError>, IStructuralEquatable
    {
        /// <summary>
        /// Selects the case: 0 WrongExtension, 1 Missing, 2 NotAccessible, 3 Unreadable, 4 Invalid.
        /// Equality, hashing and the Is* properties all read this value, and each subclass
        /// constructor fixes it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int caseTag;

        /// <summary>
        /// The payload-free cases are shared instances created once, so WrongExtension and Missing
        /// return the same object on every access.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly KeyError wrongExtensionInstance = new KeyError(0);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly KeyError missingInstance = new KeyError(1);

        /// <summary>
        /// Internal, so callers outside the assembly get cases only through the static properties
        /// and New* factories, which keep tag and subclass in step.
        /// </summary>
        [DebuggerNonUserCode]
        internal KeyError(int tag)
        {
            caseTag = tag;
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static KeyError WrongExtension
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            [DebuggerNonUserCode]
            get { return wrongExtensionInstance; }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsWrongExtension
        {
            [DebuggerNonUserCode]
            get { return Tag == 0; }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static KeyError Missing
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            [DebuggerNonUserCode]
            get { return missingInstance; }
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsMissing
        {
            [DebuggerNonUserCode]
            get { return Tag == 1; }
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
        [DebuggerNonUserCode]
        public static KeyError NewNotAccessible(Exception item)
        {
            return new NotAccessible(item);
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsNotAccessible
        {
            [DebuggerNonUserCode]
            get { return Tag == 2; }
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 3)]
        [DebuggerNonUserCode]
        public static KeyError NewUnreadable(Exception item)
        {
            return new Unreadable(item);
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsUnreadable
        {
            [DebuggerNonUserCode]
            get { return Tag == 3; }
        }

        [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
        [DebuggerNonUserCode]
        public static KeyError NewInvalid(string item)
        {
            return new Invalid(item);
        }

        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsInvalid
        {
            [DebuggerNonUserCode]
            get { return Tag == 4; }
        }

        /// <summary>
        /// Reading Tag is the only step needed before casting to the matching subclass, as the
        /// hashing and equality switches do.
        /// </summary>
        [DebuggerNonUserCode]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Tag
        {
            [DebuggerNonUserCode]
            get { return caseTag; }
        }

        [SpecialName]
        [DebuggerNonUserCode]
        internal object __DebugDisplay()
        {
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<KeyError, string>, Unit, string, string, string>(StringLookup.LookupString(-1667696528))).Invoke(this);
        }

        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<KeyError, string>, Unit, string, string, KeyError>(StringLookup.LookupString(-1667707898))).Invoke(this);
        }

        /// <summary>
        /// Payload-free cases hash to their tag. The other cases start from the tag, mix in the
        /// payload hash once, and add the seed. Overflow wraps silently.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            if (this != null)
            {
                int hash = 0;
                switch (Tag)
                {
                    // Tags 0 and 1 have no payload, so equal tags already mean equal values and
                    // the tag is enough as a hash.
                    case 0:
                    case 1:
                        return caseTag;
                    case 2:
                        {
                            NotAccessible notAccessible = (NotAccessible)(object)this;
                            // With hash = 2 the shift term is 128 + 0, so the result is
                            // -1640531527 + exceptionHash + 128. Case 3 works the same way with 3:
                            // 192 + 0.
                            hash = 2;
                            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, notAccessible.cause) + ((hash << 6) + (hash >> 2)));
                            return hash;
                        }
                    case 3:
                        {
                            Unreadable unreadable = (Unreadable)(object)this;
                            hash = 3;
                            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, unreadable.cause) + ((hash << 6) + (hash >> 2)));
                            return hash;
                        }
                    case 4:
                        {
                            Invalid invalid = (Invalid)(object)this;
                            hash = 4;
                            // For Invalid with null text: 4 << 6 = 256 and 4 >> 2 = 1, so the hash
                            // is -1640531527 + 0 + 257 = -1640531270.
                            int seed = -1640531527;
                            string text = invalid.text;
                            int textHash;
                            if (text == null)
                            {
                                textHash = 0;
                            }
                            else
                            {
                                textHash = ((object)text).GetHashCode();
                            }
                            hash = seed + (textHash + ((hash << 6) + (hash >> 2)));
                            return hash;
                        }
                    default:
                        // Unreachable while only the five tags used by the constructors exist; it
                        // returns the raw tag.
                        return caseTag;
                }
            }
            return 0;
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Different tags are never equal. For equal tags, exception payloads are compared through
        /// the given comparer and Invalid text by ordinal string equality.
        /// </summary>
        public bool Equals(KeyError obj, IEqualityComparer comp)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    int thisTag = caseTag;
                    int otherTag = obj.caseTag;
                    if (thisTag == otherTag)
                    {
                        switch (Tag)
                        {
                            case 2:
                                {
                                    NotAccessible thisCase = (NotAccessible)(object)this;
                                    NotAccessible otherCase = (NotAccessible)(object)obj;
                                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, thisCase.cause, otherCase.cause);
                                }
                            case 3:
                                {
                                    Unreadable thisCase = (Unreadable)(object)this;
                                    Unreadable otherCase = (Unreadable)(object)obj;
                                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, thisCase.cause, otherCase.cause);
                                }
                            case 4:
                                {
                                    Invalid thisCase = (Invalid)(object)this;
                                    Invalid otherCase = (Invalid)(object)obj;
                                    return string.Equals(thisCase.text, otherCase.text);
                                }
                        }
                        // Tags 0 and 1 carry nothing further to compare, so matching tags suffice.
                        return true;
                    }
                    return false;
                }
                return false;
            }
            return obj == null;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            KeyError other = obj as KeyError;
            if (other != null)
            {
                return Equals(other, comp);
            }
            return false;
        }

        /// <summary>
        /// Same shape as the comparer overload, but exception payloads go through F# generic
        /// equality, which for Exception objects normally falls back to Object.Equals.
        /// </summary>
        public bool Equals(KeyError obj)
        {
            if (this != null)
            {
                if (obj != null)
                {
                    int thisTag = caseTag;
                    int otherTag = obj.caseTag;
                    if (thisTag == otherTag)
                    {
                        switch (Tag)
                        {
                            case 2:
                                {
                                    NotAccessible thisCase = (NotAccessible)(object)this;
                                    NotAccessible otherCase = (NotAccessible)(object)obj;
                                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(thisCase.cause, otherCase.cause);
                                }
                            case 3:
                                {
                                    Unreadable thisCase = (Unreadable)(object)this;
                                    Unreadable otherCase = (Unreadable)(object)obj;
                                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(thisCase.cause, otherCase.cause);
                                }
                            case 4:
                                {
                                    Invalid thisCase = (Invalid)(object)this;
                                    Invalid otherCase = (Invalid)(object)obj;
                                    return string.Equals(thisCase.text, otherCase.text);
                                }
                        }
                        return true;
                    }
                    return false;
                }
                return false;
            }
            return obj == null;
        }

        public sealed override bool Equals(object obj)
        {
            // Null or non-KeyError arguments give false before the typed comparison runs.
            KeyError other = obj as KeyError;
            if (other != null)
            {
                return Equals(other);
            }
            return false;
        }

        /// <summary>
        /// Wraps a NotAccessible value for the debugger; the case class names this type in its
        /// DebuggerTypeProxy attribute. The sibling views do the same for Invalid and Unreadable.
        /// </summary>
        [SpecialName]
        internal sealed class NotAccessibleDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal NotAccessible notAccessibleCase;

            [DebuggerNonUserCode]
            public NotAccessibleDebugView(NotAccessible error)
            {
                notAccessibleCase = error;
            }
        }

        [SpecialName]
        internal sealed class InvalidDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Invalid invalidCase;

            [DebuggerNonUserCode]
            public InvalidDebugView(Invalid error)
            {
                invalidCase = error;
            }
        }

        [SpecialName]
        internal sealed class UnreadableDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal Unreadable unreadableCase;

            [DebuggerNonUserCode]
            public UnreadableDebugView(Unreadable error)
            {
                unreadableCase = error;
            }
        }

        /// <summary>
        /// Case 4 carries a text describing why the key was rejected.
        /// </summary>
        [Serializable]
        [SpecialName]
        [DebuggerTypeProxy(typeof(InvalidDebugView))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class Invalid : KeyError
        {
            /// <summary>
            /// Exposed as Item and compared by ordinal string equality.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string text;

            [DebuggerNonUserCode]
            internal Invalid(string item)
                : base(4)
            {
                text = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
            [DebuggerNonUserCode]
            public string Item
            {
                [DebuggerNonUserCode]
                get { return text; }
            }
        }

        /// <summary>
        /// Case 2 wraps the exception raised when the key could not be accessed.
        /// </summary>
        [Serializable]
        [SpecialName]
        [DebuggerTypeProxy(typeof(NotAccessibleDebugView))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class NotAccessible : KeyError
        {
            /// <summary>
            /// Compared and hashed through F# generic equality and hashing rather than by reference
            /// alone.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly Exception cause;

            [DebuggerNonUserCode]
            internal NotAccessible(Exception item)
                : base(2)
            {
                cause = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
            [DebuggerNonUserCode]
            public Exception Item
            {
                [DebuggerNonUserCode]
                get { return cause; }
            }
        }

        /// <summary>
        /// Case 3 wraps the exception raised when the key could not be read; its tag is 3, distinct
        /// from NotAccessible even when the exceptions are equal.
        /// </summary>
        [Serializable]
        [SpecialName]
        [DebuggerTypeProxy(typeof(UnreadableDebugView))]
        [DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class Unreadable : KeyError
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly Exception cause;

            [DebuggerNonUserCode]
            internal Unreadable(Exception item)
                : base(3)
            {
                cause = item;
            }

            [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
            [DebuggerNonUserCode]
            public Exception Item
            {
                [DebuggerNonUserCode]
                get { return cause; }
            }
        }
    }
}
