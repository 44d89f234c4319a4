/*
 * Capsule form field with a name, kind and label that default to empty; Kinds lists the known kind
 * strings, but Kind is not checked against them.
 */
namespace Morph.Server.Dto.V1.SharedConnectors;

public sealed class CapsuleFormFieldDto
{
    public string Name { get; set; } = "";

    public string Kind { get; set; } = "";

    public string Label { get; set; } = "";

    public static class Kinds
    {
        public const string Text = "text";
        public const string Secret = "secret";
    }
}
