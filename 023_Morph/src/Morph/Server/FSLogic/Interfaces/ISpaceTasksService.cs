/*
 * Declares access to a space's tasks: an optional lookup by id, the task repository, all tasks as
 * an array, a task count, and the composed task feature. The composed task feature can also be
 * tried by space name, as an option.
 */
using System;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Interfaces;

public interface ISpaceTasksService
{
    FSharpOption<ServerJob> GetSpaceTaskOption(IServerSpace space, Guid taskId);

    IServerTasksRepository GetTaskRepository(IServerSpace space);

    ServerJob[] GetTasksOrEmptyArray(IServerSpace space);

    int GetTasksCount(IServerSpace space);

    IComposedServerTaskFeature GetComposedServerTaskFeature(IServerSpace space);

    FSharpOption<IComposedServerTaskFeature> TryGetComposedServerTaskFeature(string spaceName);
}
