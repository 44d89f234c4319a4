using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.CSContracts.Util;

/// <summary>
/// A helper class that manages a parallel processing loop
/// </summary>
public static class TaskParallel
{
    /// <summary>
    /// Runs a task function in a loop using parallel tasks (not using fast loop-compatible syntax)
    /// Handles when active tasks end automatically (spawns new ones)
    /// Uses tasks instead of threas, so  might be best for CPU Counts * 2  or less tasks at a time.
    /// </summary>
    public static Task ForEnumeration<TState, T>(IEnumerable<T> collection, TState state, Func<TState, T, int, Task> asyncItemAction, int maxDegreeOfParallelism, CancellationToken cancellationToken = default)
    {
      if( collection == null) throw new ArgumentNullException(paramName: "collection");
      if(asyncItemAction == null) throw new ArgumentNullException(paramName: "asyncItemAction"); 

      var  context = new TaskParallelRunContext(maxDegreeOfParallelism, cancellationToken);

            Task.Run(async () =>
            {
                try
                {
                    try
                    {
                        int idx = 0;
                        foreach (var item in collection)
                        {
                            if (context.IsBreakRequested) break;
                            await context.OnStartOperationAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                            if (context.IsBreakRequested)
                            {
                                context.OnOperationComplete(null); // not this op, previous one set breakflag
                                break;
                            }
                            var itemValue = item;
                            var itemIdx = idx;
                            // the item action may throw synchronously before returning its task
                            Task t = null;
                            try
                            {
                                t = asyncItemAction(state, itemValue, itemIdx);
                            }
                            catch(Exception ex)
                            {
                               
                                ex.Data["ItemIndex"] = itemIdx;
                                context.OnOperationComplete(ex);
                            }
                            t?.ContinueWith(task =>
                                {
                                    Exception capturedException = null;
                                    if (task.IsFaulted)
                                    {
                                        capturedException = task.Exception;
                                        if (capturedException is AggregateException ex && ex.InnerExceptions.Count == 1 &&
                                            ex.InnerException != null)
                                        {
                                            capturedException = ex.InnerException;
                                        }

                                        if (capturedException != null)
                                        {
                                            capturedException.Data["ItemIndex"] = itemIdx;
                                        }
                                    }

                                    context.OnOperationComplete(capturedException);
                                });
                            idx += 1;
                        }
                    }
                    catch (Exception ex)
                    {
                        context.AddException(ex);
                    }
                }
                finally // final callback called regardless of exceptions
                {
                    context.OnOperationComplete(null);
                }
            });

            return context.CompletionTask;
    }
}
