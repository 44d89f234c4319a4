/*
 * Abstract base for Tableau command editor controls, holding the edited command, the connector and
 * the change-watching state. Subclasses implement ShowProperties, GetPropertyChanges and Apply,
 * and may override Validate and ValidateRelativePath, which accept everything by default. Attach
 * hooks an AppControlWatcher onto the control's Content so that edits reach the supplied callback,
 * and Detach stops it and drops the callback.
 */
using System;
using System.Windows.Controls;

using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.Actions;
using Morph.CSContracts.Commands;

namespace Editors
{
	internal abstract class TableauCommandEditorBase : UserControl, IDisposable
	{
        private TableauDataConnectorBase dataConnector;
        private TableauCommandBase command;
		private AppControlWatcher contentBinding;
		protected Action<EventArgs> EventCallback;
        private ActionContainer actionContainer;

        public abstract void ShowProperties();
        public abstract void GetPropertyChanges(ChangeRecorder p0);
        public abstract void Apply();

		public TableauCommandEditorBase(TableauCommandBase d)
		{
			// The command is fixed at construction, because SetCommand is private and is called
			// only here.
			SetCommand(d);
		}

        public TableauDataConnectorBase DataConnector
        {
            get { return dataConnector; }
            private set { dataConnector = value; }
        }

        public TableauCommandBase GetCommand()
        {
            return command;
        }

        private void SetCommand(TableauCommandBase d)
        {
            command = d;
        }

        public virtual void SetDataConnector(TableauDataConnectorBase d, bool e)
        {
            // The base only stores the connector; the bool argument is left to overrides.
            this.DataConnector = d;
        }

        public virtual bool Validate()
        {
            return true;
        }

        public virtual bool ValidateRelativePath()
        {
            return true;
        }

        public virtual void Dispose()
        {
            
        }

		public void Attach(Action<EventArgs> callback)
		{
			EventCallback = callback;
			contentBinding = new AppControlWatcher(new object[] { this.Content }, EventCallback, Array.Empty<string>());
			contentBinding.Attach();
		}

		public void Detach()
		{
			if (contentBinding != null)
				contentBinding.Detach();
			EventCallback = null;
		}

	    public virtual ActionContainer Container
	    {
	        get { return actionContainer; }
	        set
	        {
	            actionContainer = value;
                // Setting a container initializes its properties from the current Content; a null
                // container is stored without initialization.
                actionContainer?.AutoInitializeProperties(this.Content);
            }
	    }
    }
}
