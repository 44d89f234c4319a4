namespace Morph.Server.WebConsole.ApiExceptionHandlers;

/// <summary>
/// The handler that turns an exception into a response when the action names no handler of its own.
/// </summary>
public interface IDefaultApiErrorExceptionHandler : IApiErrorExceptionHandler
{
}
