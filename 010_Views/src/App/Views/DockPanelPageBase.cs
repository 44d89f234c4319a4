using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;

namespace App.Views
{
    /// <summary>
    /// A base panel for showing column level data - single and multiple column data
    /// </summary>
    abstract class DockPanelPageBase : UserControl, IDisposable
    {
        /// <summary>
        /// Set through SetContext. Every helper below except GetActiveSource dereferences it
        /// directly, so they throw until a context has been set.
        /// </summary>
        PageContext _cba;
        /// <summary>
        /// An event that can be wired to outside to announce cnages to this contain are being done and just got done (ie: someone finally did something to it)
        /// </summary>
        private EventHandler _UpdateContainProfile;

        /// <summary>
        /// Gets the parent context
        /// </summary>
        public PageContext GetContext() => _cba;                      // so we are not calling parent subchild parent, etc and do directly

        /// <summary>
        /// Sets the parent context
        /// </summary>
        /// <param name="e"></param>
        public void SetContext(PageContext e)
        {
            _cba = e;
        }

        #region helpers                                                     // so child control(s) don't have to keep going up a chain to ge this information all the time

        public ActionPanel GetDataSource() => GetContext().actionPanel;
        public DataService GetSettings() => GetContext().GetReport();
        /// <summary>
        /// Returns null when the context, project host or main window is missing.
        /// </summary>
        public MainWindow GetActiveSource() => GetContext()?.GetProjectHost()?.GetMainWindow();
        public Project GetProject() => GetContext().GetProject();
        public Module GetModule() => GetContext().GetModule();
        /// <summary>
        /// Returns an empty string, not null, when there is no project.
        /// </summary>
        public string GetFilePath()
        {
            if (GetProject() == null)
                return string.Empty;
            return GetProject().FilePath;
        }

        #endregion

        /// <summary>
        /// Notifies this user control it's time to save any data collected in this panel 
        /// </summary>
        public virtual bool? SaveData(bool force) => null;
        /// <summary>
        /// The base defaults never block: SaveData returns null, Validate returns true and
        /// HasUnsavedChanges returns false unless a page overrides them.
        /// </summary>
        public virtual bool Validate() => true;
        public virtual void SetReadOnly(bool doDisplay) { }
        public virtual void OnActivated() { }

        public virtual void Dispose()
        {

        }

        public virtual void SetIsActive()
        {

        }

        public virtual void OnRefresh()
        {
        }

        public virtual bool HasUnsavedChanges()
        {
            return false;
        }

        #region start opening of dockpanels

        /// <summary>
        /// Prepares the scaffolding for a dockpanel based control,
        /// sets Content method as well
        /// </summary>
        protected DockPanel CreateRootPanel()
        {
            // Replaces any existing Content. With LastChildFill, the child added last takes the
            // remaining space, so add the docked parts first and the fill content (for example
            // from AddScrollContent) last.
            DockPanel dp = new DockPanel() { LastChildFill = true, Focusable = false, HorizontalAlignment = HorizontalAlignment.Stretch };

            Content = dp;

            return dp;
        }

        /// <summary>
        /// Sets up a top control dockpanel
        /// </summary>
        /// <param name="pnlParent"></param>
        protected DockPanel CreateDockedPanel(DockPanel pnlParent)
        {
            // Docked to the top, so successive calls stack downward in the order they are added.
            DockPanel dp = new DockPanel() { Focusable = false };
            DockPanel.SetDock(dp, Dock.Top);
            pnlParent.Children.Add(dp);

            return dp;
        }
        #endregion start opening of dockpanels

        #region single panel setup/working functions
        /// <summary>
        /// Creates a panel label for the control
        /// </summary>
        /// <param name="pnlParent"></param>
        /// <param name="text">Label text</param>
        protected TextBlock AddBoldLabel(DockPanel pnlParent, string text)
        {
            // The margin is 10 left and right, 10 top and 5 bottom; AddLabel uses a top margin of
            // 0, so a plain label sits closer under the one above it.
            TextBlock tb = ControlFactory.CreateLabel(text, new Thickness(10, 10, 10, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null);
            tb.FontSize = 12;
            tb.FontWeight = FontWeights.Bold;

            pnlParent.Children.Add(tb);
            DockPanel.SetDock(tb, Dock.Top);
            return tb;
        }

        /// <summary>
        /// Creates a panel label for the control
        /// </summary>
        /// <param name="pnlParent"></param>
        /// <param name="text">Label text</param>
        protected TextBlock AddLabel(DockPanel pnlParent, string text)
        {
            TextBlock tb = ControlFactory.CreateLabel(text, new Thickness(10, 0, 10, 5), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null);
            pnlParent.Children.Add(tb);
            DockPanel.SetDock(tb, Dock.Top);
            return tb;
        }

        /// <summary>
        /// Creates a scrollable panel for information to be shown in
        /// </summary>
        /// <param name="pnlParent"></param>
        protected ContentHost AddScrollContent(DockPanel pnlParent, object content, bool isUsingNoPanelZebra)
        {
            // No dock is set, so this fills the remaining space only when it is the parent's last
            // child.
            var cc = ControlFactory.CreateScrollContent(content, isUsingNoPanelZebra, null, ScrollBarVisibility.Disabled, ScrollBarVisibility.Auto);
            pnlParent.Children.Add(cc);

            return cc;
        }

        /// <summary>
        /// Creates a button for the dockpanel (often to expand)
        /// </summary>
        /// <param name="pnlParent"></param>
        protected ImageTextItem AddIconButton(DockPanel pnlParent, RoutedEventHandler clickEvent, Dock whichDock, string sHelpText)
        {
            // Always shows help.png at 16x16. whichDock picks the side, and the button must be
            // added before the fill child.
            var bwg = ControlFactory.CreateImageTextButton(sHelpText, ImageLoader.Load("help.png"), null, 25, 16, 16, new Thickness(10, 10, 10, 0), null, HorizontalAlignment.Left, VerticalAlignment.Center, "", Orientation.Horizontal, null, clickEvent);

            DockPanel.SetDock(bwg, whichDock);
            pnlParent.Children.Add(bwg);
            return bwg;
        }


        #endregion

        #region Changed event handlers

        /// <summary>
        /// An event that can be wired to outside to announce cnages to this contain are being done and just got done (ie: someone finally did something to it)
        /// </summary>
        public void AddChanged(EventHandler e)
        {
            // Subscribes to RaiseChanged, which passes this panel as the sender.
            _UpdateContainProfile += e;
        }

        /// <summary>
        /// An event that can be wired to outside to announce cnages to this contain are being done and just got done (ie: someone finally did something to it)
        /// </summary>
        public void RemoveChanged(EventHandler e)
        {
            _UpdateContainProfile -= e;
        }

        /// <summary>
        /// Fired when a column panel has done something worth telling the world about
        /// </summary>
        protected virtual void RaiseChanged()
        {
            // Does nothing when no handler is subscribed.
            _UpdateContainProfile?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        /// <summary>
        /// Never returns null; a missing translation becomes an empty string.
        /// </summary>
        protected string Localize(string msg) => Localizer.Localize(this, msg) ?? string.Empty;
    }
}
