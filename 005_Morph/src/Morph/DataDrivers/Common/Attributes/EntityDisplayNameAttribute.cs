/*
 * Attribute for classes or properties that carries a display name, set once by its constructor and
 * read back through DisplayName.
 */
using System;

namespace Morph.DataDrivers.Common.Attributes {

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public class EntityDisplayNameAttribute : Attribute {
        readonly string displayName;
        public EntityDisplayNameAttribute(string displayName) {
            this.displayName = displayName;
        }
        public string DisplayName { get { return displayName; } }
    }
}
