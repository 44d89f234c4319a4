/*
 * Two WPF controls. DataConnectorPanel lets the user pick either the application's server link or
 * a named MorphServer data connector, and shows the connector selector only for the second choice.
 * It re-raises its own radio clicks, the selector's changes and app-wide server URL and state
 * changes as its own SelectionChanged and LayoutChanged events. Callers call LoadConfiguration to
 * set up the selector and indicator, ConnectAsync to open a connection through ConnectionManager
 * for the current choice, and Detach to call the matching unsubscribe methods for the
 * constructor's app-level subscriptions. IconMenuItem builds its icon from an image source, dims
 * it when disabled, and can strip the mnemonic from its header.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.MorphServer;
using Morph.DataConnectors;
using Morph.ServerLink;
using Morph.Wpf.Common.Utils;


namespace Views
{
    internal sealed class DataConnectorPanel : UserControl
    {
        private readonly RadioButton serverLinkRadioButton;
        private readonly RadioButton dataConnectorRadioButton;
        private readonly ServerLinkIndicator serverLinkIndicator;
        private readonly DataConnectorSelector dataConnectorSelector;
        private readonly ColumnDefinition labelColumn;

        public DataConnectorPanel()
        {
            var grid = new Grid();

            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The second row holds the connector radio button and the selector, and keeps at least
            // 34 units of height even when the selector is collapsed.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto, MinHeight = 34 });
            labelColumn = new ColumnDefinition { Width = GridLength.Auto };
            grid.ColumnDefinitions.Add(labelColumn);
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            serverLinkIndicator = new ServerLinkIndicator();
            serverLinkRadioButton = ControlFactory.RadioButton(serverLinkIndicator, new Thickness(0, 5, 0, 5), HorizontalAlignment.Left, VerticalAlignment.Center, ServerLinkRadioButton_Click);
            serverLinkRadioButton.AddToGrid(grid, 0, 0, 2, 1);

            // Both radio buttons share one click handler, so clicking either one refreshes the
            // selector's visibility and raises both events.
            dataConnectorRadioButton = ControlFactory.RadioButton("NA", new Thickness(0, 10, 0, 5), HorizontalAlignment.Left, VerticalAlignment.Top, ServerLinkRadioButton_Click);
            dataConnectorRadioButton.AddToGrid(grid, 0, 1, 1, 1);
            dataConnectorSelector = new DataConnectorSelector { ShowTitle = false, Margin = new Thickness(10, 5, 0, 5) };
            dataConnectorSelector.SelectionChanged += DataConnectorSelectorOnSelectionChanged;
            dataConnectorSelector.LayoutChanged += DataConnectorSelectorOnLayoutChanged;
            dataConnectorSelector.AddToGrid(grid, 1, 1, 1, 1);

            this.Content = grid;
            AppEvents.SubscribeServerUrlChanged(new EventHandler(OnServerUrlChanged));
            AppEvents.SubscribeServerStateChanged(new EventHandler(OnServerStateChanged));
        }

        public void LoadConfiguration(bool useServerLink, DataConnectorDefinition dataConnectorDefinition, Morph.CSContracts.Project projectIfAvailable)
        {
            // The definition passed in is checked against the MorphServer connector type before it
            // reaches the selector, which is set up for the "MorphServer" kind.
            dataConnectorDefinition.AssertOfType<MorphServerDataConnector>();
            dataConnectorSelector.Initialize("MorphServer", projectIfAvailable, dataConnectorDefinition);

            serverLinkIndicator.Initialize();
            // Setting IsChecked in code does not raise Click, so UpdateVisuals is called here to
            // match the selector's visibility to the restored choice.
            SelectServerLink(useServerLink);
            UpdateVisuals();
        }

        public void Detach()
        {
            AppEvents.UnsubscribeServerUrlChanged(new EventHandler(OnServerUrlChanged));
            AppEvents.UnsubscribeServerStateChanged(new EventHandler(OnServerStateChanged));
            serverLinkIndicator.UnsubscribeFromServerLinkManagerEvents();
        }

        private void UpdateVisuals()
        {
            WpfUtil.SetVisibility(!IsServerLinkSelected(), dataConnectorSelector);
        }

        public bool IsServerLinkSelected()
        {
            // IsChecked is a nullable bool, and Value throws if it is null.
            return serverLinkRadioButton.IsChecked.Value;
        }

        public void SelectServerLink(bool useServerLink)
        {
            // Both buttons sit in the same parent grid, so checking one clears the other; false
            // selects the data connector option.
            if (useServerLink)
            {
                serverLinkRadioButton.IsChecked = true;
            }
            else
            {
                dataConnectorRadioButton.IsChecked = true;
            }
        }

        public DataConnectorDefinition GetSelectedDefinition()
        {
            return dataConnectorSelector.DataConnectorDefinition;
        }

        /// <summary>
        /// A change of server URL or state can change what the current choice connects to, so
        /// listeners are told to re-evaluate with empty event args.
        /// </summary>
        private void OnServerUrlChanged(object? sender, EventArgs e)
        {
            OnSelectionChanged(EventArgs.Empty);
        }

        private void OnServerStateChanged(object? sender, EventArgs e)
        {
            OnSelectionChanged(EventArgs.Empty);
        }

        private void DataConnectorSelectorOnSelectionChanged(object? sender, EventArgs e)
        {
            OnSelectionChanged(e);
        }

        private void DataConnectorSelectorOnLayoutChanged(object? sender, EventArgs e)
        {
            OnLayoutChanged(e);
        }

        /// <summary>
        /// Visibility is updated first so that LayoutChanged listeners see the selector already
        /// shown or collapsed.
        /// </summary>
        private void ServerLinkRadioButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateVisuals();
            OnLayoutChanged(e);
            OnSelectionChanged(e);
        }

        public void FocusServerLink()
        {
            serverLinkRadioButton.Focus();
        }

        public bool ValidateSelection(string propertyName)
        {
            // The server link choice needs no further input; otherwise the selector's
            // required-value check decides, using the given property name.
            return IsServerLinkSelected() || dataConnectorSelector.ValidateRequired(propertyName);
        }

        public async Task<IServerConnection?> ConnectAsync(CancellationToken cancellationToken)
        {
            // With the connector option chosen but no connector named, the method returns null and
            // makes no connection attempt.
            if (!IsServerLinkSelected())
            {
                if (string.IsNullOrEmpty(dataConnectorSelector.DataConnectorDefinition?.Name))
                {
                    return null;
                }
            }

            MorphServerDataConnector? dc;
            if (!IsServerLinkSelected())
            {
                // A name can remain in the definition after its connector is gone, so a null
                // lookup throws with that name in the message.
                dc = dataConnectorSelector.GetDataConnector<MorphServerDataConnector>();
                if (dc == null)
                {
                    throw new InvalidOperationException("Underlying MorphServer DataConnector " + dataConnectorSelector.DataConnectorDefinition?.Name + " no longer exists.");
                }
            }
            else
            {
                dc = null;
            }

            IServerConnection connection;
            // All three reads of the radio state happen before the first await, so one call always
            // acts on a single consistent choice.
            if (IsServerLinkSelected())
            {
                connection = await ConnectionManager.CheckedConnectToServer(cancellationToken);
            }
            else
            {
                connection = await ConnectionManager.CheckedConnectToServer(dc, cancellationToken);
            }

            return connection;
        }

        /// <summary>
        /// Reads and writes the first grid column, which holds the connector radio button and
        /// starts at Auto width.
        /// </summary>
        public GridLength LabelColumnWidth
        {
            get
            {
                return labelColumn.Width;
            }

            set
            {
                labelColumn.Width = value;
            }
        }

        public event EventHandler SelectionChanged;
        public event EventHandler LayoutChanged;

        /// <summary>
        /// Events are raised with the panel as sender, even when they come from the inner selector
        /// or from app-wide events.
        /// </summary>
        protected void OnSelectionChanged(EventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        protected void OnSelectionChanged()
        {
            OnSelectionChanged(EventArgs.Empty);
        }

        protected void OnLayoutChanged(EventArgs e)
        {
            LayoutChanged?.Invoke(this, e);
        }

        protected void OnLayoutChanged()
        {
            OnLayoutChanged(EventArgs.Empty);
        }
    }

    internal sealed class IconMenuItem : MenuItem
    {
        public IconMenuItem()
        {
            this.IsEnabledChanged += Control_IsEnabledChanged;
        }

        public ImageSource? IconSource
        {
            get
            {
                if (Icon == null)
                {
                    return null;
                }

                // The cast to Image matches what the setter stores in Icon.
                return ((Image)Icon).Source;
            }

            set
            {
                // Bitmaps are sized by pixel count rather than by device-independent Width and
                // Height. For example, a 32×32 pixel bitmap at 192 DPI has Width 16 (32 × 96 /
                // 192) but gets a 32-unit icon here.
                if (value is BitmapSource bitmap2)
                {
                    Icon = ControlFactory.Image(bitmap2, bitmap2.PixelWidth, bitmap2.PixelHeight, null, HorizontalAlignment.Left, VerticalAlignment.Center, null);
                }
                else if (value != null)
                {
                    // Other image sources, such as drawings, keep their own device-independent
                    // size.
                    Icon = ControlFactory.Image(value, value.Width, value.Height, null, HorizontalAlignment.Left, VerticalAlignment.Center, null);
                }
                else
                {
                    Icon = null;
                }
            }
        }

        /// <summary>
        /// Opacity follows only changes of IsEnabled: 1 when enabled and 0.3 when disabled.
        /// </summary>
        private void Control_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Icon != null)
            {
                ((Image)Icon).Opacity = this.IsEnabled ? 1 : 0.3;
            }
        }

        public void SetHeader(string header, bool keepMnemonic)
        {
            this.Header = keepMnemonic ? header : WpfUtil.RemoveMnemonic(header);
        }

        /// <summary>
        /// Unlike the plain overload, this one puts the header in a TextBlock capped at maxWidth.
        /// The mnemonic is removed first unless keepMnemonic is set.
        /// </summary>
        public void SetHeader(string header, double maxWidth, bool keepMnemonic)
        {
            if (!keepMnemonic)
            {
                header = WpfUtil.RemoveMnemonic(header);
            }

            var wrap = ControlFactory.TextBlock(header, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, false, true, false, null);
            wrap.MaxWidth = maxWidth;
            this.Header = wrap;
        }
    }
}
