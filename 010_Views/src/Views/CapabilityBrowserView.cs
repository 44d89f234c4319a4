/*
 * Lets the user pick a known system, then one of its capabilities, from two sorted lists, and
 * hands off to a continue panel. Search text drives RefreshSystems, which rebuilds the system
 * list. List selection drives UpdatePanels and RefreshCapabilities, which rebuilds the capability
 * list for the chosen system. UpdatePanels derives panel visibility and column widths from the
 * current items and selections. UpdateCounts rewrites both count labels after each rebuild.
 */
using Morph.Capabilities;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Morph.CSContracts.Capabilities;
using Morph.DataDrivers.Capabilities.Discovery;
using Morph.CSContracts.Util;
// SetVisibility stands in the contracts' WpfUtil (004 Util/WpfUtil.Desktop.cs)
using static Morph.CSContracts.Util.WpfUtil;

namespace Views
{
    /// <summary>
    /// Interaction logic for CapabilityBrowserView.xaml
    /// </summary>
    internal sealed partial class CapabilityBrowserView : UserControl
    {

        /// <summary>
        /// A single query service instance handles keyword searches and per-system capability
        /// lookups, while listing every system goes through a static call.
        /// </summary>
        private readonly CapabilityQueryService capabilityService = new CapabilityQueryService();

        public event EventHandler ContentChanged;

        #region Initialize

        public CapabilityBrowserView ( )
        {
            // InitializeComponent must come first because it creates the named elements that the
            // later calls read; the first refresh starts from an empty search, which lists all
            // systems.
            InitializeComponent();
            RefreshSystems();
            UpdatePanels();
        }

        #endregion

        #region Trigger

        private void OnSearchTextChanged ( object sender, TextChangedEventArgs e )
        {
            RefreshSystems();
        }

        private void OnListSelectionChanged ( object sender, SelectionChangedEventArgs e )
        {
            // Panels are laid out from the current selections before the capability list is
            // rebuilt for the selected system; the scroll reset then starts the new list at the
            // top.
            UpdatePanels();
            RefreshCapabilities();
            WpfHelpers.ResetScrollPosition(capabilityList);
        }

        private void OnContinued ( object sender, EventArgs e )
            => OnContentChanged(e);

        #endregion

        #region Support

        protected void OnContentChanged ( EventArgs e )
            =>ContentChanged?.Invoke(this, e);

        private void RefreshSystems ( )
        {
            // A blank or whitespace-only search lists every system, and any other text is matched
            // by keyword without cancellation.
            KnownSystem[] systems = string.IsNullOrWhiteSpace(GetSearchText()) ? CapabilityQueryService.GetAllSystems() : capabilityService.FindSystemsByKeyword(GetSearchText(), CancellationToken.None);

            systemList.ItemsSource = systems.Select(system => new CapabilityListItem(system)).OrderBy(item => item.DisplayName);

            UpdatePanels();
            UpdateCounts();

            WpfHelpers.ResetScrollPosition(systemList);
        }

        private void RefreshCapabilities ( )
        {
            // With no system selected the capability list is emptied, so its count drops to zero.
            if( systemList.SelectedItem is CapabilityListItem selected )
            {
                var capabilities = capabilityService.GetCapabilitiesBySystem(selected.System);

                capabilityList.ItemsSource = capabilities.Select(capability => new CapabilityListItem(capability)).OrderBy(item => item.DisplayName);
            }
            else
            {
                capabilityList.ItemsSource = null;
            }

            UpdateCounts();
        }

        private void UpdateCounts ( )
        {
            // With an empty trimmed search the label is just Agents; otherwise it shows the
            // visible count, so a search matching 3 systems passes the text 3 Agents to
            // InParentheses.
            systemCountRun.Text = string.IsNullOrEmpty(GetSearchText()) ? "Agents" 
                                                    : StringUtil.InParentheses(systemList.Items.Count.ToString() + " Agents");

            capabilityCountRun.Text = StringUtil.InParentheses(capabilityList.Items.Count.ToString());
        }

        private void UpdatePanels ( )
        {
            // An empty system list shows only the empty-state element. Otherwise the capability
            // column gets a star share once a system is selected, and the detail column and
            // continue panel appear once a capability is selected.
            if( systemList.HasItems )
            {
                SetVisibility(false, emptyState);

                SetVisibility(true, systemBorder, systemList);

                SetVisibility(GetSelectedSystem().HasValue, capabilityBorder, capabilityList, systemDivider);

                if( GetSelectedSystem().HasValue )
                {
                    systemColumn.Width = new GridLength(1.0, GridUnitType.Star);
                }
                else
                {
                    systemColumn.Width = new GridLength(0.0);
                }

                if( GetSelectedCapability().HasValue )
                {
                    detailColumn.Width = new GridLength(1.0, GridUnitType.Star);

                    SetVisibility(true, continuePanel);
                }
                else
                {
                    detailColumn.Width = new GridLength(0.0);

                    SetVisibility(false, continuePanel);
                }

                SetVisibility(GetSelectedCapability().HasValue, detailDivider);
            }
            else
            {
                SetVisibility(true, emptyState);

                SetVisibility(false, systemBorder, systemList, capabilityBorder, capabilityList, continuePanel);
            }
        }

        private string GetSearchText ( )
            => searchBox.Text.Trim();

        private void SetSearchText ( string text )
            => searchBox.Text = text;

        private ActionCapability? GetSelectedCapability ( )
            => (capabilityList.SelectedItem as CapabilityListItem)?.Capability;

        private KnownSystem? GetSelectedSystem ( )
            => (systemList.SelectedItem as CapabilityListItem)?.System;

        #endregion

        #region Render

        public void FocusSearch ( )
            => searchBox.Focus();

        public void Continue ( )
        {
            // Continuing is ignored unless the continue panel is visible, and UpdatePanels shows
            // it only while a capability is selected.
            if( continuePanel.Visibility == Visibility.Visible )
            {
                continuePanel.Continue();
            }
        }

        public void ClearSearch ( )
        {
            SetSearchText(string.Empty);
        }

        #endregion

    }
}
