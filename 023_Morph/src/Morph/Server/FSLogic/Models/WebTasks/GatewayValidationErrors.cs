/*
 * Three serializable validation errors, each passing its message array to a base class and keeping
 * one extra name, either a field or a parameter, exposed through a read-only property.
 */
using System;

namespace Morph.Server.FSLogic.Models.WebTasks;

[Serializable]
public sealed class GatewaySyncValidationError : GatewaySyncValidationErrorBase
{
    internal string field;

    public GatewaySyncValidationError(string field, string[] errorMessage) : base(errorMessage)
    {
        this.field = field;
    }

    public string Field => this.field;
}

[Serializable]
public sealed class GatewayWebTaskParameterValidationError : GatewayWebTaskSyncValidationErrorBase
{
    internal string parameterName;

    /// <summary>
    /// Argument order is the reverse of GatewaySyncValidationError's: messages come first, then the
    /// parameter name.
    /// </summary>
    public GatewayWebTaskParameterValidationError(string[] errorMessage, string parameterName) : base(errorMessage)
    {
        this.parameterName = parameterName;
    }

    public string ParameterName => this.parameterName;
}

[Serializable]
public sealed class GatewayWebTaskValidationError : GatewayWebTaskSyncValidationErrorBase
{
    internal string field;

    public GatewayWebTaskValidationError(string[] errorMessage, string field) : base(errorMessage)
    {
        this.field = field;
    }

    public string Field => this.field;
}
