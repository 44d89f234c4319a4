namespace App.Views {
    using System;
    using System.Windows;
    using System.Windows.Controls;

    #region Style

    /// <summary>
    /// Shows content that matches the current state of the designer.
    /// </summary>
    internal sealed class StatusView: System.Windows.Controls.UserControl {
        /// <summary>
        /// A panel that contains the editor and its label.
        /// </summary>
        private StackPanel editorPanel;
        /// <summary>
        /// A panel that contains the space image and its label.
        /// </summary>
        private StackPanel spacePanel;
        /// <summary>
        /// A text that contains a name of the current space.
        /// </summary>
        private TextBlock spaceText;
        /// <summary>
        /// A text that is shown in a blank designer.
        /// </summary>
        private TextBlock blankText;
        /// <summary>
        /// An editor that is shown when no elements are selected.
        /// </summary>
        private ParameterEditor parameterEditor = new ParameterEditor();
        /// <summary>
        /// Initializes a new instance of the <see cref="StatusView"/> class.
        /// </summary>
        public StatusView() {
            // The editor panel, space panel and both texts are built once here and only swapped in
            // as Content later, so UpdateContent never creates controls and repeated state changes
            // reuse the same instances.
            editorPanel = ControlFactory.dch(Orientation.Horizontal, null, null);
            editorPanel.Children.Add(parameterEditor);
            editorPanel.Children.Add(ControlFactory.dbx(ResourceStrings.bcp(1620486657), new Thickness(5, 0, 0, 0), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null));
            spacePanel = ControlFactory.dch(Orientation.Horizontal, null, null);
            spacePanel.Children.Add(ControlFactory.dcb(AppContext2.bwy(), 16, 16, null, HorizontalAlignment.Left, VerticalAlignment.Center, null));
            spacePanel.Children.Add(ControlFactory.dbx(ResourceStrings.bcp(1620486700), new Thickness(5, 0, 0, 0), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null));
            spaceText = ControlFactory.dbx(string.Empty, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null);
            blankText = ControlFactory.dbx(ResourceStrings.bcp(1620487112), null, HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null);
            blankText.ToolTip = ResourceStrings.bcp(1620487138);
        }

        /// <summary>
        /// Subscribe all events.
        /// </summary>
        public void Attach() {
            // Content is set before subscribing so the view shows the current state even if no
            // state event ever fires.
            UpdateContent();
            AppHost.dui(new EventHandler(OnStateChanged));
            AppHost.duk(new EventHandler(OnStateUpdated));
        }


        /// <summary>
        /// Unsubscribe all events.
        /// </summary>
        public void Detach() {
            // Removal relies on delegate equality: a new EventHandler for the same instance method
            // equals the one added in Attach, so these calls can remove it.
            AppHost.duj(new EventHandler(OnStateChanged));
            AppHost.dul(new EventHandler(OnStateUpdated));
        }


        /// <summary>
        /// Called when the application state changes.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="s"></param>
        private void OnStateChanged(object e, EventArgs s) {
            UpdateContent();
        }

        /// <summary>
        /// Called when the application state is updated.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="s"></param>
        private void OnStateUpdated(object e, EventArgs s) {
            UpdateContent();
        }


        /// <summary>
        /// Shows the content that matches the current state.
        /// </summary>
        private void UpdateContent() {
            // eyp runs on every state except ElementsNotSelected, and in that state eyo runs
            // instead below, so the editor always gets exactly one of the two calls per update.
            if (AppHost.due() != ConnectionState.ElementsNotSelected) {
                parameterEditor.eyp();
            }
            // A state not listed here leaves Content unchanged, so the previously shown panel
            // stays visible.
            switch (AppHost.due()) {
                case ConnectionState.BlankDesigner:
                    Content = blankText;
                    break;

                case ConnectionState.ElementsNotSelected:
                    parameterEditor.eyo();
                    Content = editorPanel;
                    break;

                case ConnectionState.AppIsNotSaved:
                    // The resource prefix is concatenated directly with the space name, so any
                    // separator must come from the resource string itself.
                    spaceText.Text = ResourceStrings.bcp(1620487090) + AppHost.dtn().SelectedSpaceName;
                    Content = spaceText;
                    break;

                case ConnectionState.AppIsSaved:
                    // The tooltip is refreshed on every update, so a changed value appears the
                    // next time the saved state is shown.
                    spacePanel.ToolTip = AppHost.dty();
                    Content = spacePanel;
                    break;
            }
        }
    }
    #endregion
}
