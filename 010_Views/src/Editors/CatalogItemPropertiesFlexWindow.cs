using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.Controls.Workspace;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Commands;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.DataDrivers.MorphServer;
using Morph.FSContracts;
using Morph.Global.Configuration;

#pragma warning disable SA1402 // File may only contain a single type
#pragma warning disable SA1649 // File name should match first type name

namespace Editors
{
	/// <summary>
	/// Dialog for editing catalog item properties.
	/// </summary>
	internal sealed partial class CatalogItemDialog : DialogWindowBase
	{
		/// <summary>
		/// My catalog item.
		/// </summary>
		private CatalogItem myCatalogItem;

		/// <summary>
		/// Initializes a new instance of the <see cref="CatalogItemDialog"/> class.
		/// </summary>
		public CatalogItemDialog()
		{
			InitializeComponent();
		}

		public CatalogItem GetItem() => myCatalogItem;

		private void SetItem(CatalogItem value) => myCatalogItem = value;

		/// <inheritdoc />
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			// make sure our new dialog will support free resizing
			SizeToContent = SizeToContent.Manual;
			ResizeMode = ResizeMode.CanResizeWithGrip;
			// The restored geometry comes from the same setting that OnClosing writes.
			ReadWindowLocationAndSize();
		}

		/// <inheritdoc />
		protected override void OnClosing(CancelEventArgs e)
		{
			SaveWindowLocationAndSize();

			base.OnClosing(e);
		}

		/// <summary>
		/// Window loaded handler.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event args.</param>
		private void OnWindowLoaded(object sender, RoutedEventArgs e)
		{
			WpfUtil.RemoveWindowMinimizeButton(this);
			WpfUtil.RemoveWindowMaximizeButton(this);

			// The item is set through SetItem after the constructor runs, so the controls can only
			// be filled once the window has loaded.
			LoadItem(GetItem());
			// Headers are built after the panels are loaded so the counts reflect the item's
			// commands.
			UpdateTabHeaders();
		}

		/// <summary>
		/// Details list changed handler.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event args.</param>
		private void OnDetailsListChanged(object sender, EventArgs e)
		{
			UpdateTabHeaders();
		}

		/// <summary>
		/// Column commands list changed handler.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event args.</param>
		private void OnOptionsListChanged(object sender, EventArgs e)
		{
			UpdateTabHeaders();
		}

		/// <summary>
		/// Options list changed handler.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event args.</param>
		private void OnCommandsListChanged(object sender, EventArgs e)
		{
			UpdateTabHeaders();
		}

		/// <summary>
		/// OK button click handler.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event arguments.</param>
		private async void OnSaveClick(object sender, RoutedEventArgs e)
		{
			// The dialog closes only after a successful save. On failure it stays open with the
			// edits intact, so the user can retry.
			if (await UpdateCatalogItem())
			{
				DialogResult = true;
			}
		}

		/// <summary>
		/// Populate all WPF controls.
		/// </summary>
		/// <param name="item">Catalog item to show.</param>
		public void LoadItem(CatalogItem item)
		{
			iconImage.Source = IconResolver.GetIcon(item.IconName);
			nameBox.Text = item.Name;
			detailsPanel.LoadItem(item);
			optionsPanel.LoadItem(item);
			commandsPanel.LoadItem(item);
		}

		/// <summary>
		/// Update tab panel headers according to the items counters.
		/// </summary>
		private void UpdateTabHeaders()
		{
			detailsTab.Header = BuildTabHeader("UiTabsPanelTitle", detailsPanel);
			optionsTab.Header = BuildTabHeader("UiColumnMappings", optionsPanel);
			commandsTab.Header = BuildTabHeader("UiQueryParameterMappings", commandsPanel);
		}

		/// <summary>
		/// Update catalog item in Server side.
		/// </summary>
		/// <returns>True if successful.</returns>
		private async Task<bool> UpdateCatalogItem()
		{
			try
			{
				Mouse.OverrideCursor = Cursors.Wait;
				// Save is disabled during the request so repeated clicks cannot start overlapping
				// updates.
				WpfUtil.EnableControls(false, saveButton);

				// The save always targets the local server. The request cannot be cancelled, so
				// the dialog waits until it finishes.
				IPooledSession session = await ServerSessionHub.GetInstance().GetOrOpenSessionAsync(ServerLinkManager.GetLocalServerId(), CancellationToken.None);
				var result = await session.ApiClient.CatalogUpdateItem(session.Session, GetItem());
				if (result.IsOk)
				{
					Mouse.OverrideCursor = null;
				}
				else if (result.IsError)
				{
					// A server error is rethrown so the catch block logs it and shows it like any
					// other failure.
					throw result.ErrorValue;
				}

				return true;
			}
			catch (Exception ex)
			{
				Mouse.OverrideCursor = null;
				Morph.CSContracts.Logging.Loggers.App.Error(
					ex,
					"Error while attempting to save updated item in the Catalog: " + GetItem().Name);
				DialogHelper.ShowError(ex, "Error while attempting to save updated item in the Catalog", this);
			}
			finally
			{
				// This runs on every path, so the wait cursor is cleared and Save is re-enabled
				// after success or failure.
				Mouse.OverrideCursor = null;
				WpfUtil.EnableControls(true, saveButton);
			}

			return false;
		}

