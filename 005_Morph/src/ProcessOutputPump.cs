/*
 * Relays a process's redirected standard output and error lines to callbacks, dropping null and
 * empty lines. The constructor attaches the handlers, BeginReading starts the asynchronous reads
 * once the process is running, and Dispose, called directly or when the token is cancelled,
 * detaches them and stops the reads.
 */
using System;
using System.Diagnostics;
using System.Threading;

/// <summary>
/// Forwards non-empty output and error lines of a process to callbacks.
/// </summary>
internal sealed class ProcessOutputPump : IDisposable
{
    private readonly Process process;
    private readonly DataReceivedEventHandler outputHandler;
    private readonly DataReceivedEventHandler errorHandler;
    private readonly CancellationTokenRegistration cancellationRegistration;
    private bool disposed;

    public ProcessOutputPump(Process process, Action<string> onOutput, Action<string> onError, CancellationToken cancellationToken)
    {
        this.process = process;
        this.errorHandler = (sender, e) =>
        {
            if (!string.IsNullOrEmpty(e.Data))
                onError(e.Data);
        };

        // A null onOutput leaves standard output unhandled and unread; onError is required, as it
        // is called without a check.
        if (onOutput != null)
        {
            this.outputHandler = (sender, e) =>
            {
                if (!string.IsNullOrEmpty(e.Data))
                    onOutput(e.Data);
            };
            this.process.OutputDataReceived += this.outputHandler;
        }

        this.process.ErrorDataReceived += this.errorHandler;
        // If the token is already cancelled, Register runs Dispose at once, inside the
        // constructor.
        this.cancellationRegistration = cancellationToken.Register(this.Dispose);
    }

    public void BeginReading()
    {
        if (this.outputHandler != null)
        {
            this.process.BeginOutputReadLine();
        }

        this.process.BeginErrorReadLine();
    }

    public void Dispose()
    {
        if (this.disposed)
            return;

        this.disposed = true;

        if (this.outputHandler != null)
        {
            this.process.OutputDataReceived -= this.outputHandler;
            // CancelOutputRead throws when reading was never begun, for example on cancellation
            // before BeginReading; the catch lets Dispose go on to the error stream and the
            // registration.
            try
            {
                this.process.CancelOutputRead();
            }
            catch
            {
            }
        }

        this.process.ErrorDataReceived -= this.errorHandler;
        try
        {
            this.process.CancelErrorRead();
        }
        catch
        {
        }

        this.cancellationRegistration.Dispose();
    }
}
