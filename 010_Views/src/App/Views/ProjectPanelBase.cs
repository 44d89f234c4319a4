/*
 * Abstract base for project panels, holding a BaseDriver context that SetContext supplies. Its
 * accessors fetch the session, selection, main window, project and module through that context.
 * Virtual hooks for confirming, validating, showing, hiding, enabling and disposing default to
 * no-ops or neutral results that subclasses override. Protected helpers build a docked form
 * layout, and a private delegate carries the changed notifications that RaiseChanged sends.
 */
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using System.Windows.Controls;
using System.Windows;
using System;

namespace App.Views
{
    internal abstract class ProjectPanelBase : UserControl, IDisposable
    {
        private BaseDriver context;
        private EventHandler changed;

        protected ProjectPanelBase()
        {
        }

        /// <summary>
        /// Null until SetContext is called. Most accessors below dereference it directly and would
        /// throw before then; GetDatasetInfo is the exception.
        /// </summary>
        public BaseDriver GetContext()
        {
            return context;
        }

        public void SetContext(BaseDriver main)
        {
            this.context = main;
        }

        public AnalysisSession GetFileSource()
        {
            return GetContext().Session;
        }

        public SelectionService GetSession()
        {
            return GetContext().GetSelection();
        }

        public MainWindow GetDatasetInfo()
        {
            // Uses a null-conditional call, so it returns null instead of throwing when no context
            // is set.
            return GetContext()?.GetMainWindow();
        }

        public Project GetProject()
        {
            return GetContext().GetProject();
        }

        public Module GetModule()
        {
            return GetContext().GetModule();
        }

        public string GetProjectFilePath()
        {
            // Returns an empty string when there is no project, but still needs a context to ask
            // for one.
            if (GetProject() == null)
            {
                return string.Empty;
            }
            return GetProject().FilePath;
        }

        public virtual bool? TryConfirm(bool duplicateMode)
        {
            // Returns null by default. Subclasses override this to return true or false.
            return null;
        }

        public virtual bool IsValid()
        {
            return true;
        }

        public virtual void SetEnabled(bool enabled) { }

        public virtual void DisposeDriverControls() { }

        public virtual void Dispose() { }

        public virtual void OnShow() { }

        public virtual void OnHide() { }

        public virtual bool HasChanges() { return false; }

        protected DockPanel AddFormPanel()
        {
            // LastChildFill makes the last child added take up the remaining space. Assigning
            // Content replaces anything the panel showed before.
            DockPanel formPanel = new DockPanel
            {
                LastChildFill = true,
                Focusable = false,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            this.Content = formPanel;
            return formPanel;
        }

        protected DockPanel AddFormPanel(DockPanel parent)
        {
            DockPanel groupPanel = new DockPanel
            {
                Focusable = false,
            };
            // Nested groups dock to the top, so they stack vertically in the order they are added.
            DockPanel.SetDock(groupPanel, Dock.Top);
            parent.Children.Add(groupPanel);
            return groupPanel;
        }

        protected TextBlock AddHeader(DockPanel parent, string label)
        {
            // Headers get a top margin of 10, while sub-headers below use 0, so headers stand
            // apart from the content above them.
            TextBlock labelTextBlock = ControlFactory.GetLabel(label, new Thickness(10, 10, 10, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null);
            labelTextBlock.FontSize = 12;
            labelTextBlock.FontWeight = FontWeights.Bold;
            parent.Children.Add(labelTextBlock);
            DockPanel.SetDock(labelTextBlock, Dock.Top);
            return labelTextBlock;
        }

        protected TextBlock AddSubHeader(DockPanel parent, string label)
        {
            TextBlock labelTextBlock = ControlFactory.GetLabel(label, new Thickness(10, 0, 10, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null);
            parent.Children.Add(labelTextBlock);
            DockPanel.SetDock(labelTextBlock, Dock.Top);
            return labelTextBlock;
        }

        protected HeaderSectionView AddEditor(DockPanel parent, object control, bool isFormRoot)
        {
            // No dock is set on the editor. If it is the last child of a LastChildFill panel, it
            // fills the remaining space.
            var guiControl = ControlFactory.SetControl(control, isFormRoot, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto);
            parent.Children.Add(guiControl);
            return guiControl;
        }

        protected ActionButton AddButton(DockPanel parent, RoutedEventHandler handler, Dock dock, string msg)
        {
            // The dock side is chosen by the caller, unlike headers, which are always docked to
            // the top.
            var hiddenParameterHelp = ControlFactory.GetHiddenParameterHelp(msg, LabelProvider.GetIcon(StringLookup.Get(1634111827)), null, 25, 16, 16, new Thickness(10, 10, 10, 0), HorizontalAlignment.Left, VerticalAlignment.Center, "hiddenParameterHelp", handler);
            DockPanel.SetDock(hiddenParameterHelp, dock);
            parent.Children.Add(hiddenParameterHelp);
            return hiddenParameterHelp;
        }

        public void AddChangedHandler(EventHandler handler)
        {
            // Delegate.Combine appends the handler. Removing a handler that was never added leaves
            // the list unchanged.
            changed = (EventHandler)System.Delegate.Combine(changed, handler);
        }

        public void RemoveChangedHandler(EventHandler handler)
        {
            changed = (EventHandler)System.Delegate.Remove(changed, handler);
        }

        protected virtual void RaiseChanged()
        {
            // Does nothing when no handlers are registered. It is virtual so subclasses can add
            // work around the notification.
            changed?.Invoke(this, EventArgs.Empty);
        }

        protected string Localize(string resourceKey)
        {
            return Localizer.Localize(this, resourceKey) ?? string.Empty;
        }
    }
}
