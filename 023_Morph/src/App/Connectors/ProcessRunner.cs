/*
 * Runs an external process with a time limit and turns its outcome into a ProcessExecutionResult.
 * RunProcessAsync builds the Process and hands it down a chain: RunWithOutputHandlers attaches the
 * output handlers, StartProcess launches the process and starts the timeout,
 * RunWithLinkedCancellation merges that timeout with the caller's token, and RunWithTimeout waits
 * for the exit. The errorsOutput list is read only after exit, so the caller's handlers are
 * expected to fill it. Caller cancellation propagates as an exception, while a timeout, a non-zero
 * exit code or any other exception is returned as a result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Helpers;
using CancellationTokenSource = System.Threading.CancellationTokenSource;

namespace App.Connectors
{
    /// <summary>
    /// 运行外部命令的工具：进程管理、输出捕获、超时处理等。
    /// </summary>
    internal static class ProcessRunner
    {
        /// <summary>
        /// 等待外部进程退出，超时或被取消时中断。
        /// </summary>
        internal static async Task<ProcessExecutionResult> RunWithTimeout(
            string cmd,
            TimeSpan maxExecution,
            CancellationToken callerToken,
            LinkedList<string> errorsOutput,
            Process proc,
            CancellationTokenSource linkedCts)
        {
            // Set only when the linked token fired but the caller's own token did not, which means
            // the timeout source expired.
            bool timedOut = false;
            try
            {
                // 等待进程结束；超时或被外部取消时抛出 OperationCanceledException
                await Task.Run(() => proc.WaitForExit()).WaitAsync(linkedCts.Token);
            }
            catch (OperationCanceledException)
            {
                // Kill can fail if the process has already exited, so failures are swallowed to
                // let cancellation handling continue.
                try
                {
                    proc.Kill(entireProcessTree: true);
                }
                catch
                {
                }

                // Checking the caller's token separates the two triggers, and the rethrow is bound
                // to the caller's token, not the linked one.
                if (callerToken.IsCancellationRequested)
                    throw new OperationCanceledException(callerToken);

                // 超时
                timedOut = true;
            }

            // The seconds are truncated, so a limit of 90.7 s is reported as 90 sec.
            if (timedOut)
                return ProcessExecutionResult.NewTimeoutExceeded(
                    $"Process '{cmd}' is working more than {(int)maxExecution.TotalSeconds} sec.",
                    maxExecution);

            // 正常退出
            proc.WaitForExit();
            // The parameterless WaitForExit above also waits for redirected output to reach end of
            // stream, so errorsOutput should be complete here.
            int exitCode = proc.ExitCode;
            // Exit code zero means success, and anything collected in errorsOutput is then
            // ignored.
            if (exitCode == 0)
                return ProcessExecutionResult.Succeed;

            // Null, empty and whitespace-only lines are dropped before the rest is copied into an
            // F# list.
            var errorsList = SeqModule.ToList(errorsOutput.Where(str => !string.IsNullOrWhiteSpace(str)));
            return ProcessExecutionResult.NewFailed(exitCode, errorsList);
        }

        /// <summary>
        /// 将调用方取消与超时取消合并后等待外部进程，并释放合并的取消源。
        /// </summary>
        internal static async Task<ProcessExecutionResult> RunWithLinkedCancellation(
            string cmd,
            TimeSpan maxExecution,
            CancellationToken callerToken,
            LinkedList<string> errorsOutput,
            Process proc,
            CancellationTokenSource timeoutCts)
        {
            // The linked token fires when either the caller cancels or the timeout expires, and it
            // is disposed once the wait completes.
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(callerToken, timeoutCts.Token);

            return await RunWithTimeout(
                cmd, maxExecution, callerToken, errorsOutput, proc, linkedCts);
        }

        /// <summary>
        /// 启动进程、开始读取输出。
        /// </summary>
        internal static async Task<ProcessExecutionResult> StartProcess(
            string cmd,
            TimeSpan maxExecution,
            CancellationToken callerToken,
            LinkedList<string> errorsOutput,
            Process proc)
        {
            bool started;
            try
            {
                // Start returning false and Start throwing both end in the same exception, which
                // RunProcessAsync returns as an Exception result.
                started = proc.Start();
            }
            catch (Exception)
            {
                started = false;
            }

            if (!started)
                throw new Exception($"Couldn't start external program: {cmd}");

            // These asynchronous reads throw unless startInfo redirects stdout and stderr.
            proc.BeginOutputReadLine();
            proc.BeginErrorReadLine();

            // The time limit is counted from after a successful start.
            using var timeoutCts = new CancellationTokenSource(maxExecution);
            return await RunWithLinkedCancellation(
                cmd, maxExecution, callerToken, errorsOutput, proc, timeoutCts);
        }

        /// <summary>
        /// 处理 stdout/stderr 的回调捕获逻辑。
        /// </summary>
        internal static async Task<ProcessExecutionResult> RunWithOutputHandlers(
            string cmd,
            TimeSpan maxExecution,
            CancellationToken callerToken,
            LinkedList<string> errorsOutput,
            DataReceivedEventHandler errorWriter,
            DataReceivedEventHandler outputWriter,
            Process proc)
        {
            // The handlers are attached before Start so no early lines are missed, and are removed
            // in finally whatever the outcome.
            proc.ErrorDataReceived += errorWriter;
            proc.OutputDataReceived += outputWriter;

            try
            {
                return await StartProcess(cmd, maxExecution, callerToken, errorsOutput, proc);
            }
            finally
            {
                proc.ErrorDataReceived -= errorWriter;
                proc.OutputDataReceived -= outputWriter;
            }
        }

        /// <summary>
        /// 构造进程、处理输出写入器；取消会继续抛出，其他异常作为结果返回。
        /// </summary>
        internal static async Task<ProcessExecutionResult> RunProcessAsync(
            string cmd,
            TimeSpan maxExecution,
            CancellationToken callerToken,
            ProcessStartInfo startInfo,
            LinkedList<string> errorsOutput,
            DataReceivedEventHandler errorWriter,
            DataReceivedEventHandler outputWriter)
        {
            try
            {
                using var proc = new Process();
                // This lets the Process raise its events, including Exited.
                proc.EnableRaisingEvents = true;
                proc.StartInfo = startInfo;

                return await RunWithOutputHandlers(
                    cmd, maxExecution, callerToken, errorsOutput, errorWriter, outputWriter, proc);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so callers can observe it, unlike every other
                // exception.
                throw;
            }
            catch (Exception ex)
            {
                return ProcessExecutionResult.NewException(ex);
            }
        }
    }
}
