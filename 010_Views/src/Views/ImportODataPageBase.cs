/*
 * Base for OData import pages that keeps the import command it was built with and exposes that
 * command's action and first input. It also holds a replaceable factory producing either an OData
 * or a web-location connector, an optional watcher over the page content and an optional action
 * container. Subclasses supply the attach, import-context, load and unload hooks.
 */
using Microsoft.FSharp.Core;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using System;
using System.Windows.Controls;

namespace Views
{
    internal abstract class ImportODataPageBase : UserControl
    {
        private readonly ImportODataCommandBase command;
        private AppControlWatcher contentWatcher;
        private ActionContainer actionContainer;

        public abstract void OnPageAttached();

        public abstract void ApplyImportContext(NamedItemCollection items);

        public abstract void OnPageLoaded();

        public abstract void OnPageUnloaded();

        /// <summary>
        /// Defaults to a factory returning null, so GetConnectorFactory yields a delegate even
        /// before SetConnectorFactory is called.
        /// </summary>
        private Func<FSharpChoice<MicrosoftODataConnector, WebLocationDataConnector>> connectorFactory = () => null;

        protected ImportODataPageBase(ImportODataCommandBase command)
        {
            this.command = command;
        }

        public ImportODataCommandBase GetImportCommand()
        {
            return command;
        }

        public MetaDataset InputDataset
        {
            // Yields null when the command or its action is null, whereas Action below reads the
            // command's action without that check.
            get { return GetImportCommand()?.Action?.FirstInput; }
        }

        public Func<FSharpChoice<MicrosoftODataConnector, WebLocationDataConnector>> GetConnectorFactory()
        {
            return connectorFactory;
        }

        public void SetConnectorFactory(Func<FSharpChoice<MicrosoftODataConnector, WebLocationDataConnector>> factory)
        {
            connectorFactory = factory;
        }

        public virtual void OnDataChanged()
        {
        }

        public ImportODataAction Action
        {
            get { return GetImportCommand().Action; }
        }

        public void StartContentWatch(Action<EventArgs> onChanged)
        {
            // The watcher is built over the Content present at this call, with the given callback
            // and an empty string array.
            contentWatcher = new AppControlWatcher(new object[] { Content }, onChanged, Array.Empty<string>());
            contentWatcher.Attach();
        }

        public void StopContentWatch()
        {
            // Does nothing when no watch has been started.
            contentWatcher?.Detach();
        }

        public ActionContainer GetActionContainer()
        {
            return actionContainer;
        }

        public void SetActionContainer(ActionContainer container)
        {
            actionContainer = container;
            // Passing null clears the container and skips property initialization.
            actionContainer?.AutoInitializeProperties(Content);
        }
    }
}
