/*
 * Shows a resizable modal dialog that lists a data connector's capabilities and lets the user
 * choose an action for one of them. Show builds the window, sets the connector and owner, and
 * opens it modally. Placement is restored during OnInitialized and saved on closing. OnLoaded
 * fills the list from CapabilityQueryService, sorted by display name. Each selection change
 * toggles the details pane and passes the connector plus the matching action and command types to
 * actionSelection. Accepting an action sets DialogResult to true, which ends the modal loop.
 * DataConnector must be set before Loaded fires, because OnLoaded reads its Name and type.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph;
using Morph.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Capabilities.Discovery;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// Interaction logic for DataConnectorDialog.xaml
    /// </summary>
    internal sealed class DataConnectorDialog : DialogWindowBase, global::System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Nothing checks this for null, so it has to be assigned before the Loaded and selection
        /// handlers run.
        /// </summary>
        private DataConnectorBase dataConnector;

        /// <summary>
        /// One service per dialog, used both to list capabilities and to map a chosen capability to
        /// its action and command types.
        /// </summary>
        private readonly CapabilityQueryService capabilityService = new CapabilityQueryService();

        internal ColumnDefinition detailsColumn;

        internal Border headerBorder;

        internal global::System.Windows.Documents.Run headerRun;

        internal CheckableListBox capabilityList;

        internal global::System.Windows.Shapes.Rectangle separator;

        internal Border detailsBorder;

        internal ActionSelectionControl actionSelection;

        public DataConnectorDialog()
        {
            InitializeComponent();
        }

        public DataConnectorBase DataConnector
        {
            get
            {
                return dataConnector;
            }
            set
            {
                dataConnector = value;
            }
        }

        protected override void OnInitialized(EventArgs b)
        {
            base.OnInitialized(b);
            // Switches off content sizing before the saved size is restored, so the restored Width
            // and Height are not replaced by the content's size.
            base.SizeToContent = SizeToContent.Manual;
            base.ResizeMode = ResizeMode.CanResizeWithGrip;
            RestoreWindowPlacement();
        }

        protected override void OnClosing(CancelEventArgs b)
        {
            // Saved before base.OnClosing raises Closing, so placement is stored even if a handler
            // then cancels the close.
            SaveWindowPlacement();
            base.OnClosing(b);
        }

        protected override void OnKeyDown(KeyEventArgs b)
        {
            // Escape closes without setting DialogResult, so ShowDialog returns false, unlike
            // OnActionAccepted.
            if (b.Key == Key.Escape)
            {
                base.Close();
                b.Handled = true;
            }
            base.OnKeyDown(b);
        }

        private void OnLoaded(object b, RoutedEventArgs d)
        {
            base.Title = ResourceStrings.ResolveString(548654441) + DataConnector.Name;
            // Each capability is wrapped in a CapabilityListItem; the query is deferred and is
            // sorted when the list enumerates ItemsSource.
            var enumerable = (from r in capabilityService.GetCapabilitiesByConnector(DataConnector.GetType())
                select new CapabilityListItem(r)).OrderBy((CapabilityListItem r) => r.DisplayName);
            capabilityList.ItemsSource = enumerable;
            // Called after the items are set, so the details pane starts hidden while nothing is
            // selected.
            UpdateDetailsVisibility();
        }

        private void OnCapabilitySelectionChanged(object b, SelectionChangedEventArgs d)
        {
            UpdateDetailsVisibility();
            // Without a selection only the pane is collapsed, and actionSelection keeps its
            // previous targets.
            if (GetSelectedCapability().HasValue)
            {
                // The types resolved for this connector and capability are handed on to
                // actionSelection.
                capabilityService.GetActionAndCommandByConnectorAndCapability(DataConnector.GetType(), GetSelectedCapability().Value, out var actionType, out var commandType);
                actionSelection.SetTargets(DataConnector, actionType, commandType);
            }
        }

        private void OnActionAccepted(object b, EventArgs d)
        {
            // Because the window runs through ShowDialog, setting this closes it and ShowDialog
            // returns true.
            base.DialogResult = true;
        }

        private void UpdateDetailsVisibility()
        {
            // The separator and action panel are shown only with a selection; the details column
            // then takes the remaining width (star) and otherwise shrinks to zero.
            WpfUtil.SetVisibility(GetSelectedCapability().HasValue, new UIElement[] { separator, actionSelection });
            if (GetSelectedCapability().HasValue)
            {
                detailsColumn.Width = new GridLength(1.0, GridUnitType.Star);
            }
            else
            {
                detailsColumn.Width = new GridLength(0.0);
            }
        }

        private Morph.CSContracts.Capabilities.ActionCapability? GetSelectedCapability()
        {
            // Also returns null when nothing is selected, since a null SelectedItem fails the type
            // test.
            if (!(capabilityList.SelectedItem is CapabilityListItem capabilityListItem))
            {
                return null;
            }

            return capabilityListItem.Capability;
        }

        private void RestoreWindowPlacement()
        {
            // The stored location and size come from the configuration setting for this dialog,
            // matching SaveWindowPlacement.
            ConfigurationUtil.ReadWindowLocationAndSize(this, Global.Configuration.UseDataConnectorDialogLocationAndSize);
        }

        private void SaveWindowPlacement()
        {
            ConfigurationUtil.SaveWindowLocationAndSize(this, Global.Configuration.UseDataConnectorDialogLocationAndSize);
        }

        /// <summary>
        /// The dialog result is discarded, so callers learn nothing about whether an action was
        /// accepted.
        /// </summary>
        public static void Show(DataConnectorBase b, Window d)
        {
            new DataConnectorDialog
            {
                DataConnector = b,
                Owner = d
            }.ShowDialog();
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent()
        {
            if (!_contentLoaded)
            {
                _contentLoaded = true;
                System.Uri resourceLocator = new System.Uri(ResourceStrings.ResolveString(548654343), System.UriKind.Relative);
                global::System.Windows.Application.LoadComponent(this, resourceLocator);
            }
        }

        [DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        internal global::System.Delegate CreateEventHandler(global::System.Type delegateType, string handler)
        {
            return global::System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            // Ids follow the named XAML elements in order; an unknown id only marks the content as
            // loaded.
            switch (connectionId)
            {
                case 1:
                    this.detailsColumn = ((global::System.Windows.Controls.ColumnDefinition)(target));
                    return;
                case 2:
                    this.headerBorder = ((global::System.Windows.Controls.Border)(target));
                    return;
                case 3:
                    this.headerRun = ((global::System.Windows.Documents.Run)(target));
                    return;
                case 4:
                    this.capabilityList = ((CheckableListBox)(target));
                    return;
                case 5:
                    this.separator = ((global::System.Windows.Shapes.Rectangle)(target));
                    return;
                case 6:
                    this.detailsBorder = ((global::System.Windows.Controls.Border)(target));
                    return;
                case 7:
                    this.actionSelection = ((ActionSelectionControl)(target));
                    return;
            }
            this._contentLoaded = true;
        }

        private bool _contentLoaded;
    }
}
