/*
 * Models capability data: a System value identified by a KnownSystem code with a description, and
 * an attribute that marks classes with the systems it lists in a given mode. System equality and
 * hashing use only SystemCode, so instances with different descriptions compare equal and share a
 * hash. The == and != operators go through object.Equals, which settles nulls before calling the
 * Equals override.
 */
namespace Renmerix.CSContracts.Capabilities
{
    [global::System.Diagnostics.DebuggerDisplay("{SystemCode}")]
    public class System : global::System.IEquatable<System>
    {
        private KnownSystem systemCode;
        private string description;

        public System()
        {
        }

        public KnownSystem SystemCode
        {
            get { return systemCode; }
            set { systemCode = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public bool Equals(System other)
        {
            if ((object)other == null)
            {
                return false;
            }
            if ((object)this == (object)other)
            {
                return true;
            }
            // Description is ignored here, so the result agrees with GetHashCode, which also
            // hashes only the code.
            return SystemCode == other.SystemCode;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if ((object)this == obj)
            {
                return true;
            }
            // The exact type check means a derived System never equals a base instance, so Equals
            // stays symmetric.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((System)obj);
        }

        public override int GetHashCode()
        {
            return SystemCode.GetHashCode();
        }

        public static bool operator ==(System left, System right)
        {
            // object.Equals gives true for two nulls and false when only one is null, without
            // re-entering this operator.
            return object.Equals(left, right);
        }

        public static bool operator !=(System left, System right)
        {
            return !object.Equals(left, right);
        }
    }

    /// The System attribute can indicate for which Systems the extension can operate
    [global::System.AttributeUsage(global::System.AttributeTargets.Class, AllowMultiple = true)]
    public class SystemAttribute : global::System.Attribute
    {
        private readonly KnownSystem[] systs;
        private readonly SystemAttributeMode mode;

        public SystemAttribute(params KnownSystem[] systems)
        {
            // No copy is made; Systems returns this same array instance.
            systs = systems;
            // With no mode argument, the listed systems are taken in Include mode.
            mode = SystemAttributeMode.Include;
        }

        public SystemAttribute(SystemAttributeMode mode, params KnownSystem[] systems)
        {
            systs = systems;
            this.mode = mode;
        }

        public KnownSystem[] Systems
        {
            get { return systs; }
        }

        public SystemAttributeMode Mode
        {
            get { return mode; }
        }
    }
}
