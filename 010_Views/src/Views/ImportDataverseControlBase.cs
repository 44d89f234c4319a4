/*
 * Serves as the abstract base for controls that edit a Microsoft Dataverse import command. It
 * keeps the command passed at construction and exposes its action and first input dataset. It
 * holds a replaceable data-connector factory that returns null until SetConnectorFactory is
 * called. StartActionHost attaches a watcher over the control's Content that raises the given
 * callback, and StopActionHost detaches it. SetActionContainer lets the container initialize
 * properties from Content.
 */
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using System;
using System.Windows.Controls;

namespace Views
{
    internal abstract class ImportDataverseControlBase : UserControl
    {
        private readonly Morph.CSContracts.Commands.ImportMicrosoftDataverseCommandBase _commandBase = null;

        private AppControlWatcher _propertyWatcher = null;
        private ActionContainer _container = null;

        public abstract void LoadContent();
        public abstract void GetPropertyChanges(NamedItemCollection changes);
        public abstract void ShowProperties();
        public abstract void Apply();

        protected ImportDataverseControlBase(Morph.CSContracts.Commands.ImportMicrosoftDataverseCommandBase commandBase)
        {
            _commandBase = commandBase;
        }

        #region Properties
        /// <summary>
        /// The null-conditional chain yields null when the command or its action is missing,
        /// whereas Action below dereferences GetCommand() directly.
        /// </summary>
        public Morph.CSContracts.MetaDataset InputDataset => GetCommand()?.Action?.FirstInput;

        /// <summary>
        /// The default factory returns null, so callers get no connector until one is supplied.
        /// </summary>
        private Func<MicrosoftDataverseDataConnector> GetDataConnector = () => null;

        public Func<MicrosoftDataverseDataConnector> GetConnectorFactory()
        {
            return GetDataConnector;
        }

        public void SetConnectorFactory(Func<MicrosoftDataverseDataConnector> getDataConnector)
        {
            GetDataConnector = getDataConnector;
        }
        #endregion

        #region Commands and data access
        public virtual void RefreshView() { }

        public Morph.CSContracts.Actions.ImportMicrosoftDataverseAction Action => GetCommand().Action;

        public Morph.CSContracts.Commands.ImportMicrosoftDataverseCommandBase GetCommand()
        {
            return _commandBase;
        }
        #endregion

        #region Dialog functions
        public void StartActionHost(System.Action<EventArgs> raiseEventAction)
        {
            // Only the Content object present at this call is watched; Content assigned later is
            // not covered by this watcher.
            _propertyWatcher = new AppControlWatcher(new object [] { Content }, raiseEventAction, Array.Empty<string>());
            _propertyWatcher.Attach();
        }

        public void StopActionHost()
        {
            // Nothing happens if StartActionHost was never called, because no watcher exists yet.
            _propertyWatcher?.Detach();
        }

        public ActionContainer GetActionContainer()
        {
            return _container;
        }

        public void SetActionContainer(ActionContainer actionContainer)
        {
            _container = actionContainer;

            // Passing null clears the container and skips auto-initialization.
            _container?.AutoInitializeProperties(Content);
        }
        #endregion
    }
}
