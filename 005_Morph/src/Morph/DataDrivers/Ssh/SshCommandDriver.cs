/*
 * Runs a command string on a remote host over SSH and can return its standard output and standard
 * error as two parallel text columns. ExecuteCommandAsync builds connection info from the
 * connector and opens a connected client through createClient. It then normalizes line endings and
 * passes the commands to executeCommand. executeCommand starts the command without blocking, polls
 * both output streams through SshOutputReader every 250 ms until the command completes, then
 * drains whatever text is still held back. A cancelled token disconnects the client so the whole
 * session ends, and the optional exit-code check runs only after all output has been read.
 */
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Disposable;
using Morph.CSContracts.Util;
using Morph.DataServices;
using Morph.FSContracts;
using Renci.SshNet;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.Ssh
{
    public class SshCommandDriver
    {
        private readonly SshDataConnector sshDataConnector;
        /// <summary>
        /// Applied as CommandTimeout to every command this driver starts, giving a limit of three
        /// hours per command.
        /// </summary>
        private TimeSpan timeout = TimeSpan.FromHours(3);

        public SshCommandDriver(SshDataConnector sshDataConnector) 
        {
            if (sshDataConnector == null)
            {
                throw new ArgumentNullException(nameof(sshDataConnector));
            }

            // A connector flagged with DisableSshCommand is rejected here, at construction, so no
            // command is ever attempted with it.
            if (sshDataConnector.DisableSshCommand)
            {
                throw new Exception("SSH connector " + sshDataConnector.Name + " is disabled for SSH command execution.");
            }

            this.sshDataConnector = sshDataConnector;
        }

        /// <summary>
        /// Returns an already connected client that the caller owns and must dispose; if Connect
        /// throws, the client is disposed before the exception is rethrown, so a failed connect
        /// leaves nothing open.
        /// </summary>
        private SshClient createClient(ConnectionInfo connectionInfo, CancellationToken cancellationToken)
        {
            if (connectionInfo == null)
            {
                throw new ArgumentNullException(nameof(connectionInfo));
            }

            // Cancellation is checked before the network connect starts, so an already cancelled
            // token never opens a connection.
            cancellationToken.ThrowIfCancellationRequested();

            SshClient client = new SshClient(connectionInfo);
            try
            {
                client.Connect();
            }
            catch
            {
                client.Dispose();
                throw;
            }

            return client;
        }
        
        private string cleanupOutput(string output)
        {
            if (String.IsNullOrWhiteSpace(output))
            {
                return output;
            }

            output = output.Replace("clear: unknown terminal type unknown", string.Empty);
            output = output.Replace("tput: No value for $TERM and no -T specified", string.Empty);

            return output;
        }

        public async Task<Field[]> ExecuteCommandAsync(string commands, bool haltIfExitCodeIsNotZero, bool captureOutput, CancellationToken cancellationToken)
        {
            if (String.IsNullOrWhiteSpace(commands))
            {
                throw new ArgumentException("Empty commands are not allowed", nameof(commands));
            }

            cancellationToken.ThrowIfCancellationRequested();

            // Holds at most one field array and stays empty when captureOutput is false.
            var result = new List<Field[]>();
            // The connection info owns the authentication resources, such as private key files, so
            // it must outlive the client; the nested using blocks dispose the client first.
            using (SshConnectionInfo connectionInfo = SshConnectionBuilder.Build(sshDataConnector))
            {
                using (SshClient client = createClient(connectionInfo.Connection, cancellationToken))
                {
                    try
                    {
                        // Line endings are converted with NixStringUtils.ToUnixNewLine, then
                        // NixStringUtils.NewLine is appended only if it is missing, so the last
                        // command line is always terminated.
                        commands = NixStringUtils.ToUnixNewLine(commands);
                        commands = StringUtil.AppendIfNotEndsWith(commands, NixStringUtils.NewLine, false);
                                            
                        Field[] localResult = await executeCommand(client, commands, haltIfExitCodeIsNotZero, captureOutput, cancellationToken);

                        if (captureOutput)
                        {
                            result.Add(localResult);
                        }
                    }
                    finally
                    {
                        // Runs in finally, so the session is disconnected even when the command
                        // throws or its exit code is rejected.
                        client.Disconnect();
                    }
                }
            }

            // Captured field arrays are combined through DatasetModule.appendMany with the token.
            return DatasetModule.appendMany(cancellationToken, result);
        }

        private async Task<Field[]> executeCommand(SshClient client, string commands, bool haltIfExitCodeIsNotZero, bool captureOutput, CancellationToken cancellationToken)
        {
            Field[] result;
            // Both builders are filled by the local ReadOutputsAsync. Every stderr line adds a row
            // with an empty OUT cell, and every stdout line adds a row with an empty ERROR cell,
            // so the two columns always have the same length.
            ColumnBuilder outColumn = new ColumnBuilder("OUT");
            ColumnBuilder errColumn = new ColumnBuilder("ERROR");

            using (SshCommand cmd = client.CreateCommand(commands, Encoding.UTF8))
            {
                cmd.CommandTimeout = timeout;
                cancellationToken.ThrowIfCancellationRequested();

                try
                { 
                    // The command starts without blocking, so both streams can be drained while it
                    // is still running.
                    IAsyncResult asyncResult = cmd.BeginExecute();
                    using (SshOutputReader stdOut = new SshOutputReader(cmd.OutputStream))
                    using (SshOutputReader stdErr = new SshOutputReader(cmd.ExtendedOutputStream))
                    {
                        // Each pass returns only complete lines, because the flush argument is
                        // false and partial lines stay buffered. Task.Delay ends the loop with an
                        // exception if the token is cancelled during the wait.
                        while (!asyncResult.IsCompleted)
                        {
                            await ReadOutputsAsync(stdOut, stdErr, false);
                            await Task.Delay(TimeSpan.FromMilliseconds(250), cancellationToken);
                            cancellationToken.ThrowIfCancellationRequested();
                        }
                        // This last read uses flush true, so a final line without a trailing
                        // newline is still returned.
                        await ReadOutputsAsync(stdOut, stdErr, true);

                        // ExitStatus is nullable, and a null status compares as not equal to 0, so
                        // it also triggers the halt when haltIfExitCodeIsNotZero is set.
                        cmd.EndExecute(asyncResult);
                        int? exitStatus = cmd.ExitStatus;
                        if (haltIfExitCodeIsNotZero && (exitStatus != 0))
                        {
                            throw new Exception($"Subprocess completed with exit code {exitStatus} when running SSH command {commands}");
                        }
                    }
                }
                catch(Exception) when (cancellationToken.IsCancellationRequested)
                {
                    // The catch filter matches only when cancellation was requested; any other
                    // failure propagates without this early disconnect and is handled by the
                    // caller's finally.
                    client.Disconnect(); //force termination of the session (we stop all processes launched by the session too)
                    throw;
                }
            }

            // When output is not captured, the result is an empty array even though both streams
            // were still read.
            if (captureOutput)
            {
                result = new Field[] { outColumn.ToField(), errColumn.ToField() };
            }
            else
            {
                result = new Field[] { };
            }

            //local method for reading and appending output
            async Task ReadOutputsAsync(SshOutputReader stdOut, SshOutputReader stdErr, bool flush)
            {
                // Within one poll, stdout is read before stderr, but stderr lines are appended
                // first. The relative order of the two streams is therefore kept only to the
                // granularity of a poll.
                string stdOutContent, stdErrContent;
                stdOutContent = await stdOut.ReadAsync(flush);
                stdErrContent = await stdErr.ReadAsync(flush);
                
                // When capture is off, the text that was read is simply discarded; reading still
                // drains the streams.
                if (captureOutput)
                {
                    IEnumerable<string> stdOutLines = NixStringUtils.SplitByNewLine(stdOutContent);
                    IEnumerable<string> stdErrLines = NixStringUtils.SplitByNewLine(stdErrContent);

                    foreach (string line in stdErrLines)
                    {
                        outColumn.AddNothing();
                        errColumn.Add(Cell.NewText(line));
                    }

                    foreach (string line in stdOutLines)
                    {
                        outColumn.Add(Cell.NewText(line));
                        errColumn.AddNothing();
                    }
                }
            }

            return result;
        }
    }
}
