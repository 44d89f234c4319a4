using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.InputState;
using Morph.CSContracts.Util;

namespace Views
{
    /// <summary>
    /// A scrollable panel that lists runtime events.
    /// </summary>
    internal abstract class RuntimeEventsPanelBase : UserControl
    {
        #region Private member

        /// <summary>
        /// A box to hold the items
        /// </summary>
        private Border _outbox;

        /// <summary>
        /// A kind of panel in which we are displaying the events.
        /// </summary>
        private PanelKind _displayHolder;

        /// <summary>
        /// An event that is fired when any of the actions in the event views fires an event.
        /// </summary>
        private ObjectEventHandler<ActionBase> _actionEvent;

        /// <summary>
        /// An event that is fired when any of the modules in the event views fires an event.
        /// </summary>
        private ObjectEventHandler<Module> _moduleEvent;

        /// <summary>
        /// An event that is fired when any of the entries in the event views fires an event.
        /// </summary>
        private ObjectEventHandler<Tuple<string, string>> _moduleOptionChange;

        /// <summary>
        /// An event that is fired when any of the input states in the event views fires an event.
        /// </summary>
        private ObjectEventHandler<Tuple<string, InputState>> _onDoneInputStateChange;

        // the current project
        private Project _proj;

        // name of the context to which the content belongs
        private String _tabName = String.Empty;

        /// <summary>
        /// All event views are children of this stack, and GetAllEventsText reads them back from
        /// here.
        /// </summary>
        private readonly StackPanel _panel = new StackPanel();

        #endregion Private member

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimeEventsPanelBase"/> class.
        /// </summary>
        public RuntimeEventsPanelBase()
        {
            // Horizontal scrolling is disabled, so the event views wrap to the panel's width and
            // only scroll vertically.
            var sv = ControlFactory.NewScrollViewer(_panel, scrollX: ScrollBarVisibility.Disabled, scrollY: ScrollBarVisibility.Auto);
            this._outbox = ControlFactory.NewBorder(sv, style: "OutputItemBorder");
            this.Content = this._outbox;
        }

        #endregion Constructors

        #region Utilities

        /// <summary>
        /// Gets the project to which these events belong.
        /// </summary>
        public Project GetProject()
        {
            return _proj;
        }

        /// <summary>
        /// Sets the project to which these events belong.
        /// </summary>
        public void SetProject(Project proj)
        {
            _proj = proj;
        }

        /// <summary>
        /// Gets the context name for this panel.
        /// </summary>
        public string GetContextName()
        {
            return this._tabName;
        }

        /// <summary>
        /// Sets the context name for this panel.
        /// </summary>
        public void SetContextName(string name)
        {
            this._tabName = name;
        }

        /// <summary>
        /// Shows the <see cref="RuntimeEvent"/>s.
        /// </summary>
        public void ShowEvents(IEnumerable<RuntimeEvent> events)
        {
            // Existing views are removed first, so that calling this with an empty or null
            // sequence leaves the panel empty.
            this._panel.Children.Clear();

            if (CollectionUtil.IsEnumerableNullOrEmpty(events)) return;

            foreach (var ev in events)
            {
                // Only the event equal to the first one gets a top margin of 5; the others rely on
                // the 5-pixel bottom margin of the view above. The sequence is enumerated more
                // than once here.
                var mrg = ev == events.First() ? 5.0 : 0;
                // The current kind, project and context name are passed in when each view is
                // created, so changing them later does not update the views already shown.
                var rt = this.CreateEventView(ev, this._displayHolder, this.GetProject(), this.GetContextName());
                rt.Margin = new Thickness(5, mrg, 5, 5);

                // add our outselves as handler to the actions.
                rt.ActionExecuted += (x, e) => this.OnActionRequested(e);
                // Every request from a child view is raised again by this panel, so subscribers
                // need only listen to the panel.
                rt.ModuleExecuted += this._HandleModuleRequested;
                rt.ModuleOptionChanged += this._HandleEntryRequested;
                rt.OnDoneInputStateChange += (y, e) => this.OnInputStateRequested(e);

                this._panel.Children.Add(rt);
            }
        }

        /// <summary>
        /// Clears th panel.
        /// </summary>
        public void ClearEvents()
        {
            this._panel.Children.Clear();
        }

        /// <summary>
        /// Gets or sets the kind of panel.
        /// </summary>
        public PanelKind Kind
        {
            get { return _displayHolder; }
            set
            {
                _displayHolder = value;
                // Only the errors dialog kind shows a 1-pixel frame.
                this._outbox.BorderThickness = new Thickness(this._displayHolder == PanelKind.ErrorsDialog ? 1 : 0);
            }
        }

