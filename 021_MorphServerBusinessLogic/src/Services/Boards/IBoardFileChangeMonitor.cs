using System;

namespace Morph.Server.BusinessLogic.Services.Boards;

/// <summary>
/// Watches the dataset files of a board's sections; disposing it stops the watching.
/// </summary>
public interface IBoardFileChangeMonitor : IDisposable
{
}
