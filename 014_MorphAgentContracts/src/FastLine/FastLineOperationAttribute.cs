namespace Morph.AgentContracts.FastLine;

/// <summary>
/// Names the operation (one of <see cref="FastLineOperations"/>) an upload or download handler serves; streams whose
/// metadata carries that operation type are routed to it.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public sealed class FastLineOperationAttribute : Attribute
{
    public FastLineOperationAttribute(string operationType)
    {
        ArgumentException.ThrowIfNullOrEmpty(operationType);
        OperationType = operationType;
    }

    public string OperationType { get; }
}
