/*
 * Holds one OData column as a name string and a type-name string and gives it value semantics. Two
 * columns are equal when both strings match ordinally, they sort by name and then by type name
 * with ordinal comparison, and the hash mixes both strings. The typed and object overloads of
 * Equals and CompareTo all lead into the same field-by-field logic. The structural overloads that
 * take an IComparer or IEqualityComparer never consult it. The endpoint configuration loader
 * builds one instance for each Column element in its XML.
 */
using System.Diagnostics;
using Microsoft.FSharp.Core;
using System.Collections;
using System;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    [Serializable()]
    public sealed class ODataColumn : IEquatable<ODataColumn>, IStructuralEquatable, IComparable<ODataColumn>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// Saved with the instance because the class is [Serializable], hidden from the debugger
        /// view, and exposed read-only through Name.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string name;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string typeName;
        /// <summary>
        /// Both strings are stored as given, and null is accepted: equality, ordering and hashing
        /// each handle a null field without throwing.
        /// </summary>
        public ODataColumn(string name, string type)
        {
            this.name = name;
            this.typeName = type;
        }
        public string Name
        {
            [DebuggerNonUserCode]
            get
            {
                return name;
            }
        }
        public string Type
        {
            [DebuggerNonUserCode]
            get
            {
                return typeName;
            }
        }
        public override string ToString()
        {
            // Text formatting is delegated to the F# printf engine with the structured %+A
            // specifier rather than being assembled here.
            return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ODataColumn, string>>(new PrintfFormat<FSharpFunc<ODataColumn, string>, Unit, string, string, ODataColumn>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Orders by name first and only looks at the type name on a tie, both compared ordinally
        /// and case-sensitively. For example, ("Id","Int32") against ("Id","String") ties on name,
        /// then 'I' before 'S' gives a negative result. ("b",…) against ("A",…) is positive because
        /// 'b' (98) comes after 'A' (65). A null argument sorts before this instance and yields 1.
        /// </summary>
        public int CompareTo(ODataColumn obj)
        {
            bool flag = this == null;
            if (flag)
            {
                bool flag2 = obj == null;
                int result;
                if (flag2)
                {
                    result = 0;
                }
                else
                {
                    result = -1;
                }
                return result;
            }
            bool flag3 = obj == null;
            int result2;
            if (flag3)
            {
                result2 = 1;
            }
            else
            {
                IComparer gcomparer = LanguagePrimitives.GenericComparer;
                // CompareOrdinal can return any signed value, not just -1, 0 or 1, and that value
                // is passed straight through to the caller.
                int num = string.CompareOrdinal(name, obj.name);
                bool flag4 = num < 0;
                if (flag4)
                {
                    result2 = num;
                }
                else
                {
                    bool flag5 = num > 0;
                    if (flag5)
                    {
                        result2 = num;
                    }
                    else
                    {
                        gcomparer = LanguagePrimitives.GenericComparer;
                        result2 = string.CompareOrdinal(typeName, obj.typeName);
                    }
                }
            }
            return result2;
        }

        public int CompareTo(object obj)
        {
            // An argument of another type makes the cast throw InvalidCastException, while null
            // casts to null and yields 1.
            return this.CompareTo((ODataColumn)obj);
        }

        /// <summary>
        /// Produces the same ordering as CompareTo(ODataColumn); the supplied comparer plays no
        /// part in the result.
        /// </summary>
        public int CompareTo(object obj, IComparer comp)
        {
            ODataColumn obj2 = (ODataColumn)obj;
            bool flag = this == null;
            if (flag)
            {
                bool flag2 = (ODataColumn)obj == null;
                int result;
                if (flag2)
                {
                    result = 0;
                }
                else
                {
                    result = -1;
                }
                return result;
            }
            bool flag3 = (ODataColumn)obj == null;
            int result2;
            if (flag3)
            {
                result2 = 1;
            }
            else
            {
                int num = string.CompareOrdinal(name, obj2.name);
                bool flag4 = num < 0;
                if (flag4)
                {
                    result2 = num;
                }
                else
                {
                    bool flag5 = num > 0;
                    if (flag5)
                    {
                        result2 = num;
                    }
                    else
                    {
                        result2 = string.CompareOrdinal(typeName, obj2.typeName);
                    }
                }
            }
            return result2;
        }

        /// <summary>
        /// Folds typeName in first and then name, each step adding a fixed constant, the string's
        /// own hash (0 for null) and shifted copies of the running value. Plain string hashing
        /// agrees with the ordinal string.Equals used in Equals.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            bool flag = this == null;
            int result;
            if (flag)
            {
                result = 0;
            }
            else
            {
                int num = 0;
                // Since num is still 0 here, both shift terms are 0 and num becomes just the
                // constant plus typeName's hash.
                num = -1640531527 + ((typeName != null) ? typeName.GetHashCode() : 0) + ((num << 6) + (num >> 2));
                num = -1640531527 + ((name != null) ? name.GetHashCode() : 0) + ((num << 6) + (num >> 2));
                result = num;
            }
            return result;
        }

        public override int GetHashCode()
        {
            return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        /// <summary>
        /// Equal only when name and typeName both match under case-sensitive string.Equals; comp is
        /// not used.
        /// </summary>
        public bool Equals(ODataColumn obj, IEqualityComparer comp)
        {
            bool flag = this == null;
            bool result;
            if (flag)
            {
                result = (obj == null);
            }
            else
            {
                bool flag2 = obj == null;
                if (flag2)
                {
                    result = false;
                }
                else
                {
                    bool flag3 = !string.Equals(name, obj.name);
                    result = (!flag3 && string.Equals(typeName, obj.typeName));
                }
            }
            return result;
        }

        /// <summary>
        /// Null or any object that is not an ODataColumn is unequal before comp is even passed on.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            ODataColumn current = this;
            ODataColumn odataColumn = obj as ODataColumn;
            bool flag = odataColumn != null;
            return flag && current.Equals(odataColumn, comp);
        }

        public bool Equals(ODataColumn obj)
        {
            bool flag = this == null;
            bool result;
            if (flag)
            {
                result = (obj == null);
            }
            else
            {
                bool flag2 = obj == null;
                if (flag2)
                {
                    result = false;
                }
                else
                {
                    bool flag3 = !string.Equals(name, obj.name);
                    result = (!flag3 && string.Equals(typeName, obj.typeName));
                }
            }
            return result;
        }

        /// <summary>
        /// Stays consistent with GetHashCode, because equal columns hold identical strings and so
        /// produce identical hashes.
        /// </summary>
        public override bool Equals(object obj)
        {
            ODataColumn odataColumn = obj as ODataColumn;
            bool flag = odataColumn != null;
            return flag && this.Equals(odataColumn);
        }
    }
}
