using System;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.Scheduler;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;

namespace Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations
{
    /// <summary>
    /// A trigger that requests an address (a full URL, or a path on a web connector) at each polling interval and fires
    /// on the change its filter condition names.
    /// </summary>
    [Serializable]
    public sealed class WebResponseChangedPollerConfiguration : PollerConfiguration
    {
        public WebResponseChangedPollerConfiguration(CompositeTriggerSourceId id, TriggerSwitch @switch, FSharpOption<string> notes,
            TaskTimeSpan pollingInterval, FSharpOption<ConnectorName> connectorName, UrlMode urlMode, WebRequestMethod requestMethod,
            string requestPath, FSharpOption<string> requestBody, WebResponseChangedPollerFilter filter, DocumentVersion documentVersion)
        {
            this.id = id;
            this.Switch = @switch;
            this.notes = notes;
            this.pollingInterval = pollingInterval;
            this.connectorName = connectorName;
            this.UrlMode = urlMode;
            this.RequestMethod = requestMethod;
            this.RequestPath = requestPath;
            this.RequestBody = requestBody;
            this.Filter = filter;
            this.documentVersion = documentVersion;
        }

        public TriggerSwitch Switch { get; }

        public TaskTimeSpan PollingInterval => this.pollingInterval;

        public UrlMode UrlMode { get; }

        public WebRequestMethod RequestMethod { get; }

        public string RequestPath { get; }

        public FSharpOption<string> RequestBody { get; }

        public WebResponseChangedPollerFilter Filter { get; }

        // The record's fields under the names the executor reads them by.
        internal UrlMode urlMode => this.UrlMode;

        internal string requestPath => this.RequestPath;

        internal WebResponseChangedPollerFilter filter => this.Filter;

        public override string Description => $"{this.RequestMethod} {this.RequestPath}";

        public override PollerType PollerType => PollerType.WebResponseChangedPoller;
    }
}
