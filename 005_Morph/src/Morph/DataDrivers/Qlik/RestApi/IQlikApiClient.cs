/*
 * Declares an asynchronous, disposable client for a Qlik REST API that covers tasks, their
 * execution sessions and logs, streams and apps, with every call taking a CancellationToken. A run
 * starts with StartTaskSynchronouslyAsync, and the TaskSession it returns is the input to
 * GetTaskExecutionSessionInfoAsync and GetTaskExecutionResultOrNullAsync. For logs,
 * GetTaskResultScriptFileReferenceAsync turns a task id and script log id into a TaskLogReference,
 * which GetLogFileContentAsync then reads as a stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.Qlik.RestApi.Dto;
using Morph.DataDrivers.RestApi;

namespace Morph.DataDrivers.Qlik.RestApi
{
    using App = Morph.DataDrivers.Qlik.RestApi.Dto.App; // 015's global App namespace would hide the Dto class

    public interface IQlikApiClient : IDisposable
    {
        Task<List<QlikTaskDto>> GetTasksAsync( CancellationToken cancellationToken );
        Task<List<QlikTaskDto>> GetTasksStartingWithNameAsync( string name, CancellationToken cancellationToken );
        Task<QlikTaskDto> GetTaskByIdOrNullAsync( Guid taskId, CancellationToken cancellationToken );
        Task PingAsync( CancellationToken cancellationToken );
        Task<TaskSession> StartTaskSynchronouslyAsync( Guid taskId, CancellationToken cancellationToken );
        Task<ApiResult<TaskExecutionSessionInfo>> GetTaskExecutionSessionInfoAsync( TaskSession taskSession, CancellationToken cancellationToken );
        /// <summary>
        /// The result type is nullable, so callers must handle a null execution result.
        /// </summary>
        Task<TaskExecutionResult?> GetTaskExecutionResultOrNullAsync( TaskSession taskSession, CancellationToken cancellationToken );
        Task<string?> StopTaskAsync( Guid taskId, CancellationToken cancellationToken );
        Task<TaskLogReference> GetTaskResultScriptFileReferenceAsync( Guid taskId, Guid scriprtLogId, CancellationToken cancellationToken );

        /// <summary>
        /// System.IO.Stream is written in full because Dto.Stream is also in scope, and a bare
        /// Stream would be ambiguous.
        /// </summary>
        Task<System.IO.Stream> GetLogFileContentAsync( TaskLogReference logReference, CancellationToken cancellationToken );
        Task<List<Dto.Stream>> GetStreams( CancellationToken cancellationToken );
        Task<AppFull?> GetAppFullOrDefaultAsync( Guid appId, CancellationToken cancellationToken );
        Task ReloadApp( Guid appId, CancellationToken cancellationToken );
        Task<List<AppFull>> GetAppsFullAsync( CancellationToken cancellationToken );
        Task<List<App>> GetAppsShortAsync( CancellationToken cancellationToken );
        Task<List<App>> FilterAppShortAsync( Guid? streamId, CancellationToken cancellationToken );
    }
}
