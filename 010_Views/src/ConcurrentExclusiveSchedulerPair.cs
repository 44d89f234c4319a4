/*
 * Starts and fetches tasks on a Morph server, and holds one catalog state predicate for data
 * binding. ServerTaskService keeps one cancellation source per kind of call. Each new StartTask or
 * GetTask cancels the earlier call of the same kind before it makes its own source. Both calls
 * show a busy cursor while they run and end early when no server connection is returned.
 * CatalogPredicateViewModel raises PropertyChanged from most of its setters and builds readable
 * text from its predicate and value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.FindActions;
using Morph.CSContracts.Util;
using Morph.DataDrivers.MorphServer;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;

internal sealed class ServerTaskService
{
    /// <summary>
    /// Each source belongs to the latest call of its kind and is replaced, not reused, by the next
    /// call.
    /// </summary>
    private CancellationTokenSource startCancellation;
    private CancellationTokenSource getCancellation;

    public ServerTaskService()
    {
    }

    public async Task StartTask(Guid taskId, IEnumerable<ParameterNameValue> taskParameters)
    {
        // The earlier call's token is signalled before the new source exists, so this call's own
        // token stays live.
        CancelStart();
        using (BusyCursorScope.Begin())
        {
            CancellationTokenSource cancellation = startCancellation = new CancellationTokenSource();
            // A cancelled earlier call surfaces as an exception from its own await, not from this
            // one, because each call reads the token from the source it made itself.
            IServerConnection connection = await ServerConnections.GetConnectionAsync(cancellation.Token);
            if (connection == null)
            {
                // With no connection the call ends without starting the task and without raising
                // an error.
                return;
            }
            StartTaskRequest request = new StartTaskRequest(taskId) { TaskParameters = taskParameters };
            await ((IMorphServerApiClient)connection.ApiClient).StartTaskAsync(connection.ApiSession, connection.SpaceName, request, cancellation.Token);
        }
    }

    public void CancelStart()
    {
        startCancellation?.Cancel();
    }

    public async Task<Tuple<string, List<ParameterBase>>> GetTask(Guid taskId)
    {
        // Follows the same scheme as StartTask: a pending fetch is cancelled before this one
        // starts.
        CancelGet();
        using (BusyCursorScope.Begin())
        {
            CancellationTokenSource cancellation = getCancellation = new CancellationTokenSource();
            IServerConnection connection = await ServerConnections.GetConnectionAsync(cancellation.Token);
            if (connection == null)
            {
                // Callers get null instead of a tuple when no connection is available, so they
                // must check for it.
                return null;
            }
            SpaceTask task = await ((IMorphServerApiClient)connection.ApiClient).GetTaskAsync(connection.ApiSession, connection.SpaceName, taskId, cancellation.Token);
            return new Tuple<string, List<ParameterBase>>(task.TaskName, task.TaskParameters);
        }
    }

    public void CancelGet()
    {
        getCancellation?.Cancel();
    }
}

internal sealed class CatalogPredicateViewModel : INotifyPropertyChanged
{
    private CatalogStatePredicateType predicate;
    private string displayName = string.Empty;
    private string value = string.Empty;
    private string meaningDisplayName = string.Empty;
    private string meaningColor = string.Empty;
    private string meaningKey = string.Empty;

    public CatalogPredicateViewModel()
    {
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public string DisplayName
    {
        get { return displayName; }
        // Unlike the other setters, this one raises no change notification, so bound views will
        // not see a new display name.
        set { displayName = value; }
    }

    public string DisplayText
    {
        get
        {
            string predicateText;
            switch (Predicate)
            {
                case CatalogStatePredicateType.Is:
                    predicateText = ResourceStrings.ResolveString(548548942);
                    break;
                case CatalogStatePredicateType.IsNot:
                    predicateText = ResourceStrings.ResolveString(548548929);
                    break;
                case CatalogStatePredicateType.Contains:
                    predicateText = ResourceStrings.ResolveString(548660201);
                    break;
                case CatalogStatePredicateType.DoesNotContain:
                    predicateText = ResourceStrings.ResolveString(548548976);
                    break;
                case CatalogStatePredicateType.StartsWith:
                    predicateText = ResourceStrings.ResolveString(548548893);
                    break;
                case CatalogStatePredicateType.EndsWith:
                    predicateText = ResourceStrings.ResolveString(548548875);
                    break;
                default:
                    // Predicate values outside the six listed cases fall back to the enum member's
                    // name.
                    predicateText = Predicate.ToString();
                    break;
            }
            // Joins the resolved predicate text, a resolved separator, the raw value and a
            // resolved suffix.
            return predicateText + ResourceStrings.ResolveString(548548913) + Value + ResourceStrings.ResolveString(548548904);
        }
    }

    public CatalogStatePredicateType Predicate
    {
        get { return predicate; }
        set
        {
            predicate = value;
            // Notifications fire on every assignment, even when the new value equals the old one.
            OnPropertyChanged(ResourceStrings.ResolveString(548548896));
        }
    }

    public string Value
    {
        get { return value; }
        set
        {
            this.value = value;
            OnPropertyChanged(ResourceStrings.ResolveString(548617303));
        }
    }

    public string MeaningDisplayName
    {
        get { return meaningDisplayName; }
        set
        {
            meaningDisplayName = value;
            OnPropertyChanged(ResourceStrings.ResolveString(548548816));
        }
    }

    public string MeaningColor
    {
        get { return meaningColor; }
        set
        {
            meaningColor = value;
            OnPropertyChanged(ResourceStrings.ResolveString(548548855));
            // A color change also announces a second name, the same one that MeaningKey's setter
            // raises last.
            OnPropertyChanged(ResourceStrings.ResolveString(548552120));
        }
    }

    public string MeaningKey
    {
        get { return meaningKey; }
        set
        {
            meaningKey = value;
            OnPropertyChanged(ResourceStrings.ResolveString(548548836));
            // A key change also announces the name that MeaningDisplayName's setter raises and the
            // second name that MeaningColor raises.
            OnPropertyChanged(ResourceStrings.ResolveString(548548816));
            OnPropertyChanged(ResourceStrings.ResolveString(548552120));
        }
    }

    private void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        // With no subscribers the event is null and nothing is raised.
        PropertyChanged?.Invoke(this, e);
    }

    private void OnPropertyChanged(string propertyName)
    {
        OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
    }
}
