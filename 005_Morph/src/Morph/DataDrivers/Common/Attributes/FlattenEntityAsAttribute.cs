/*
 * Attribute for properties only, holding a member name that is set once by its constructor and
 * read back through MemberName.
 */
using System;

namespace Morph.DataDrivers.Common.Attributes {

    [AttributeUsage(AttributeTargets.Property)]
    public class FlattenEntityAsAttribute : Attribute {
        readonly string memberName;
        public FlattenEntityAsAttribute(string memberName) {
            this.memberName = memberName;
        }
        public string MemberName { get { return memberName; } }
    }
}