		/// <summary>
		/// Read preserved Window location and size from configuration file.
		/// </summary>
		private void ReadWindowLocationAndSize()
		{
			ConfigurationUtil.ReadWindowLocationAndSize(this, CatalogConfiguration.GetFolderTablePropertiesWindow());
		}

		/// <summary>
		/// Save the Window location and size to the configuration file.
		/// </summary>
		private void SaveWindowLocationAndSize()
		{
			ConfigurationUtil.SaveWindowLocationAndSize(this, CatalogConfiguration.GetFolderTablePropertiesWindow());
		}

		/// <summary>
		/// Display this window as modal dialog.
		/// </summary>
		/// <param name="catalogItem">Source item.</param>
		/// <param name="owner">Window owner.</param>
		/// <returns>OK if user pressed OK.</returns>
		public static bool ShowEditDialog(CatalogItem catalogItem, Window owner)
		{
			CatalogItemDialog dialog = new CatalogItemDialog();
			dialog.SetItem(catalogItem);
			dialog.Owner = owner;
			bool? result = dialog.ShowDialog();
			// ShowDialog returns a nullable bool. Both null and false count as not confirmed.
			return result is true;
		}

		/// <summary>
		/// Builds a tab header with the number of commands of the editor.
		/// </summary>
		/// <param name="title">Tab title.</param>
		/// <param name="editor">Commands editor.</param>
		/// <returns>Header text.</returns>
		internal static string BuildTabHeader(string title, CommandEditorBase editor)
		{
			// The count suffix is added only when the editor has at least one command, so an empty
			// list shows just the title. For example, 3 commands give the title followed by "(3)".
			return title + LocalizedStrings.Get(977478158) + (editor.GetCommandList().Count > 0 ? LocalizedStrings.Get(977519782) + StringUtil.InParentheses(editor.GetCommandList().Count.ToString()) : string.Empty);
		}
	}

	/// <summary>
	/// Editor for the column commands of a catalog item.
	/// </summary>
	internal sealed class ColumnCommandsEditor : CommandEditorBase
	{
		/// <inheritdoc />
		protected override IEnumerable<CatalogItemCommandBase> GetCommands()
		{
			return GetItem().ColumnCommands;
		}

		/// <inheritdoc />
		protected override CatalogItemCommandBase CreateColumnCommand()
		{
			return new CatalogItemColumnCommand();
		}

		/// <inheritdoc />
		protected override void AddColumnCommand(CatalogItemCommandBase command)
		{
			// The cast requires commands made by CreateColumnCommand. Any other command type
			// throws here.
			GetItem().ColumnCommands.Add((CatalogItemColumnCommand)command);
		}

		/// <inheritdoc />
		protected override void RemoveColumnCommand(CatalogItemCommandBase command)
		{
			GetItem().ColumnCommands.Remove((CatalogItemColumnCommand)command);
		}

		/// <inheritdoc />
		protected override void SetColumnCommands(IEnumerable<CatalogItemCommandBase> commands)
		{
			// The list is rebuilt as a new List. Cast throws InvalidCastException if any element
			// is not a CatalogItemColumnCommand.
			GetItem().ColumnCommands = new List<CatalogItemColumnCommand>(commands.Cast<CatalogItemColumnCommand>());
		}

		/// <inheritdoc />
		protected override string GetTitle() => Localizer.Localize("UiColumnMappings");

		/// <inheritdoc />
		protected override string GetEditCaption() => Localizer.Localize("UiFromColumn");

		/// <inheritdoc />
		protected override string GetRemoveCaption() => Localizer.Localize("UiToColumn");
	}

	/// <summary>
	/// Combo box for choosing the format of the selected columns.
	/// </summary>
	internal sealed class ColumnFormatComboBox : ComboSelector
	{
		/// <summary>
		/// Table control the columns belong to.
		/// </summary>
		private WorkspaceTableControl myWorkArea;

		/// <summary>
		/// Records whether the column format change is programmatic
		/// </summary>
		private bool isInternalUpdate = false;

		/// <summary>
		/// List containing multiselected columns.
		/// </summary>
		private List<WorkspaceTableColumn> myColumns;

		/// <summary>
		/// Raised when the format of columns is changed by any combo.
		/// </summary>
		private static event EventHandler ColumnsChanged;

		/// <summary>
		/// Initializes a new instance of the <see cref="ColumnFormatComboBox"/> class.
		/// </summary>
		public ColumnFormatComboBox()
		{
			ItemsSource = (IEnumerable)ColumnFormatItems.Items;
			// The static event keeps a reference to this instance until it unsubscribes. The
			// Unloaded handler below removes it so the combo is not kept alive.
			AddColumnsChanged(ColumnFormatReset);
			Unloaded += CurrentColumnFormatUnloaded;
		}

		public WorkspaceTableControl GetTable()
		{
			return myWorkArea;
		}

		public void SetTable(WorkspaceTableControl value)
		{
			myWorkArea = value;
		}

		/// <inheritdoc />
		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			if (!isInternalUpdate)
			{
				CheckCombo();
			}

			base.OnSelectionChanged(e);
		}

		/// <summary>
		/// Initializes combobox with the column format selected for all columns
		/// </summary>
		private void SetInternalComboBox()
		{
			if (!HasColumns())
			{
				return;
			}

			// This flag stops OnSelectionChanged from running CheckCombo. Without it, showing the
			// columns' current format would rewrite them and push an undo entry.
			isInternalUpdate = true;
			// A shared format selects the entry whose index equals the enum value, so ItemsSource
			// must list formats in enum order. Mixed formats leave the combo blank (-1).
			if (myColumns.All(x => x.Format == myColumns[0].Format))
			{
				this.SelectedIndex = (int)myColumns[0].Format;
			}
			else
			{
				this.SelectedIndex = -1;
			}

			isInternalUpdate = false;
		}

		/// <summary>
		/// Updates column format for all columns and records the change for undo.
		/// </summary>
		private void CheckCombo()
		{
			// Without columns or a table there is nothing to update or notify, so the selection
			// change is ignored.
			if (!this.HasColumns() || (object)GetTable() == null)
			{
				return;
			}

			ColumnFormat newFormat = (ColumnFormat)this.SelectedIndex;
			// An undo entry is recorded only when at least one column actually changes, so
			// reselecting the current format adds no empty undo step.
			if (myColumns.Any(x => x.Format != newFormat))
			{
				ChangeTracker uFlow = new ChangeTracker();
				foreach (WorkspaceTableColumn col in myColumns)
				{
					// Each column gets its own old-to-new record, so one undo restores every
					// column's previous format, even when the formats differed.
					uFlow.Add(new PropertyChange(col, LocalizedStrings.Get(977525658), col.Format, newFormat));
				}

				UndoService.Add(new PropertyChangeMessage(uFlow, null));
			}
			// The format is applied and the table notified even when nothing differed, so the
			// table and the other combos still refresh.
			myColumns.ForEach(x => x.Format = newFormat);
			GetTable().WorkArea.HandleColumnFormatChanged(myColumns.Select(x => x.MetaColumn));
			// This static event reaches every live combo. ColumnFormatReset ignores its own
			// sender, so only the other combos re-read their columns.
			RaiseColumnsChanged(this, EventArgs.Empty);
		}

		public List<WorkspaceTableColumn> Columns
		{
			get => myColumns;
			set
			{
				myColumns = value;
				// Assigning columns immediately syncs the displayed selection to them.
				SetInternalComboBox();
			}
		}

		private bool HasColumns()
		{
			return !CollectionUtil.IsListNullOrEmpty(myColumns);
		}

		/// <summary>
		/// Sets the format combo based on a different combo format change event.
		/// </summary>
		private void ColumnFormatReset(object sender, EventArgs e)
		{
			if (sender != this)
			{
				this.SetInternalComboBox();
			}
		}

		public static void AddColumnsChanged(EventHandler handler)
		{
			ColumnsChanged += handler;
		}

		public static void RemoveColumnsChanged(EventHandler handler)
		{
			ColumnsChanged -= handler;
		}

		public static void RaiseColumnsChanged(object sender, EventArgs e)
		{
			ColumnsChanged?.Invoke(sender, e);
		}

		/// <summary>
		/// Unsubscribes from column format changes when the combo is unloaded.
		/// </summary>
		private void CurrentColumnFormatUnloaded(object sender, RoutedEventArgs e)
		{
			RemoveColumnsChanged(ColumnFormatReset);
		}
	}

	/// <summary>
	/// Sql command properties page.
	/// </summary>
	internal sealed partial class SqlCommandProperties : PropertyEditorBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SqlCommandProperties"/> class.
		/// </summary>
		public SqlCommandProperties()
		{
			InitializeComponent();
		}

		public SqlCommandCustom GetCommand()
		{
			return (SqlCommandCustom)GetEditedObject();
		}

		/// <inheritdoc/>
		public override void ShowProperties()
		{
			SetStatement(GetCommand().Statement);
		}

		/// <inheritdoc/>
		public override void GetPropertyChanges(ChangeTracker flow)
		{
			// A change is recorded only when the edited text differs from the stored statement, so
			// an untouched page adds nothing to the tracker.
			if (GetStatement() != GetCommand().Statement)
			{
				// Old and new values are captured before Apply overwrites the statement, which is
				// what allows the change to be undone.
				flow.AddSet(GetCommand(), nameof(SqlCommandCustom.Statement), GetCommand().Statement, GetStatement());
			}
		}

		/// <inheritdoc/>
		public override void Apply()
		{
			GetCommand().Statement = GetStatement();
		}

		/// <inheritdoc/>
		public override void SetDataConnectorOverride(DbDataConnectorBase dc)
		{
			// The editor's dialect comes from GetSqlDialect, not from the passed connector, which
			// is not read here.
			statementBox.SetSqlDialect(GetSqlDialect());
		}

		private string GetStatement()
		{
			return statementBox.Text;
		}

		private void SetStatement(string value)
		{
			statementBox.Text = value;
		}
	}
}
