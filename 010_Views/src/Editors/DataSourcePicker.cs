/*
 * Lets the user choose between the server link and a data connector picked in a selector, and
 * reports changes through ConnectionChanged and LayoutChanged. The constructor builds a two-row
 * grid and subscribes to static ServerLinkManager events, which Unload removes again, so Unload
 * belongs at the end of the control's use. Load fills the selector and indicator, then checks one
 * radio button, which runs OnOptionChecked. Selector changes, server status changes and server
 * changes all end up in ConnectionChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataConnectors;
using Morph.ServerLink;

namespace Editors
{
	internal sealed class DataSourcePicker : UserControl
	{
		private readonly RadioButton serverLinkRadioButton;

		private readonly RadioButton connectorRadioButton;

		private readonly ServerLinkIndicator serverLinkIndicator;

		private readonly DataConnectorSelector connectorSelector;

		private readonly ColumnDefinition labelColumn;

		public GridLength LabelColumnWidth
		{
			get => labelColumn.Width;
			set => labelColumn.Width = value;
		}

		public event EventHandler ConnectionChanged;

		public event EventHandler LayoutChanged;

		public DataSourcePicker()
		{
			var grid = new Grid();
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			// The second row stays at least 34 units tall even while the selector in it is
			// collapsed.
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto, MinHeight = 34 });
			labelColumn = new ColumnDefinition { Width = GridLength.Auto };
			grid.ColumnDefinitions.Add(labelColumn);
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			serverLinkIndicator = new ServerLinkIndicator();
			// Both radio buttons share the grid as parent, so WPF treats them as one group and
			// checking one unchecks the other.
			serverLinkRadioButton = ControlFactory.CreateRadioButton(serverLinkIndicator, new Thickness(0, 5, 0, 5), HorizontalAlignment.Left, VerticalAlignment.Center, OnOptionChecked);
			WpfUtil.AddToGrid(serverLinkRadioButton, grid, 0, 0, 2, 1);

			connectorRadioButton = ControlFactory.CreateRadioButton(LocalizedStrings.GetString(977472322), new Thickness(0, 10, 0, 5), HorizontalAlignment.Left, VerticalAlignment.Top, OnOptionChecked);
			WpfUtil.AddToGrid(connectorRadioButton, grid, 0, 1, 1, 1);

			connectorSelector = new DataConnectorSelector
			{
				ShowTitle = false,
				Margin = new Thickness(10, 5, 0, 5)
			};
			// Selector events are re-raised with this control as sender.
			connectorSelector.SelectionChanged += (sender, e) => OnConnectionChanged(e);
			connectorSelector.LayoutChanged += (sender, e) => OnLayoutChanged(e);
			WpfUtil.AddToGrid(connectorSelector, grid, 1, 1, 1, 1);

			Content = grid;

			ServerLinkManager.StatusChanged += OnStatusChanged;
			ServerLinkManager.AddServerChangedHandler(OnServerChanged);
		}

		public void Load(bool serverLinkSelected, DataConnectorDefinition definition, Project project)
		{
			ConnectorHelper.EnsureConnector<MorphServerDataConnector>(definition, false);

			connectorSelector.Initialize(LocalizedStrings.GetString(977499519), project, definition);
			serverLinkIndicator.Initialize();

			// Checking a button that was not already checked raises Checked, which runs
			// OnOptionChecked and raises both events during Load.
			SetServerLinkSelected(serverLinkSelected);
			UpdateSelectorVisibility();
		}

		public void Unload()
		{
			// ServerLinkManager's events are static, so without this unsubscription its handlers
			// keep this control reachable.
			ServerLinkManager.StatusChanged -= OnStatusChanged;
			ServerLinkManager.RemoveServerChangedHandler(OnServerChanged);
			serverLinkIndicator.UnsubscribeFromServerLinkManagerEvents();
		}

		private void UpdateSelectorVisibility()
		{
			WpfUtil.SetVisibility(!IsServerLinkSelected(), connectorSelector);
		}

		public bool IsServerLinkSelected()
		{
			// IsChecked is a nullable bool, and Value throws if it is null.
			return serverLinkRadioButton.IsChecked.Value;
		}

		public void SetServerLinkSelected(bool serverLinkSelected)
		{
			if (serverLinkSelected)
				serverLinkRadioButton.IsChecked = true;
			else
				connectorRadioButton.IsChecked = true;
		}

		public DataConnectorDefinition GetDataConnectorDefinition()
		{
			return connectorSelector.DataConnectorDefinition;
		}

		private void OnStatusChanged(object sender, EventArgs e)
		{
			OnConnectionChanged(EventArgs.Empty);
		}

		private void OnServerChanged(object sender, EventArgs e)
		{
			OnConnectionChanged(EventArgs.Empty);
		}

		private void OnOptionChecked(object sender, RoutedEventArgs e)
		{
			UpdateSelectorVisibility();
			// Layout is reported before connection because showing or hiding the selector changes
			// the control's size.
			OnLayoutChanged(e);
			OnConnectionChanged(e);
		}

		public void FocusServerOption()
		{
			serverLinkRadioButton.Focus();
		}

		public bool ValidateSource(string fieldName)
		{
			// The server link needs no check; otherwise the selector validates its own choice,
			// using fieldName.
			return IsServerLinkSelected() || connectorSelector.ValidateRequired(fieldName);
		}

		public MorphServerDataConnector GetSelectedConnector()
		{
			// The connector follows the radio choice: the manager's default for the server link,
			// else the selector's connector.
			return IsServerLinkSelected()
				? ServerLinkManager.GetDefaultConnector()
				: connectorSelector.GetDataConnector<MorphServerDataConnector>();
		}

		protected void OnConnectionChanged(EventArgs e)
		{
			ConnectionChanged?.Invoke(this, e);
		}

		protected void OnConnectionChanged()
		{
			OnConnectionChanged(EventArgs.Empty);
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
}
