/*
 * Fetches the key list of the selected space from shared memory and reports it as a (keys, error)
 * pair instead of throwing. Each new load cancels the one before it through the shared token
 * source, so only the latest request keeps running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Logging;
using Morph.CSContracts.MutableStates;
using Morph.CSContracts.Util;

/// <summary>
/// Loads the sorted list of keys held in shared memory.
/// </summary>
internal sealed class KeyListLoader
{
    private CancellationTokenSource _cts;

    public KeyListLoader()
    {}

    #region Async data sources

    public async Task<Tuple<System.Collections.IEnumerable, Exception>> LoadKeysAsync()
    {
        try
        {
            // Stops any load still in flight before the token source is replaced, so that older
            // call ends in the cancellation branch.
            CancelLoad();

            _cts = new CancellationTokenSource();
            var l = (await SharedMemoryProvider.GetSharedMemory().List((FSharpOption<string>)ServerLinkManager.GetSelectedSpaceName(), string.Empty, _cts.Token, 0, 0));
            var result = l.Select(b => b.Key).OrderBy(b => b).ToList();

            if (CollectionUtil.IsListNullOrEmpty(result))
            {
                throw new Exception(ResourceStrings.ResolveString(548550778));
            }
            return new Tuple<System.Collections.IEnumerable, Exception>(result, null);
        }
        catch (OperationCanceledException) { } // Not really an error if they wanted to cancel.
        catch (Exception ex)
        {
            Loggers.Ui.Error(ex, ResourceStrings.ResolveString(548411348));
            return new Tuple<System.Collections.IEnumerable, Exception>(null,
                new Exception(ResourceStrings.ResolveString(548550683) + ex.Message));
        }
        // Reached only after cancellation. Both items being null tells the caller that nothing was
        // loaded and nothing failed.
        return new Tuple<System.Collections.IEnumerable, Exception>(null, null);
    }

    public void CancelLoad()
    {
        _cts?.Cancel();
    }

    #endregion
}
