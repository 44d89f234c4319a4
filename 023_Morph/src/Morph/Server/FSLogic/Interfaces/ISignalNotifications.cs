/*
 * Declares notifications keyed by space name. They cover a web task execution appearing, changing
 * state or status text, and disappearing, as well as space-wide changes to the web task collection
 * and the automation environment.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Newtonsoft.Json.Linq;
using IcedTasks;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebHookGateway;

namespace Morph.Server.FSLogic.Interfaces;

public interface ISignalNotifications
{
    void WebExecutionAppeared(string spaceName, WebTaskExecution webTaskExecution);

    void WebExecutionStateChanged(string spaceName, WebTaskExecution webTaskExecution);

    void WebExecutionStatusTextChanged(string spaceName, WebTaskExecution webTaskExecution);

    void WebExecutionDisappeared(string spaceName, WebTaskExecution webTaskExecution);

    void WebTasksCollectionChanged(string spaceName);

    void WebAutomationEnvironmentChanged(string spaceName);
}
