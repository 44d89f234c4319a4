using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Which project parameters a project details request returns: all of them, or only the named ones.
/// Union shape as F# compiles it (IncludeAll, NewSpecific, IsIncludeAll, IsSpecific, Tag, Specific.Item),
/// with structural equality (names compared element by element, in order).
/// </summary>
[Serializable]
public abstract class ParameterFilter : IEquatable<ParameterFilter>, IStructuralEquatable
{
    internal static readonly ParameterFilter _unique_IncludeAll = new _IncludeAll();

    internal ParameterFilter()
    {
    }

    public static ParameterFilter IncludeAll => _unique_IncludeAll;

    public bool IsIncludeAll => this is _IncludeAll;

    public static ParameterFilter NewSpecific(string[] item) => new Specific(item);

    public bool IsSpecific => this is Specific;

    public int Tag => this is Specific ? 1 : 0;

    [Serializable]
    internal class _IncludeAll : ParameterFilter
    {
        internal _IncludeAll()
        {
        }
    }

    [Serializable]
    public class Specific : ParameterFilter
    {
        internal readonly string[] item;

        internal Specific(string[] item)
        {
            this.item = item;
        }

        public string[] Item => item;
    }

    public bool Equals(ParameterFilter obj)
    {
        if (obj is null || Tag != obj.Tag)
        {
            return false;
        }
        if (this is Specific a)
        {
            string[] x = a.item, y = ((Specific)obj).item;
            return x == null ? y == null : y != null && x.SequenceEqual(y, StringComparer.Ordinal);
        }
        return true;
    }

    public override bool Equals(object obj) => obj is ParameterFilter other && Equals(other);

    public bool Equals(object other, IEqualityComparer comparer) => Equals(other);

    public override int GetHashCode()
    {
        if (this is Specific a && a.item != null)
        {
            int hash = 1;
            foreach (string name in a.item)
            {
                hash = -1640531527 + ((name?.GetHashCode() ?? 0) + ((hash << 6) + (hash >> 2)));
            }
            return hash;
        }
        return Tag;
    }

    public int GetHashCode(IEqualityComparer comparer) => GetHashCode();

    public override string ToString() =>
        this is Specific a ? "Specific [|" + string.Join("; ", (a.item ?? Array.Empty<string>()).Select(n => "\"" + n + "\"")) + "|]" : "IncludeAll";
}
