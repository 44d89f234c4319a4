/*
 * Result and form types for capsules: a split returns the updated shared connector, an optional
 * capsule object and the kinds of difference found, while a projection returns a connector and
 * whether capsule values were applied.
 */
using Morph.CSContracts.DataConnectors.Capsules;
using Morph.CSContracts.DataConnectors;
#nullable enable

namespace Morph.CSContracts.DataConnectors.Capsules
{
    public sealed class CapsuleSplitResult
    {
        public DataConnectorBase UpdatedSharedConnector { get; init; } = default!;
        public object? UpdatedCapsule { get; init; }
        public CapsuleDiffKinds DiffKinds { get; init; } = default!;
    }

    public sealed class CapsuleProjectionResult
    {
        public DataConnectorBase ProjectedConnector { get; init; } = default!;
        public bool HasCapsuleValuesApplied { get; init; }
    }
}

namespace Morph.CSContracts.DataConnectors.Capsules
{
    /// <summary>
    /// Required is true when the argument is omitted.
    /// </summary>
    public sealed record CapsuleFormField(
        string Name,
        FormFieldKind Kind,
        string Label,
        bool Required = true
    );

    public sealed class ApiKeyCredentialCapsule
    {
        public string ApiKey { get; set; } = string.Empty;
    }
}
