/*
 * A two-valued access mode for regular users of a consumer space, built as a class whose two
 * shared instances differ only by an integer tag, 0 for ReadOnly and 1 for ReadNStaticItemsCUD.
 * Callers get a value from the static properties, or parse one from a string or from an XML
 * element's Type attribute. ToXml writes AsString's name into that attribute, which is the form
 * NewFromXml reads. Equality, hashing and ordering all use the tag alone.
 */
using System;
using System.Collections;
using System.Xml.Linq;
using Morph.Server.FSLogic.Helpers;

namespace Morph.Server.FSLogic.Models
{
    [Serializable]
    public sealed class ConsumerSpaceRegularUsersAccessMode : IEquatable<ConsumerSpaceRegularUsersAccessMode>, IStructuralEquatable, IComparable<ConsumerSpaceRegularUsersAccessMode>, IComparable, IStructuralComparable
    {
        /// <summary>
        /// ToString and AsString print ReadOnly for every tag except 1, but a tag other than 0 or 1
        /// matches neither Is property.
        /// </summary>
        internal readonly int _tag;

        /// <summary>
        /// Equals compares tags, so another instance built with the same tag still counts as equal
        /// to these.
        /// </summary>
        internal static readonly ConsumerSpaceRegularUsersAccessMode _unique_ReadOnly = new ConsumerSpaceRegularUsersAccessMode(0);
        internal static readonly ConsumerSpaceRegularUsersAccessMode _unique_ReadNStaticItemsCUD = new ConsumerSpaceRegularUsersAccessMode(1);

        internal ConsumerSpaceRegularUsersAccessMode(int tag)
        {
            this._tag = tag;
        }

        public static ConsumerSpaceRegularUsersAccessMode ReadOnly
        {
            get { return _unique_ReadOnly; }
        }

        public bool IsReadOnly
        {
            get { return Tag == 0; }
        }

        public static ConsumerSpaceRegularUsersAccessMode ReadNStaticItemsCUD
        {
            get { return _unique_ReadNStaticItemsCUD; }
        }

        public bool IsReadNStaticItemsCUD
        {
            get { return Tag == 1; }
        }

        public int Tag
        {
            get { return _tag; }
        }

        public override string ToString()
        {
            return Tag == 1 ? "ReadNStaticItemsCUD" : "ReadOnly";
        }

        public string AsString()
        {
            switch (Tag)
            {
                case 1: return "ReadNStaticItemsCUD";
                default: return "ReadOnly";
            }
        }

        public XElement ToXml(string name)
        {
            return Helper.xaddattr("Type", this.AsString(), new XElement(XName.Get(name)));
        }

        public static ConsumerSpaceRegularUsersAccessMode NewFromString(string s)
        {
            // Null is treated as ReadOnly rather than rejected; matching is case-sensitive, so
            // "readonly" throws NotSupportedException.
            if (s == null)
                return ReadOnly;

            switch (s)
            {
                case "ReadOnly" : return ReadOnly;
                case "ReadNStaticItemsCUD" : return ReadNStaticItemsCUD;
                default: throw new NotSupportedException(String.Format("ConsumerSpaceRegularUsersAccessMode '{0}' is not supported.", s));
            }
        }

        public static ConsumerSpaceRegularUsersAccessMode NewFromXml(XElement data, ConsumerSpaceRegularUsersAccessMode defaultValue)
        {
            // Only a null element falls back to defaultValue; a present element whose Type is not
            // one of the two names throws.
            if (data != null)
            {
                var type = Helper.xattr(data, "Type");
                switch (type)
                {
                    case "ReadOnly" : return ReadOnly;
                    case "ReadNStaticItemsCUD" : return ReadNStaticItemsCUD;
                    default: throw new NotSupportedException(String.Format("ConsumerSpaceRegularUsersAccessMode '{0}' is not supported.", type));
                }
            }
            return defaultValue;
        }

        public int CompareTo(ConsumerSpaceRegularUsersAccessMode obj)
        {
            if (obj == null)
                return 1;
            // The result is the difference of the tags, e.g.
            // ReadOnly.CompareTo(ReadNStaticItemsCUD) is 0 - 1 = -1; null sorts before any
            // instance.
            return _tag - obj._tag;
        }

        public int CompareTo(object obj)
        {
            // An object of another type makes the cast throw InvalidCastException, while null
            // casts through and yields 1.
            return CompareTo((ConsumerSpaceRegularUsersAccessMode)obj);
        }

        public int CompareTo(object obj, IComparer comp)
        {
            // The comparer is ignored; ordering is always by tag.
            return CompareTo((ConsumerSpaceRegularUsersAccessMode)obj);
        }

        public int GetHashCode(IEqualityComparer comp)
        {
            return _tag;
        }

        /// <summary>
        /// Returning the tag keeps hashing consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return _tag;
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            return Equals(obj as ConsumerSpaceRegularUsersAccessMode);
        }

        public bool Equals(ConsumerSpaceRegularUsersAccessMode obj)
        {
            if (obj == null)
                return false;
            return _tag == obj._tag;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ConsumerSpaceRegularUsersAccessMode);
        }
    }
}
