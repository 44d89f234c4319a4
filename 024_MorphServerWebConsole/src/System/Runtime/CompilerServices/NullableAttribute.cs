/*
 * Declares an internal attribute that stores nullability flags as a byte array. It applies once
 * per target to classes, members, parameters, return values and generic parameters, and is not
 * inherited.
 */
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(
        System.AttributeTargets.Class |
        AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event |
        AttributeTargets.Parameter | AttributeTargets.ReturnValue |
        AttributeTargets.GenericParameter,
        AllowMultiple = false,
        Inherited = false
        )]
    internal sealed partial class NullableAttribute : Attribute
    {
        /// <summary>
        /// Wraps a single flag in a one-element array, so both constructors expose the same shape.
        /// </summary>
        public NullableAttribute(byte flag)
        {
            NullableFlags = new[] { flag };
        }

        /// <summary>
        /// Stores the caller's array itself, so later changes to it remain visible.
        /// </summary>
        public NullableAttribute(byte[] flags)
        {
            NullableFlags = flags;
        }
    }
}
