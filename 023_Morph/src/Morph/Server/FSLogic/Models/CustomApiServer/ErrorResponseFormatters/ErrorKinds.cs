namespace Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters
{
    /// <summary>
    /// Marks error data of a configuration fault; such details are sent only when the error
    /// handling options include configuration errors.
    /// </summary>
    public interface IConfigurationError
    {
    }

    /// <summary>
    /// Marks error data of a failed workflow; such details are sent only when the error handling
    /// options include workflow errors.
    /// </summary>
    public interface IWorkflowError
    {
    }
}
