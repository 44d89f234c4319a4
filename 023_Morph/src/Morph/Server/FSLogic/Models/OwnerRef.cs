/*
 * Holds an immutable owner value made of a user id, a user name and a display name, with
 * field-by-field equality, ordering and hashing, plus conversion to and from XML and to short
 * display text. Instances come from the constructor, from Create, which fills in the display name
 * when none is given, or from NewFromXml, which reads back the three child elements that ToXml
 * writes. ToHumanReadable formats one owner, and Describe wraps it for an optional owner,
 * returning a fixed placeholder when there is none. Equality and ordering both check user id, then
 * user name, then display name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Microsoft.FSharp.Linq.RuntimeHelpers;

namespace Morph.Server.FSLogic.Models;

/// <summary>
/// Immutable snapshot of an owner user.
/// </summary>
[Serializable]
[RequireQualifiedAccess]
[CompilationMapping(SourceConstructFlags.RecordType)]
public sealed class OwnerRef : IEquatable<OwnerRef>, IStructuralEquatable, IComparable<OwnerRef>, IComparable, IStructuralComparable
{
    /// <summary>
    /// The three fields are set only by the constructor, and no member here writes them afterwards,
    /// so an instance keeps the values it was built with.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal UserId userId;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal UserName userName;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal string displayName;

    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public UserId UserId
    {
        [DebuggerNonUserCode] get
        {
            return userId;
        }
    }

    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public UserName UserName
    {
        [DebuggerNonUserCode] get
        {
            return userName;
        }
    }

    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public string DisplayName
    {
        [DebuggerNonUserCode] get
        {
            return displayName;
        }
    }

    /// <summary>
    /// Stores the arguments exactly as given, with no checks. A null display name is kept: it later
    /// hashes as 0 and sorts before any non-null name under ordinal comparison.
    /// </summary>
    [DynamicDependency(DynamicallyAccessedMemberTypes.PublicFields | DynamicallyAccessedMemberTypes.NonPublicFields | DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties, typeof(OwnerRef))]
    public OwnerRef(UserId userId, UserName userName, string displayName)
    {
        this.userId = userId;
        this.userName = userName;
        this.displayName = displayName;
    }

    public override string ToString()
    {
        // Uses F# structured printing with %+A, which lists each field by name rather than calling
        // any custom text form.
        return ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<OwnerRef, string>, Unit, string, string, OwnerRef>("%+A")).Invoke(this);
    }

    /// <summary>
    /// Orders by user id, then user name, then display name, and returns the first nonzero result
    /// unchanged. Callers should rely only on the sign of the result, not its size.
    /// </summary>
    public int CompareTo(OwnerRef obj)
    {
        if (this != null)
        {
            if (obj != null)
            {
                int compareTo = userId.CompareTo(obj.userId, LanguagePrimitives.GenericComparer);
                if (compareTo < 0)
                {
                    return compareTo;
                }
                if (compareTo > 0)
                {
                    return compareTo;
                }
                compareTo = userName.CompareTo(obj.userName, LanguagePrimitives.GenericComparer);
                if (compareTo < 0)
                {
                    return compareTo;
                }
                if (compareTo > 0)
                {
                    return compareTo;
                }
                // Display names are compared ordinally, so case matters. Two owners whose display
                // names differ only in letter case are unequal and are ordered by character code.
                return string.CompareOrdinal(displayName, obj.displayName);
            }
            return 1;
        }
        if (obj != null)
        {
            return -1;
        }
        return 0;
    }

    /// <summary>
    /// A non-null argument that is not an OwnerRef makes this cast throw InvalidCastException. A
    /// null argument reaches the typed overload and gives 1.
    /// </summary>
    public int CompareTo(object obj)
    {
        return CompareTo((OwnerRef)obj);
    }

    /// <summary>
    /// Same field order as the typed overload, but the supplied comparer is passed to the id and
    /// name comparisons. The display name is still compared ordinally, whatever comparer is
    /// supplied.
    /// </summary>
    public int CompareTo(object obj, IComparer comp)
    {
        OwnerRef ownerRef = (OwnerRef)obj;
        if (this != null)
        {
            if (ownerRef != null)
            {
                int num = userId.CompareTo(ownerRef.userId, comp);
                if (num < 0)
                {
                    return num;
                }
                if (num > 0)
                {
                    return num;
                }
                int num2 = userName.CompareTo(ownerRef.userName, comp);
                if (num2 < 0)
                {
                    return num2;
                }
                if (num2 > 0)
                {
                    return num2;
                }
                return string.CompareOrdinal(displayName, ownerRef.displayName);
            }
            return 1;
        }
        if (ownerRef != null)
        {
            return -1;
        }
        return 0;
    }

    public int GetHashCode(IEqualityComparer comp)
    {
        if (this != null)
        {
            // Folds display name, then user name, then user id into one running value. Each step
            // adds a fixed constant, the field's hash, and the running value shifted left 6 and
            // right 2, so every field affects all later steps. A null display name adds 0, and the
            // string hash ignores comp.
            int num = 0;
            string obj = displayName;
            num = -1640531527 + ((obj == null ? 0 : obj.GetHashCode()) + ((num << 6) + (num >> 2)));
            num = -1640531527 + (userName.GetHashCode(comp) + ((num << 6) + (num >> 2)));
            return -1640531527 + (userId.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        }
        return 0;
    }

    /// <summary>
    /// Routes through the F# generic equality comparer, so owners that Equals(object) treats as
    /// equal also get equal hashes.
    /// </summary>
    public sealed override int GetHashCode()
    {
        return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }

    /// <summary>
    /// Compares id and name through comp but compares the display name with plain ordinal string
    /// equality. Any mismatch returns false immediately.
    /// </summary>
    public bool Equals(OwnerRef obj, IEqualityComparer comp)
    {
        if (this != null)
        {
            if (obj != null)
            {
                if (userId.Equals(obj.userId, comp))
                {
                    if (userName.Equals(obj.userName, comp))
                    {
                        return string.Equals(displayName, obj.displayName);
                    }
                    return false;
                }
                return false;
            }
            return false;
        }
        return obj == null;
    }

    /// <summary>
    /// Any argument that is not an OwnerRef, including null, gives false without reaching the typed
    /// comparison.
    /// </summary>
    public bool Equals(object obj, IEqualityComparer comp)
    {
        OwnerRef ownerRef = obj as OwnerRef;
        if (ownerRef != null)
        {
            return Equals(ownerRef, comp);
        }
        return false;
    }

    /// <summary>
    /// Create a snapshot from explicit components. Display name falls back to user name string.
    /// </summary>
    public static OwnerRef Create(UserId userId, UserName userName, FSharpOption<string> fullName)
    {
        // A null fullName is F# None, and in that case the display name becomes the user name's
        // raw value. For example, a user name "user1" with None gives display name "user1", while
        // Some "Display" gives "Display".
        UserId item = userId;
        UserName item2 = userName;
        string result;
        if (fullName == null)
        {
            result = userName._value;
        }
        else
        {
            FSharpOption<string> fSharpOption = fullName;
            result = fSharpOption.Value;
        }
        return new OwnerRef(item, item2, result);
    }

    /// <summary>XML serializer</summary>
    public XElement ToXml(string name)
    {
        // Builds an element with the given name and adds a UserId child holding the id's ToString
        // text. It then passes the element to the helper twice: the inner UserName call runs
        // first, and the element it returns is what the DisplayName call receives.
        string text = "DisplayName";
        string text2 = displayName;

        UserName obj = userName;
        string value = obj._value;

        var xelement = new XElement(XName.Get(name));
        string value2;
        UserId obj2 = userId;
        value2 = obj2._id.ToString();
        xelement.Add(new XElement(XName.Get("UserId"), value2));

        return Helpers.Helper.xadd_sanitization_replace(text, text2, Helpers.Helper.xadd_sanitization_replace("UserName", value, xelement));
    }

    /// <summary>XML deserializer</summary>
    public static FSharpOption<OwnerRef> NewFromXml(XElement data)
    {
        // A null element yields None instead of throwing. Otherwise it reads the same three child
        // names that ToXml writes, leaving each value's parsing to xstr and the FromString
        // methods.
        if (data == null)
        {
            return null;
        }
        return FSharpOption<OwnerRef>.Some(new OwnerRef(UserId.FromString(Helpers.Helper.xstr(data, "UserId")), UserName.FromString(Helpers.Helper.xstr(data, "UserName")), Helpers.Helper.xstr(data, "DisplayName")));
    }

    public string ToHumanReadable()
    {
        // Formats "%s (%s)" with the display name first and the raw user name second. For example,
        // display name "Display" and user name "user1" give "Display (user1)".
        FSharpFunc<string, FSharpFunc<string, string>> obj = PrintfModule.PrintFormatToStringThen<FSharpFunc<string, FSharpFunc<string, string>>>(new PrintfFormat<FSharpFunc<string, FSharpFunc<string, string>>, Unit, string, string, Tuple<string, string>>("%s (%s)"));
        string arg = displayName;
        UserName obj2 = userName;
        return obj.Invoke(arg).Invoke(obj2._value);
    }

    /// <summary>Display helper for UI.</summary>
    public static string Describe(FSharpOption<OwnerRef> owner)
    {
        // None maps to None, and Some owner maps to Some of its human-readable text. A missing
        // owner therefore ends as the literal "none", and a present owner never does.
        FSharpOption<string> result;
        if (owner == null)
        {
            result = null;
        }
        else
        {
            FSharpOption<OwnerRef> fSharpOption = owner;
            OwnerRef value = fSharpOption.Value;
            result = FSharpOption<string>.Some(value.ToHumanReadable());
        }
        FSharpOption<string> fSharpOption2;
        if ((fSharpOption2 = result) != null)
        {
            return fSharpOption2.Value;
        }
        return "none";
    }

    /// <summary>
    /// Same checks as the comparer overload, but uses the default Equals of the id and name values.
    /// The display name is again compared ordinally.
    /// </summary>
    public bool Equals(OwnerRef obj)
    {
        if (this != null)
        {
            if (obj != null)
            {
                if (userId.Equals(obj.userId))
                {
                    if (userName.Equals(obj.userName))
                    {
                        return string.Equals(displayName, obj.displayName);
                    }
                    return false;
                }
                return false;
            }
            return false;
        }
        return obj == null;
    }

    /// <summary>
    /// Sealed so that derived types cannot change equality. A null argument or a non-OwnerRef
    /// argument gives false.
    /// </summary>
    public sealed override bool Equals(object obj)
    {
        OwnerRef ownerRef = obj as OwnerRef;
        if (ownerRef != null)
        {
            return Equals(ownerRef);
        }
        return false;
    }
}
