using System;

namespace Morph.Server.FSLogic.Models.WebTasks;

/// <summary>
/// Validation failure tied to a named field.
/// </summary>
[Serializable]
public sealed class GatewaySyncValidationError : GatewaySyncValidationErrorBase
{
    internal string field;
}

/// <summary>
/// Validation failure tied to one web task parameter, identified by name.
/// </summary>
[Serializable]
public sealed class GatewayWebTaskParameterValidationError : GatewayWebTaskSyncValidationErrorBase
{
    internal string parameterName;
}

[Serializable]
public sealed class GatewayWebTaskValidationError : GatewayWebTaskSyncValidationErrorBase
{
    internal string field;
}
