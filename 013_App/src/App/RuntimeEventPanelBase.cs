/*
 * An abstract WPF panel that lists runtime events as a vertical, scrollable stack of views inside
 * a border. SetEvents rebuilds the stack by asking the subclass's CreateEventView for one view per
 * event and wiring four requests from each view back to this panel. The panel passes those
 * requests on to its own subscribers through the RaiseActionEvent overloads. Three of them are
 * held in private delegate fields that are reached through the AddActionHandler and
 * RemoveActionHandler overloads, and save-script requests go out through the public PairChanged
 * event. GetEventsText joins the text of the views currently shown.
 */
using JetBrains.Annotations;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.InputState;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace App
{
    internal abstract class RuntimeEventPanelBase : UserControl
    {
        public RuntimeEventPanelBase()
        {
            // The stack panel already exists from its field initializer when this body runs.
            // Horizontal scrolling is off and vertical scrolling appears as needed.
            ScrollContainer scrollContainer = ControlFactory.CreateScrollContainer(this.stackPanel, false, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto, null);
            this.Content = this.issuesBorder = ControlFactory.CreateBorder(scrollContainer, Brushes.QuaternaryBrushKey, Brushes.GrayDarkBrushKey, null, null, null, null);
        }

        public Project GetProject() => this.project;

        public void SetProject(Project value) => this.project = value;

        public string GetContextName() => this.contextInfo;

        public void SetContextName(string value) => this.contextInfo = value;

        public void SetEvents(IEnumerable<RuntimeEvent> runtimeEvents)
        {
            // Existing views are removed first, so a null or empty list leaves the panel empty.
            this.stackPanel.Children.Clear();
            if (CollectionUtil.IsEnumerableNullOrEmpty(runtimeEvents))
            {
                return;
            }

            foreach (RuntimeEvent runtimeEvent in runtimeEvents)
            {
                // Only the first event's view gets a top margin of 5, which adds space above the
                // list without doubling the gaps between views.
                double topMargin = runtimeEvent == runtimeEvents.First() ? 5 : 0;
                ErrorViewBase issueViewControl = this.CreateEventView(
                    runtimeEvent,
                    this.panelKind,
                    this.GetProject(),
                    this.GetContextName()
                );
                // The subclass may return null for an event; that event is skipped and nothing is
                // wired for it.
                if (issueViewControl == null)
                {
                    continue;
                }
                { issueViewControl.Margin = new Thickness(5, topMargin, 5, 5); }
                // Each view's requests go to the handlers below, which raise them again from this
                // panel.
                issueViewControl.AddActionInputRequested(this.IssueControl_ActionInputRequested);
                issueViewControl.AddModuleSelectRequested(this.IssueControl_ModuleSelectRequested);
                issueViewControl.AddSaveScriptRequested(this.IssueControl_SaveScriptRequested);
                issueViewControl.AddInputStateChanged(this.IssueControl_InputStateChanged);

                this.stackPanel.Children.Add(issueViewControl);
            }
        }

        public void ClearEvents() => this.stackPanel.Children.Clear();

        public LauncherPanel PanelKind
        {
            get => this.panelKind;
            set
            {
                this.panelKind = value;
                // The border is 1 thick only for ErrorsDialog and 0 for every other kind.
                this.issuesBorder.BorderThickness = new Thickness(this.panelKind == LauncherPanel.ErrorsDialog ? 1 : 0);
            }
        }

        public string GetEventsText()
        {
            StringBuilder malOutput = new StringBuilder();
            List<ErrorViewBase> rtbs = this.stackPanel.Children.OfType<ErrorViewBase>().ToList();
            // Views are joined with a blank line between them and nothing after the last. For
            // views with texts A, B and C the result is A, a blank line, B, a blank line, C; with
            // no views it is an empty string.
            for (int i = 0; i <= rtbs.Count - 1; i++)
            {
                malOutput.Append(rtbs[i].GetText().ToString());
                if (i < rtbs.Count - 1)
                {
                    malOutput.AppendLine();
                    malOutput.AppendLine();
                }
            }
            return malOutput.ToString();
        }

        // Events for the issue view controls underlying this panel

        public void AddActionHandler(ObjectEventHandler<ActionBase> value)
        {
            // The overloads differ only in the payload type, and that type decides which delegate
            // field the handler joins.
            this.ActionInputRequested += value;
        }

        public void RemoveActionHandler(ObjectEventHandler<ActionBase> value)
        {
            this.ActionInputRequested -= value;
        }

        public void AddActionHandler(ObjectEventHandler<Module> value)
        {
            this.ModuleSelectRequested += value;
        }

        public void RemoveActionHandler(ObjectEventHandler<Module> value)
        {
            this.ModuleSelectRequested -= value;
        }

        /// <summary>
        /// Unlike the other three, this is a public event, and it carries the save-script requests
        /// from the views.
        /// </summary>
        public event ObjectEventHandler<Tuple<string, string>> PairChanged;

        public void AddActionHandler(ObjectEventHandler<Tuple<string, InputState>> value)
        {
            this.InputStateChanged += value;
        }

        public void RemoveActionHandler(ObjectEventHandler<Tuple<string, InputState>> value)
        {
            this.InputStateChanged -= value;
        }

        // Protected event invokers

        [CanBeNull]
        protected abstract ErrorViewBase CreateEventView([NotNull] RuntimeEvent runtimeEvent,
            LauncherPanel layout, [NotNull] Project project, [CanBeNull] string contextInfo);

        /// <summary>
        /// Each overload is virtual, so a subclass can step in before subscribers are called; with
        /// no handler attached, nothing is invoked.
        /// </summary>
        protected virtual void RaiseActionEvent(ObjectEventArgs<ActionBase> e) => this.ActionInputRequested?.Invoke(this, e);

        protected virtual void RaiseActionEvent(ObjectEventArgs<Module> e) => this.ModuleSelectRequested?.Invoke(this, e);

        protected virtual void RaiseActionEvent(ObjectEventArgs<Tuple<string, string>> e) => this.PairChanged?.Invoke(this, e);

        protected virtual void RaiseActionEvent(ObjectEventArgs<Tuple<string, InputState>> e) => this.InputStateChanged?.Invoke(this, e);

        private void IssueControl_ActionInputRequested(object sender, ObjectEventArgs<ActionBase> e) => this.RaiseActionEvent(e);

        private void IssueControl_ModuleSelectRequested(object sender, ObjectEventArgs<Module> e) => this.RaiseActionEvent(e);

        /// <summary>
        /// Save-script requests are passed on as PairChanged.
        /// </summary>
        private void IssueControl_SaveScriptRequested(object sender, ObjectEventArgs<Tuple<string, string>> e) => this.RaiseActionEvent(e);

        private void IssueControl_InputStateChanged(object sender, ObjectEventArgs<Tuple<string, InputState>> e) => this.RaiseActionEvent(e);

        // Events for the issue view control

        private ObjectEventHandler<ActionBase> ActionInputRequested;

        private ObjectEventHandler<Module> ModuleSelectRequested;

        private ObjectEventHandler<Tuple<string, InputState>> InputStateChanged;

        private Project project;

        private readonly Border issuesBorder;

        private LauncherPanel panelKind;

        /// <summary>
        /// Starts as an empty string rather than null and is passed to every CreateEventView call.
        /// </summary>
        private string contextInfo = string.Empty;

        private readonly StackPanel stackPanel = new StackPanel();
    }
}
