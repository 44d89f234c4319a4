/*
 * Holds the state of one run session. That is the start request, a diagnostic logger, a reporter
 * bound to the request's ComputationId, a cancellation source linked to a main token, and the run
 * session Guid once it is known. Disposables handed to RegisterForDispose are chained, and they
 * are released with the logger and the cancellation source when the context is disposed. The Guid
 * starts as None and becomes Some only after SetRunSessionGuid.
 */
using Microsoft.FSharp.Core;
using Morph.CSContracts.Disposable;
using Morph.Server.FSLogic.Services;
using System;
using System.Threading;

namespace Morph.Server.BusinessLogic.ComputingAgentsProviders.Model.RunSession
{
    public class RunSessionContext : IDisposable, ICanRegisterForDispose
    {
        private DiagnosticLogger _diagnosticLogger;
        private DisposableChain _disposableChain = new DisposableChain();
        private RunSessionContextReporter _runSessionContextReporter;
        private readonly CancellationTokenSource _cts;
        private FSharpOption<Guid> _runSessionGuid = FSharpOption<Guid>.None;

        public RunSessionContext(IProgress<RunSessionEvent> progressRunSession, DiagnosticLogger diagnosticLogger, RunSessionStartRequest startRequest, CancellationToken mainCancellationToken)
        {
            // ReSharper disable ExceptionNotDocumentedOptional
            _diagnosticLogger = diagnosticLogger;
            Request = startRequest;
            _runSessionContextReporter = new RunSessionContextReporter(progressRunSession, startRequest.ComputationId);

            // Cancelling the main token also cancels this context, but CancelRunSession cancels
            // only this one.
            _cts = CancellationTokenSource.CreateLinkedTokenSource(mainCancellationToken);
        }


        public RunSessionStartRequest Request { get; }

        public CancellationToken CancellationToken => _cts.Token;

        public DiagnosticLogger DiagnosticLogger => _diagnosticLogger;

        public RunSessionContextReporter RunSessionReporter => _runSessionContextReporter;

        protected virtual void Dispose(bool disposing)
        {
            // Disposing twice does nothing more. Afterwards the logger, chain and reporter fields
            // are null, so DiagnosticLogger and RunSessionReporter return null.
            if (!disposedValue)
            {
                if (disposing)
                {
                    _cts.Dispose();

                    if (_diagnosticLogger != null)              _diagnosticLogger.Dispose();
                    if (_disposableChain != null)               _disposableChain.Dispose();

                    _disposableChain = null;
                    _diagnosticLogger = null;
                    _runSessionContextReporter = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        public void CancelRunSession()
        {
            // After disposal the source is left alone, because Cancel on a disposed
            // CancellationTokenSource throws ObjectDisposedException.
            if (!disposedValue)
                _cts.Cancel();
        }

        private bool disposedValue;
        public void RegisterForDispose(IDisposable disposableItem)
        {
            // After disposal the chain is null, so a registration is dropped and the item is not
            // disposed by this context.
            _disposableChain?.RegisterForDispose(disposableItem);
        }

        public void SetRunSessionGuid(Guid runSessionId)
        {
            // The Guid converts implicitly to Some through FSharpOption's implicit operator.
            _runSessionGuid = runSessionId;
        }

        public FSharpOption<Guid> TryGetRunSessionGuid()
        {
            return _runSessionGuid;
        }
    }
}
