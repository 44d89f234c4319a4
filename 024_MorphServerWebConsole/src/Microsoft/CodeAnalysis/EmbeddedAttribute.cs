/*
 * Declares an empty, sealed, internal attribute type carrying no data.
 */
namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
