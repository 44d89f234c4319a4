using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;

namespace Views
{
    /// <summary>
    /// The base class for editors of actions
    /// </summary>   
    internal abstract class ActionEditorBase : UserControl, IDisposable
    {
        /// <summary>
        /// The execution context of the editor
        /// </summary>
        private CommandExecutionContext context;

        /// <summary>
        /// The associated action
        /// </summary>
        private ActionBase action;

        /// <summary>
        /// Flag indicating whether ShowPropertiesOverride is in progress.
        /// This flag is used to ignore property change events when the control is being loaded.
        /// </summary>
        protected bool SuppressChanges;

        /// <summary>
        /// Handler that is invoked when a child control has been changed
        /// </summary>
        private EventHandler propertyChanged;

        /// <summary>
        /// Gets the execution context
        /// </summary>
        public CommandExecutionContext GetContext()
        {
            return context;
        }

        /// <summary>
        /// Sets the execution context
        /// </summary>
        public void SetContext(CommandExecutionContext value)
        {
            context = value;
        }

        /// <summary>
        /// Gets the associated action
        /// </summary>
        public ActionBase GetAction()
        {
            return action;
        }

        /// <summary>
        /// Sets the associated action
        /// </summary>
        public void SetAction(ActionBase value)
        {
            action = value;
        }

        /// <summary>
        /// Executes the show properties override action
        /// </summary>
        public void ShowProperties2()
        {
            // Ignore changes to controls while the action is being loaded onto the UI
            SuppressChanges = true;

            // Handlers are detached while the action is being loaded onto the controls, and
            // attached again afterwards, so user edits after the load reach OnChildChanged.
            UnsubscribePropertyChangedHandlers();

            ShowPropertiesOverride();

            SubscribePropertyChangedHandlers();

            SuppressChanges = false;
        }

        /// <summary>
        /// Gets the set of properties that are added/removed/updated on the 
        /// action given the current actions. 
        /// </summary>
        /// <param name="delta">
        /// The set of properties to be updated.
        /// </param>
        public void HandlePropertyChange(PropertyChangeList delta)
        {
            // While SuppressChanges is true, the delta is left untouched; callers get an unchanged
            // list rather than the differences caused by loading values into the controls.
            if (!SuppressChanges)
            {
                GetPropertyChangesOverride(delta);
            }
        }

        /// <summary>
        /// Virtual method for displaying the information about the action onto 
        /// the User Interface
        /// </summary>
        public virtual void ShowPropertiesOverride()
        {
        }

        /// <summary>
        /// Virtual method to apply the changes done to the UI onto the action
        /// object
        /// </summary>
        public virtual void Apply()
        {
        }

        /// <summary>
        /// Virtual method to ensure, before closing the editor, that everything
        /// in the editor is okay
        /// </summary>
        /// <returns>boolean</returns>
        public virtual bool Validate()
        {
            return true;
        }

        /// <summary>
        /// Virtual method to validate input and output paths for in a data connector that are only valid if they are relative.
        /// </summary>
        /// <returns>True if valid; otherwise false</returns>
        public virtual bool ValidateRelativePath()
        {
            return true;
        }

        /// <summary>
        /// Virtual method to fetch the modifications to the properties
        /// </summary>
        /// <param name="delta">
        /// The set of added/removed/updated properties
        /// </param>
        public virtual void GetPropertyChangesOverride(PropertyChangeList delta)
        {
        }

        /// <summary>
        /// Virtual method to revert actions performed on the UI
        /// </summary>
        public virtual void Revert()
        {
        }

        /// <summary>
        /// Virtual method to set initial focus for the editor
        /// </summary>
        public virtual void SetInitialFocus()
        {
        }

        /// <summary>
        /// Virtual method used to get whether to show "Use Data Connectors" checkbox.
        /// </summary>
        public virtual bool UsesDataConnectors
        {
            get { return false; }
        }

        /// <summary>
        /// Virtual method to check if the ActionEditor provides an extender button
        /// </summary>
        public virtual bool HasExtender
        {
            get { return false; }
        }

        /// <summary>
        /// Virtual method to show or hide supplementary options to setup the current actionEditor
        /// </summary>
        public virtual void ShowExtender(bool show)
        {
        }

        /// <summary>
        /// Virtual method to define the ShowExtenderButton caption
        /// </summary>
        public virtual string ShowExtenderText
        {
            get { return Message.Transformations_Options; }
        }

        /// <summary>
        /// Virtual method to define the HideExtenderButton caption
        /// </summary>
        public virtual string HideExtenderText
        {
            get { return Message.Transformations_Make_Choice; }
        }

        /// <summary>
        /// Virtual method to define the ExtenderButton width
        /// </summary>
        public virtual int ExtenderButtonWidth
        {
            get { return 100; }
        }

        /// <summary>
        /// Method that registers the UI elements onto the property handler
        /// </summary>
        protected virtual void SubscribePropertyChangedHandlers()
        {
            // Only a Grid or a StackPanel as direct Content is walked; any other root, or a null
            // Content, subscribes nothing, so such editors never raise change notifications from
            // here.
            if (Content is Grid)
            {
                var content = (Grid)Content;
                // Only the direct children of the root panel are passed on.
                SubscribeChildren(content.Children);
            }
            else if (Content is StackPanel)
            {
                var content = (StackPanel)Content;
                SubscribeChildren(content.Children);
            }
        }

