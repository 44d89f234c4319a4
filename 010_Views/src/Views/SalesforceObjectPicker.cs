/*
 * A parameter editor that lists Salesforce object names for picking. SetObjectExplorer supplies
 * the explorer and enables picking only when one is set. The data loader cancels any listing still
 * running, starts a fresh token, awaits the names and returns them sorted. The result is an
 * (items, error) tuple where at most one part is non-null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Salesforce;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;

namespace Views;

sealed class SalesforceObjectPicker : ParameterEditor2 {
    private CancellationTokenSource _loadNodesCts;
    private SalesforceObjectExplorer _sfdcObjectExplorer;
    
    public SalesforceObjectPicker() {
        HideListOption();
        SetParameterKind(HelperKind.Pick);
        SetTitle("ImageResources.DataConnectorSalesforce.SalesforceConnectionDialogMessage.png");
        SetPattern("1. Select one or more subfolders:");
        SetDataLoader(ListAvailableObjectsAsync);
        // The pick action cancels a listing that is still in progress.
        SetPickAction(CancelListing);
        ParameterName = nameof(SalesforceDataConnector);
        ValidationEnabled = true;
    }

    public async Task<Tuple<IEnumerable, Exception>> ListAvailableObjectsAsync() {
        if (GetObjectExplorer() != null) {
            try {
                // Any previous listing is cancelled before its source is disposed, so an earlier
                // call still awaiting stops and cannot return stale results.
                CancelListing();
                _loadNodesCts?.Dispose();
                _loadNodesCts = new CancellationTokenSource();
                List<string> objectNames = 
                    await GetObjectExplorer().ListAvailableObjects(_loadNodesCts.Token);
                // A null or empty result is thrown as an error, so the caller receives "Error
                // loading folders. Found no tables or views." through the catch below.
                if (CollectionUtil.IsListNullOrEmpty(objectNames)) {
                    throw new Exception("Found no tables or views.");
                }
                objectNames.Sort();
                return new Tuple<IEnumerable, Exception>(objectNames, null);
            }       
            catch (OperationCanceledException) {        
                // Do nothing.                
            }       
            catch (Exception x) {        
                Loggers.Ui.Error(x, "Populate nodes for the data connector configuration dialog.");
                return new Tuple<IEnumerable, Exception>(null, new Exception("Error loading folders. " + x.Message));   
            }
        }

        return new Tuple<IEnumerable, Exception>(null, null); // cancelled or no object explorer.  
    }

    public void CancelListing() {
        _loadNodesCts?.Cancel();
    }

    public SalesforceObjectExplorer GetObjectExplorer() {
        return _sfdcObjectExplorer;
    }
    
    public void SetObjectExplorer(SalesforceObjectExplorer value) {
        _sfdcObjectExplorer = value;
        SetPickEnabled(_sfdcObjectExplorer != null);
    }
}
