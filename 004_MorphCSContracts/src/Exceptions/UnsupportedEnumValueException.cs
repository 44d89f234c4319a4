using System;

namespace Morph.CSContracts.Exceptions
{
    /// <summary>
    /// An enum value a switch does not handle, such as a member added after the switch was written or a value cast
    /// from a number outside the enum.
    /// </summary>
    public class UnsupportedEnumValueException : SystemFailureException
    {
        public UnsupportedEnumValueException(Enum value)
            : base("Unsupported value " + (value == null ? "null" : value.GetType().Name + "." + value) + ".")
        {
            Value = value;
        }

        public Enum Value { get; }
    }
}
