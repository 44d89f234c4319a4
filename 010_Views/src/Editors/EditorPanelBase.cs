using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Controls.WorkArea;
using Module = Morph.CSContracts.Module;

namespace Editors
{
    /// <summary>
    /// Base class for section edit windows.
    /// </summary>
    internal abstract class EditorPanelBase : UserControl,
                                                                                         IDisposable
    {
        #region Fields

        /// <summary>
        /// Parent work area control.
        /// </summary>
        private Morph.Controls.WorkArea.WorkAreaControl workArea;

        /// <summary>
        /// Event handler for when the section has changed.
        /// </summary>
        private EventHandler changed;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        protected EditorPanelBase()
        {
        }
        #endregion

        #region Wrapper around Member Variables and FieldAccesses

        /// <summary>
        /// Gets the property panel control.
        /// </summary>
        /// <returns>Control.</returns>
        public WorkAreaControl GetWorkArea()
        {
            return workArea;
        }
        /// <summary>
        /// Sets the property panel control.
        /// </summary>
        /// <param name="value">Control.</param>
        public void SetWorkArea(WorkAreaControl value)
        {
            workArea = value;
        }

        /// <summary>
        /// Gets the sidebar manager object.
        /// </summary>
        /// <returns>Sidebar manager.</returns>
        public SideBarPanel GetSideBar()
        {
            // GetSideBar, GetReportTabs, GetProject and GetModule all require SetWorkArea to have
            // been called first; otherwise they throw, whereas GetMainWindow returns null.
            return GetWorkArea().SideBar;
        }
        /// <summary>
        /// Gets the tabs control object.
        /// </summary>
        /// <returns>Tabs control.</returns>
        public ReportTabs GetReportTabs()
        {
            return GetWorkArea().ReportTabControl;
        }
        /// <summary>
        /// Gets the MainWindow object.
        /// </summary>
        /// <returns>MainWindow.</returns>
        public Morph.MainWindow GetMainWindow()
        {
            return GetWorkArea()?.AppControl?.MainWindow;
        }
        /// <summary>
        /// Gets the project.
        /// </summary>
        /// <returns>Project.</returns>
        public global::Morph.CSContracts.Project GetProject()
        {
            return GetWorkArea().Project;
        }
        /// <summary>
        /// Gets the project module object.
        /// </summary>
        /// <returns>Project module.</returns>
        public Module GetModule()
        {
            return GetWorkArea().Module;
        }

        /// <summary>
        /// Gets the project file path.
        /// </summary>
        /// <returns>File path.</returns>
        public string GetProjectFilePath()
        {
            // A missing project gives an empty path instead of null.
            if (GetProject() == null)
            {
                return String.Empty;
            }
            return GetProject().FilePath;
        }
        #endregion

        #region Virtuals

        /// <summary>
        /// Checks whether the selection may change.
        /// </summary>
        public virtual bool? AllowSelectionChange(bool promptUser)
        {
            // Null means this panel has no opinion, which is different from true (allow) and false
            // (block); subclasses override this to veto a selection change, possibly after asking
            // the user.
            return null;
        }

        /// <summary>
        /// Applies properties.
        /// </summary>
        /// <returns>True if properties were applied.</returns>
        public virtual bool Apply()
        {
            // The default accepts the edit; an override returns false to keep the panel open after
            // a failed apply.
            return true;
        }
        /// <summary>
        /// Reverts the object with the old data.
        /// </summary>
        /// <param name="refresh">If true refresh the panel with the new values.</param>
        public virtual void Revert(bool refresh)
        {
        }
        /// <summary>
        /// Refreshes loaded properties.
        /// </summary>
        public virtual void Refresh()
        {
        }
        /// <summary>
        /// Dispose.
        /// </summary>
        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Switch to dashboard analysis mode.
        /// </summary>
        public virtual void SwitchToAnalysisMode()
        {
        }

        /// <summary>
        /// Switch from dashboard analysis mode.
        /// </summary>
        public virtual void SwitchFromAnalysisMode()
        {
        }

        /// <summary>
        /// Sets initial focus.
        /// </summary>
        public virtual void SetInitialFocus()
        {
        }

        /// <summary>
        /// True if line is to be painted at bottom of panel.
        /// </summary>
        public virtual bool HasLineAtBottom
        {
            get { return false; }
        }
        #endregion

        #region Other Member Methods

        /// <summary>
        /// Creates the panel content.
        /// </summary>
        /// <returns>Panel content.</returns>
        protected DockPanel CreateContentPanel()
        {
            // The created panel replaces this control's Content, so calling it twice throws away
            // anything built under the first one.
            var dockPanel = new DockPanel
            {
                LastChildFill = true,
                Focusable = false,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            // LastChildFill means the last child added takes the remaining space, so callers add
            // the scrolling content after the headings and notes docked at the top.
            Content = dockPanel;
            return dockPanel;
        }
        /// <summary>
        /// Creates a stack panel inside a panel.
        /// </summary>
        /// <param name="panel">Panel.</param>
        /// <returns>Panel.</returns>
        protected DockPanel CreateSubPanel(DockPanel panel)
        {
            var dockPanel = new DockPanel {Focusable = false};
            DockPanel.SetDock(dockPanel, Dock.Top);
            panel.Children.Add(dockPanel);
            return dockPanel;
        }
        /// <summary>
        /// Creates a title for the panel.
        /// </summary>
        /// <param name="panel">Panel.</param>
        /// <param name="title">Title.</param>
        /// <returns>TextBlock.</returns>
        protected TextBlock AddHeading(DockPanel panel, string title)
        {
            var titleText = ControlFactory.lsd(title, new Thickness(10, 10, 10, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null, null);
            titleText.FontSize = 12;
            titleText.FontWeight = FontWeights.Bold;
            panel.Children.Add(titleText);
            DockPanel.SetDock(titleText, Dock.Top);

            return titleText;
        }

        /// <summary>
        /// Creates text above the content.
        /// </summary>
        /// <param name="panel">Panel.</param>
        /// <param name="text">Text.</param>
        /// <returns>TextBlock.</returns>
        protected TextBlock AddNote(DockPanel panel, string text)
        {
            var textBlock = ControlFactory.lsd(text, new Thickness(10, 0, 10, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null, null);
            panel.Children.Add(textBlock);
            DockPanel.SetDock(textBlock, Dock.Top);

            return textBlock;
        }

        /// <summary>
        /// Creates a scroll viewer.
        /// </summary>
        /// <param name="panel">Panel.</param>
        /// <param name="content">Content.</param>
        /// <param name="paint">Control to paint over scroll viewer.</param>
        /// <returns>Scroll viewer.</returns>
        protected ActionsScrollViewer AddScrollingContent(DockPanel panel, object content, bool paint)
        {
            // Horizontal scrolling is turned off so content wraps to the panel width, and only
            // vertical scrolling appears as it is needed.
            var scrollViewer = ControlFactory.lsg(content, paint, null,
                                          ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto, null);
            panel.Children.Add(scrollViewer);
            return scrollViewer;
        }

        /// <summary>
        /// Creates a button on the top.
        /// </summary>
        /// <param name="panel">Panel.</param>
        /// <param name="dock">Button position.</param>
        /// <param name="eventHandler">Event handler when button is clicked.</param>
        /// <param name="text">Text of button.</param>
        protected ImageLabel AddIconButton(DockPanel panel, RoutedEventHandler eventHandler, Dock dock,
            string text)
        {
            var textBlock = ControlFactory.lrx(text, ImageResources.hic(LocalizedStrings.mal(977430881)),
                        null, 25, 16, 16,
                        new Thickness(10, 10, 10, 0), null, HorizontalAlignment.Left,
                        VerticalAlignment.Center,
                        LocalizedStrings.mal(977498456),
                        Orientation.Horizontal,
                        null, eventHandler);
            // Dock is set by the caller, so a button can be pinned to any edge, but it has to be
            // added before the fill child to avoid being taken as that child.
            DockPanel.SetDock(textBlock, dock);
            panel.Children.Add(textBlock);

            return textBlock;
        }
        #endregion

        #region Events

        /// <summary>
        /// Event called when the section has changed.
        /// </summary>
        public void AddChangedHandler(EventHandler value)
        {
            // This is the lock-free add used by field-like events: take a snapshot, combine, and
            // publish with CompareExchange, retrying if another thread changed the field in
            // between.
            EventHandler ll;
            EventHandler tmp;
            do
            {
                ll = changed;
                tmp = (EventHandler) Delegate.Combine(ll, value);
            } while (ll != Interlocked.CompareExchange(ref changed, tmp, ll));
        }

        /// <summary>
        /// Event called when the section has change.
        /// </summary>
        public void RemoveChangedHandler(EventHandler value)
        {
            // Removing a handler that was never added leaves the delegate the same, so the loop
            // ends after one pass.
            EventHandler ll;
            EventHandler tmp;
            do
            {
                ll = changed;
                tmp = (EventHandler) Delegate.Remove(ll, value);
            } while (ll != Interlocked.CompareExchange(ref changed, tmp, ll));
        }

        /// <summary>
        /// Calls the changed event.
        /// </summary>
        protected virtual void RaiseChanged()
        {
            // Between the null check and the call, a handler removed on another thread could leave
            // the field null; copying it into a local would close that gap.
            if (changed != null)
            {
                changed(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Private Instance Methods

        /// <summary>
        /// Gets localized text.
        /// </summary>
        /// <param name="text">Text to localize.</param>
        /// <returns>Localized string.</returns>
        protected string Localize(string text)
        {
            return Localizer.Localize(this, text);
        }
        #endregion
    }
}