        /// <summary>
        /// Method that unregisters the UI elements from the property handler
        /// </summary>
        protected virtual void UnsubscribePropertyChangedHandlers()
        {
            // This must mirror SubscribePropertyChangedHandlers so the same children are detached;
            // an override of one should override the other.
            if (Content is Grid)
            {
                var content = (Grid)Content;
                UnsubscribeChildren(content.Children);
            }
            else if (Content is StackPanel)
            {
                var content = (StackPanel)Content;
                UnsubscribeChildren(content.Children);
            }
        }

        /// <summary>
        /// Subscribes event handlers so that we are able to detect
        /// changes to the properties
        /// </summary>
        /// <param name="elements">
        /// Set of UIElements that we want to detect changes in
        /// </param>
        protected void SubscribeChildren(IEnumerable elements)
        {
            // A new delegate over the same instance method compares equal, which lets
            // UnsubscribeChildren remove a handler added by an earlier call.
            ClipboardHelper.Subscribe(elements, new Action<EventArgs>(OnChildChanged), Array.Empty<string>());
        }

        /// <summary>
        /// Unsubscribes from event changes previously subscribed
        /// </summary>
        /// <param name="elements">
        /// The collection of controls
        /// </param>
        protected void UnsubscribeChildren(IEnumerable elements)
        {
            ClipboardHelper.Unsubscribe(elements, new Action<EventArgs>(OnChildChanged), Array.Empty<string>());
        }

        /// <summary>
        /// Disposes anchors and other resources.
        /// </summary>
        public virtual void Dispose()
        {
            // Dispose detaches the child handlers that ShowProperties2 left attached.
            UnsubscribePropertyChangedHandlers();
        }

        /// <summary>
        /// Gets the display name of the associated action
        /// </summary>
        /// <returns>String display name</returns>
        public string GetActionDisplayName()
        {
            // Throws if no action has been set, since GetAction() is dereferenced directly.
            return ContractsUtil.GetDisplayName(GetAction().GetType());
        }

        /// <summary>
        /// Gets the project associated with the editor
        /// </summary>
        /// <returns>Project</returns>
        public Project GetProject()
        {
            // Throws if SetContext has not been called with a non-null context.
            return GetContext().GetProject();
        }

        /// <summary>
        /// Queries values of the first input for autocompletion
        /// </summary>
        /// <param name="queryExpression">The queryString</param>
        /// <returns>Values matching the query expression</returns>
        protected IEnumerable<string> GetInputValues(string queryExpression)
        {
            return ClipboardHelper.Format(GetAction().FirstInput, queryExpression);
        }

        /// <summary>
        /// Selects an item on ItemsControl by its value
        /// </summary>
        /// <param name="itemsControl">elements</param>
        /// <param name="mostRecent">The value of the item</param>
        /// <param name="mostRecentOperationName">Displayed operation name</param>
        protected void SelectItemByValue(ItemsControl itemsControl, object mostRecent, string mostRecentOperationName)
        {
            ItemHighlighter.Highlight(itemsControl, mostRecent, mostRecentOperationName);
        }

        /// <summary>
        /// Selects an item on ItemsControl by its index
        /// </summary>
        /// <param name="itemsControl">elements</param>
        /// <param name="index">the index of the item</param>
        /// <param name="mostRecentOperationName">Displayed operation name</param>
        protected void SelectItemByIndex(ItemsControl itemsControl, int index, string mostRecentOperationName)
        {
            ItemHighlighter.HighlightIndex(itemsControl, index, mostRecentOperationName);
        }

        /// <summary>
        /// Adds a handler that is invoked when a child control has been changed
        /// </summary>
        public void AddPropertyChanged(EventHandler value)
        {
            // Lock-free add: the combined delegate is published only if the field still holds the
            // snapshot it was built from; otherwise the loop retries with the value another thread
            // stored in the meantime.
            var currentHandler = propertyChanged;
            EventHandler expectedHandler;
            do
            {
                expectedHandler = currentHandler;
                var combinedHandler = (EventHandler)Delegate.Combine(expectedHandler, value);
                // CompareExchange returns the value the field held before the call; equality with
                // expectedHandler means the swap happened.
                currentHandler = Interlocked.CompareExchange(ref propertyChanged, combinedHandler, expectedHandler);
            } while (currentHandler != expectedHandler);
        }

        /// <summary>
        /// Removes a handler previously added with AddPropertyChanged
        /// </summary>
        public void RemovePropertyChanged(EventHandler value)
        {
            var currentHandler = propertyChanged;
            EventHandler expectedHandler;
            do
            {
                expectedHandler = currentHandler;
                // Delegate.Remove drops the last matching occurrence of value and yields null when
                // no handlers remain; removing an absent handler leaves the list unchanged.
                var remainingHandler = (EventHandler)Delegate.Remove(expectedHandler, value);
                currentHandler = Interlocked.CompareExchange(ref propertyChanged, remainingHandler, expectedHandler);
            } while (currentHandler != expectedHandler);
        }

        #region Helper methods

        /// <summary>
        /// Method to call when a child control has been changed
        /// </summary>
        /// <param name="e">The event arguments</param>
        protected virtual void OnChildChanged(EventArgs e)
        {
            // Reading the field once into a local keeps the null check and the call on the same
            // delegate even if another thread removes handlers in between.
            var handler = propertyChanged;
            handler?.Invoke(this, e);
        }

        #endregion //Helpers
    }
}
