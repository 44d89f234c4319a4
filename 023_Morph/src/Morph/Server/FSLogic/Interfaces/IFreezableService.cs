using System;
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Provides ability to freeze execution of tasks or triggers
/// </summary>
public interface IFreezableService
{
    /// <summary>
    /// Freezes specified entity till the given date. Default scope is any.
    /// </summary>
    /// <param name="spaceName"></param>
    /// <param name="scope"></param>
    /// <param name="till"></param>
    void Freeze(string spaceName, object scope, DateTime till);
    /// <summary>
    /// Excludes entity from the Freeze list. Default scope is any.
    /// </summary>
    /// <param name="spaceName"></param>
    /// <param name="scope"></param>
    void Unfreeze(string spaceName, object scope);
}
