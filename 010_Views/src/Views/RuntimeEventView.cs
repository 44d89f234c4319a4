using System;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.InputState;

namespace Views
{
    /// <summary>
    /// The view of one runtime event in a RuntimeEventsPanelBase. The panel's subclass creates it
    /// (CreateEventView), passes on its requests (an action, a module, an entry, an input state)
    /// and reads its text to copy all events.
    /// </summary>
    internal abstract class RuntimeEventView : UserControl
    {
        /// <summary>
        /// Occurs when an action button of this view was executed.
        /// </summary>
        public event ObjectEventHandler<ActionBase> ActionExecuted;

        /// <summary>
        /// Occurs when a module button of this view was executed.
        /// </summary>
        public event ObjectEventHandler<Module> ModuleExecuted;

        /// <summary>
        /// Occurs when an entry of this view was requested.
        /// </summary>
        public event ObjectEventHandler<Tuple<string, string>> ModuleOptionChanged;

        /// <summary>
        /// Occurs when an input state of this view was requested.
        /// </summary>
        public event ObjectEventHandler<Tuple<string, InputState>> OnDoneInputStateChange;

        /// <summary>
        /// Gets the event's text as it is copied (GetAllEventsText joins these with blank lines).
        /// </summary>
        public abstract object GetCopiedData();
    }
}