        /// <summary>
        /// Gets the text of all the events, separated by blank lines.
        /// </summary>
        public string GetAllEventsText()
        {
            var t = new System.Text.StringBuilder();
            // Children that are not RuntimeEventView are skipped.
            var elements = this._panel.Children.OfType<RuntimeEventView>().ToList();
            for (int i = 0; i <= elements.Count - 1; i++)
            {
                t.Append(elements[i].GetCopiedData().ToString());
                // Two line breaks go between entries, leaving one blank line between them and none
                // after the last one.
                if (i < elements.Count - 1)
                {
                    t.AppendLine();
                    t.AppendLine();
                }
            }

            return t.ToString();
        }

        /// <summary>
        /// Creates a new display component.
        /// </summary>
        protected abstract RuntimeEventView CreateEventView(RuntimeEvent ev, PanelKind dpInW, Project proj, String tabName);

        #endregion Utilities

        #region Events

        /// <summary>
        /// Occurs when an action button in any of the sub controls was executed.
        /// </summary>
        public event ObjectEventHandler<ActionBase> ActionRequested
        {
            // Subscribers are kept in explicit delegate fields, so the On… methods below can raise
            // them. Delegate.Remove ignores a handler that is not present.
            add { this._actionEvent = (ObjectEventHandler<ActionBase>)Delegate.Combine(this._actionEvent, value); }
            remove { this._actionEvent = (ObjectEventHandler<ActionBase>)Delegate.Remove(this._actionEvent, value); }
        }

        /// <summary>
        /// Occurs when a module button in any of the sub controls was executed.
        /// </summary>
        public event ObjectEventHandler<Module> ModuleRequested
        {
            add { this._moduleEvent = (ObjectEventHandler<Module>)Delegate.Combine(this._moduleEvent, value); }
            remove { this._moduleEvent = (ObjectEventHandler<Module>)Delegate.Remove(this._moduleEvent, value); }
        }

        /// <summary>
        /// Occurs when an entry in any of the sub controls was requested.
        /// </summary>
        public event ObjectEventHandler<Tuple<string, string>> EntryRequested
        {
            add { this._moduleOptionChange = (ObjectEventHandler<Tuple<string, string>>)Delegate.Combine(this._moduleOptionChange, value); }
            remove { this._moduleOptionChange = (ObjectEventHandler<Tuple<string, string>>)Delegate.Remove(this._moduleOptionChange, value); }
        }

        /// <summary>
        /// Occurs when an input state in any of the sub controls was requested.
        /// </summary>
        public event ObjectEventHandler<Tuple<string, InputState>> InputStateRequested
        {
            add { this._onDoneInputStateChange = (ObjectEventHandler<Tuple<string, InputState>>)Delegate.Combine(this._onDoneInputStateChange, value); }
            remove { this._onDoneInputStateChange = (ObjectEventHandler<Tuple<string, InputState>>)Delegate.Remove(this._onDoneInputStateChange, value); }
        }

        /// <summary>
        /// Raise an event that an action was requested.
        /// </summary>
        protected virtual void OnActionRequested(ObjectEventArgs<ActionBase> e)
        {
            // A request is dropped when there are no subscribers.
            if (this._actionEvent != null) this._actionEvent(this, e);
        }

        /// <summary>
        /// Raise an event that a module was requested.
        /// </summary>
        protected virtual void OnModuleRequested(ObjectEventArgs<Module> e)
        {
            if (this._moduleEvent != null) this._moduleEvent(this, e);
        }

        /// <summary>
        /// Raise an event that an entry was requested.
        /// </summary>
        protected virtual void OnEntryRequested(ObjectEventArgs<Tuple<string, string>> e)
        {
            if (this._moduleOptionChange != null) this._moduleOptionChange(this, e);
        }

        /// <summary>
        /// Raise an event that an input state was requested.
        /// </summary>
        protected virtual void OnInputStateRequested(ObjectEventArgs<Tuple<string, InputState>> e)
        {
            if (this._onDoneInputStateChange != null) this._onDoneInputStateChange(this, e);
        }

        /// <summary>
        /// Passes on a module request from a sub control.
        /// </summary>
        private void _HandleModuleRequested(object sender, ObjectEventArgs<Module> e)
        {
            this.OnModuleRequested(e);
        }

        /// <summary>
        /// Passes on an entry request from a sub control.
        /// </summary>
        private void _HandleEntryRequested(object sender, ObjectEventArgs<Tuple<string, string>> e)
        {
            this.OnEntryRequested(e);
        }

        #endregion Events
    }
}
