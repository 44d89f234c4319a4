using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.FSLogic.Triggers.ListenerHost;

namespace Morph.Server.FSLogic.Triggers.Executors.FileEventsListener
{
    /// <summary>
    /// Watches the configured folder for its file event (a file appears, changes or is deleted). The files the filter
    /// lets through are gathered for the delay before firing, then reported as one execution whose changes are their
    /// paths.
    /// </summary>
    public sealed class FileEventsListenerExecutor : IListenerExecutor, IListenerCallback
    {
        private readonly ListenerExecutorContext executionContext;
        private readonly FileSystemListenerConfiguration configuration;
        private readonly object sync = new object();
        private readonly List<string> pending = new List<string>();
        private FileSystemWatcher watcher;
        private ListeningSession session;

        public FileEventsListenerExecutor(ListenerExecutorContext executionContext, FileSystemListenerConfiguration configuration)
        {
            this.executionContext = executionContext;
            this.configuration = configuration;
        }

        public async ValueTask RegisterAsync(ListenerRunExecuteContext context)
        {
            this.session = new ListeningSession(context.ExecutionId);
            try
            {
                var folderWatcher = new FileSystemWatcher(this.configuration.WatchFolder) { IncludeSubdirectories = false };
                var fileEvent = this.configuration.FileEvent;
                if (fileEvent.IsFileAppears)
                {
                    folderWatcher.Created += (_, e) => this.OnFileEvent(e.FullPath);
                    folderWatcher.Renamed += (_, e) => this.OnFileEvent(e.FullPath);
                }
                else if (fileEvent.IsFileChanges)
                {
                    folderWatcher.Changed += (_, e) => this.OnFileEvent(e.FullPath);
                }
                else
                {
                    folderWatcher.Deleted += (_, e) => this.OnFileEvent(e.FullPath);
                }

                folderWatcher.Error += (_, e) => this.NotifyError(e.GetException());
                folderWatcher.EnableRaisingEvents = true;
                this.watcher = folderWatcher;
            }
            catch (Exception ex)
            {
                await this.executionContext.StatusNotifier.Report(HostedExecutorMessage.NewFailure(ex.Message)).ConfigureAwait(false);
                return;
            }

            await this.executionContext.StatusNotifier.Report(HostedExecutorMessage.Ready).ConfigureAwait(false);
        }

        public async ValueTask UnregisterAsync()
        {
            this.watcher?.Dispose();
            this.watcher = null;
            this.session?.Dispose();
            await this.executionContext.StatusNotifier.Report(HostedExecutorMessage.Destroyed).ConfigureAwait(false);
        }

        /// <summary>
        /// A changed file listener gets a new executor (FileSystemListenerConfiguration.CanReuseListenerExecutor).
        /// </summary>
        public ValueTask ReconfigureAsync(ListenerConfiguration item) =>
            new ValueTask(this.executionContext.StatusNotifier.Report(HostedExecutorMessage.NewConfigurationChanged(item.DocumentVersion)));

        private void OnFileEvent(string path)
        {
            if (!this.Accepts(path))
            {
                return;
            }

            bool first;
            lock (this.sync)
            {
                first = this.pending.Count == 0;
                if (!this.pending.Contains(path))
                {
                    this.pending.Add(path);
                }
            }

            if (first)
            {
                _ = this.FireAfterDelayAsync();
            }
        }

        private async Task FireAfterDelayAsync()
        {
            var current = this.session;
            try
            {
                await Task.Delay(this.configuration.DelayBeforeFiring.ToTimespan(), current.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            string[] changes;
            lock (this.sync)
            {
                changes = this.pending.ToArray();
                this.pending.Clear();
            }

            this.NotifyChanges(changes);
        }

        /// <summary>
        /// The filter fields that are checked: the name contains the text, the extension is one of the list (with or
        /// without its dot, in any case), the size in KB lies above and below the bounds (not for deleted files).
        /// </summary>
        internal bool Accepts(string path)
        {
            var filter = this.configuration.Filter;
            var name = Path.GetFileName(path);
            if (filter.FileNameContains.IsChecked && filter.FileNameContains.RawValue != null
                && name.IndexOf(filter.FileNameContains.RawValue.Value, StringComparison.OrdinalIgnoreCase) < 0)
            {
                return false;
            }

            if (filter.FileExtensions.IsChecked && filter.FileExtensions.RawValue.Length > 0)
            {
                var extension = Path.GetExtension(name).TrimStart('.');
                if (!filter.FileExtensions.RawValue.Any(x => string.Equals(x.Trim().TrimStart('*').TrimStart('.'), extension, StringComparison.OrdinalIgnoreCase)))
                {
                    return false;
                }
            }

            if (this.configuration.FileEvent.IsFileDeleted)
            {
                return true;
            }

            var info = new FileInfo(path);
            if (!info.Exists)
            {
                return false;
            }

            var sizeKb = info.Length / 1024.0;
            if (filter.FileSizeGreaterThanKb.IsChecked && filter.FileSizeGreaterThanKb.RawValue != null && !(sizeKb > filter.FileSizeGreaterThanKb.RawValue.Value))
            {
                return false;
            }

            return !(filter.FileSizeLessThanKb.IsChecked && filter.FileSizeLessThanKb.RawValue != null && !(sizeKb < filter.FileSizeLessThanKb.RawValue.Value));
        }

        public void NotifyChanges(string[] changes)
        {
            _ = this.executionContext.StatusNotifier.Report(HostedExecutorMessage.NewExecuted(this.session.ExecutionId,
                TriggerExecutionResult.NewChangesDetected(FSharpOption<string[]>.Some(changes))));
        }

        public void NotifySomethingChanged()
        {
            _ = this.executionContext.StatusNotifier.Report(HostedExecutorMessage.NewExecuted(this.session.ExecutionId,
                TriggerExecutionResult.NewChangesDetected(FSharpOption<string[]>.None)));
        }

        public void NotifyError(Exception error)
        {
            _ = this.executionContext.StatusNotifier.Report(HostedExecutorMessage.NewExecuted(this.session.ExecutionId,
                TriggerExecutionResult.NewExecutionFailed(error)));
        }
    }
}
