/*
 * Provides a window for editing a database query, either in a visual query builder pane or in a
 * custom SQL pane, over a connector chosen in a connector panel. currentQuery holds the query
 * being edited, and savedQuery holds a clone taken at the last new, load or save.
 * UpdateQueryFromControls recomputes hasChanges by comparing the two whenever a pane or the
 * connector panel raises a change. Loading goes through LoadQueryFile or LoadQueryObject.
 * BindQueryToControls then pushes the query into the controls while their change handlers are
 * detached. Routed commands are dispatched by their Name string, and caught exceptions pass
 * through OnError to closedCallback, which the static openers wire to CloseWithError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Configuration;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Locations;
using Morph.CSContracts.Queries;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace App.Views
{
	internal sealed partial class QueryWindow : Window
	{
		/// <summary>
		/// Dispatch in OnCommandCanExecute and OnCommandExecuted matches the Name string, not the
		/// field, so this command reaches ToggleAutoPreview through the "RunCommand" case and is
		/// enabled only in builder mode.
		/// </summary>
		public static RoutedCommand ToggleAutoPreviewCommand = new RoutedCommand("RunCommand", typeof(CatalogSession));

		/// <summary>
		/// Its name "RefreshCommand" routes it to ToggleViewAllColumns, and it is always enabled;
		/// RegisterInputGestures binds F5 to it.
		/// </summary>
		public static RoutedCommand RunQueryCommand = new RoutedCommand("RefreshCommand", typeof(CatalogSession));

		/// <summary>
		/// Routed by the name "ShowAdvancedCommand" to ZoomIn, which acts on whichever pane the
		/// type selector picks.
		/// </summary>
		public static RoutedCommand ZoomInCommand = new RoutedCommand("ShowAdvancedCommand", typeof(CatalogSession));

		/// <summary>
		/// Routed by the name "ViewAllColumnsCommand" to ZoomOut; it has no case in
		/// OnCommandCanExecute, so it falls to the default and is always enabled.
		/// </summary>
		public static RoutedCommand ZoomOutCommand = new RoutedCommand("ViewAllColumnsCommand", typeof(CatalogSession));

		/// <summary>
		/// Routed by the name "ViewSqlCommand" to ShowErrorDetails, which does nothing when
		/// lastError is null.
		/// </summary>
		public static RoutedCommand ShowErrorDetailsCommand = new RoutedCommand("ViewSqlCommand", typeof(CatalogSession));

		/// <summary>
		/// Routed by the name "TogglePreviewModeCommand" to CopyError, and enabled only while the
		/// error border is visible.
		/// </summary>
		public static RoutedCommand CopyErrorCommand = new RoutedCommand("TogglePreviewModeCommand", typeof(CatalogSession));

		/// <summary>
		/// Routed by the name "AnalyseCommand" to HideError, and enabled only while the error
		/// border is visible.
		/// </summary>
		public static RoutedCommand HideErrorCommand = new RoutedCommand("AnalyseCommand", typeof(CatalogSession));

		/// <summary>
		/// The query being edited, which is replaced by NewQuery and by both load methods. The
		/// failure paths reset it to a blank Query rather than leaving it null.
		/// </summary>
		private Query currentQuery;

		/// <summary>
		/// Clone of currentQuery taken at the last new, load or save, used as the baseline that
		/// UpdateQueryFromControls compares against.
		/// </summary>
		private Query savedQuery;

		/// <summary>
		/// Snapshot filled by CapturePreviewQuery when a pane shows columns with preview data.
		/// InsertIntoProject reuses that pane's data only while the current query still equals this
		/// snapshot, ignoring visual settings.
		/// </summary>
		private Query previewQuery;

		/// <summary>
		/// Set only by ShowQueryDialog; OnLoaded then swaps the normal buttons for OK and Cancel.
		/// </summary>
		private bool isStartupPrompt;

		/// <summary>
		/// Enables SaveCommand and makes ConfirmDiscardChanges prompt before the query is replaced.
		/// </summary>
		private bool hasChanges;

		/// <summary>
		/// Must be non-null for HasConnector to report a connector. When it is an
		/// OdbcDataConnector, its dialect decides whether the dialect panel shows.
		/// </summary>
		private DbDataConnectorBase dataConnector;

		private Module module;

		private MetaDataset metaDataset;

		/// <summary>
		/// Exception behind the current error text, or null when the error arrived as a plain
		/// string; CopyError and the details button depend on it.
		/// </summary>
		private Exception lastError;

		/// <summary>
		/// Multicast delegate invoked by OnError; it is modified only through the compare-exchange
		/// loops below.
		/// </summary>
		private ErrorHandler closedCallback;

		public QueryWindow()
		{
			InitializeComponent();
			Icon = AppContext2.GetWindowIcon();
			// Index 0 means Builder, so it is selected before UpdateVisibility reads GetQueryType.
			QueryTypeSelectorHost.SetSelectedIndex(0);
			UpdateVisibility();
			RegisterInputGestures();
		}

		public Query GetCurrentQuery()
		{
			return currentQuery;
		}

		private void SetCurrentQuery(Query e)
		{
			currentQuery = e;
		}

		public bool GetIsStartupPrompt()
		{
			return isStartupPrompt;
		}

		private void SetIsStartupPrompt(bool e)
		{
			isStartupPrompt = e;
		}

		private void OnLoaded(object e, RoutedEventArgs s)
		{
			try
			{
				// The recent-file menu items and click handler added here are removed again in
				// OnClosed, so the two lists must stay symmetric.
				AppContext2.GetRecentFiles().AddMenuItems(ConnectionMenuHost.GetRecentFilesMenu().Items);
				AppContext2.GetRecentFiles().AddFileClickedHandler(OnRecentFileClicked);
				if (GetIsStartupPrompt())
				{
					ShowDialogButtons();
				}
				// The static openers call LoadQueryObject before Show, so their query takes the
				// else branch and is bound here. A window shown without a query starts a new one.
				if (GetCurrentQuery() == null)
				{
					NewQuery();
				}
				else
				{
					BindQueryToControls();
					UpdateTitle();
				}
				// OnClosed unsubscribes with a new delegate for the same method, which works
				// because delegate equality compares target and method.
				AppContext2.GetClipboardMonitor().ClipboardChanged += new EventHandler(OnClipboardChanged);
			}
			catch (Exception e2)
			{
				OnError(e2);
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			try
			{
				// Releases connections and shuts both panes down. Every exception in this block is
				// swallowed, so closing never raises.
				ConnectorRegistry.ReleaseConnections();
				QueryBuilderPaneHost.Shutdown();
				CustomSqlPaneHost.Shutdown();
				AppContext2.GetRecentFiles().RemoveMenuItems(ConnectionMenuHost.GetRecentFilesMenu().Items);
				AppContext2.GetRecentFiles().RemoveFileClickedHandler(OnRecentFileClicked);
				AppContext2.GetClipboardMonitor().ClipboardChanged -= new EventHandler(OnClipboardChanged);
				AppContext2.GetMainWindow().Focus();
				base.OnClosed(e);
			}
			catch (Exception)
			{
			}
		}

		private void OnClipboardChanged(object e, EventArgs s)
		{
			QueryBuilderPaneHost.RefreshClipboardState();
		}

		private void OnCommandCanExecute(object e, CanExecuteRoutedEventArgs s)
		{
			try
			{
				// Before initialization the method returns leaving CanExecute at its default of
				// false, so every command is disabled until then.
				if (!IsInitialized)
				{
					return;
				}
				string name = ((RoutedCommand)s.Command).Name;
				switch (name)
				{
				case "AddModuleCommand":
				case "AddReferencedCommand":
				case "SaveAsCommand":
				case "RefreshCommand":
				case "ShowAdvancedCommand":
				case "ViewSqlCommand":
					s.CanExecute = true;
					break;
				case "SaveCommand":
					s.CanExecute = hasChanges;
					break;
				case "RunCommand":
					// Auto preview applies only to the builder model, so this is false in custom
					// SQL mode.
					s.CanExecute = CanToggleAutoPreview();
					break;
				case "TogglePreviewModeCommand":
					s.CanExecute = IsErrorVisible();
					break;
				case "AnalyseCommand":
					s.CanExecute = CanHideError();
					break;
				default:
					s.CanExecute = true;
					break;
				}
			}
			catch (Exception ex)
			{
				OnError(ex);
			}
		}

		private void OnCommandExecuted(object e, ExecutedRoutedEventArgs s)
		{
			try
			{
				string name = ((RoutedCommand)s.Command).Name;
				switch (name)
				{
				case "AddModuleCommand":
					NewQuery();
					break;
				case "AddReferencedCommand":
					OpenQuery();
					break;
				case "SaveCommand":
					SaveQuery(saveAs: false);
					break;
				case "SaveAsCommand":
					SaveQuery(saveAs: true);
					break;
				case "RunCommand":
					ToggleAutoPreview();
					break;
				case "RefreshCommand":
					ToggleViewAllColumns();
					break;
				case "ShowAdvancedCommand":
					ZoomIn();
					break;
				case "ViewAllColumnsCommand":
					ZoomOut();
					break;
				case "ViewSqlCommand":
					ShowErrorDetails();
					break;
				case "TogglePreviewModeCommand":
					CopyError();
					break;
				case "AnalyseCommand":
					HideError();
					break;
				}
				// Forces WPF to requery CanExecute, so that, for example, SaveCommand reflects a
				// hasChanges value changed by the command.
				CommandManager.InvalidateRequerySuggested();
			}
			catch (Exception ex)
			{
				OnError(ex);
			}
		}

		private void RegisterInputGestures()
		{
			// F5 is added to the shared static command, so it applies to every window bound to
			// RunQueryCommand.
			RunQueryCommand.InputGestures.Add(new KeyGesture(Key.F5));
		}

		private void NewQuery()
		{
			// A Cancel answer, or a failed or cancelled save, keeps the current query untouched.
			if (!ConfirmDiscardChanges())
			{
				return;
			}
			ErrorLogger.LogNewQuery();
			SetCurrentQuery(new Query());
			ConnectorLauncher.LoadConnector<DbDataConnectorBase>(GetCurrentQuery().DataConnectorDefinition, true);
			// Both panes start with their split at half the editor row, so an ActualHeight of 400
			// gives "200".
			QueryBuilderPaneHost.SetFiltersAreaHeight((EditorRow.ActualHeight / 2.0).ToString());
			CustomSqlPaneHost.SetQueryAreaHeight((EditorRow.ActualHeight / 2.0).ToString());
			// The baseline is cloned before binding, so the new query starts with hasChanges
			// false.
			savedQuery = GetCurrentQuery().Clone();
			hasChanges = false;
			BindQueryToControls();
			UpdateTitle();
			UpdateAutoPreviewImage();
		}

		private bool ConfirmDiscardChanges()
		{
			if (GetCurrentQuery() == null || !hasChanges)
			{
				return true;
			}
			// Yes saves first and proceeds only if the save succeeds. No discards the changes.
			// Cancel, or a closed dialog that yields null, aborts.
			bool? answer = MessageDialogs.AskYesNoCancel("CloseNewSaveChanges", this);
			if (answer == true)
			{
				return SaveQuery(saveAs: false);
			}
			if (answer == false)
			{
				return true;
			}
			return false;
		}

		public bool OpenQuery()
		{
			if (!ConfirmDiscardChanges())
			{
				return false;
			}
			// The result is null when the user cancels the dialog.
			string text = FileDialogs.ShowOpenDialog(LabelStrings.SaveNafFile, FileDialogText.NafFilesFilter, "naf", null, true, this);
			if (text != null)
			{
				// Passes false because the discard prompt has already been answered above.
				bool flag = LoadQueryFile(text, false);
				if (flag)
				{
					BindQueryToControls();
				}
			}
			return false;
		}

		public bool SaveQuery(bool saveAs)
		{
			try
			{
				// FillQuery validates the active pane and copies the control state and layout into
				// the query; a validation failure stops here before any dialog opens.
				if (!FillQuery(GetCurrentQuery(), showMessageIfErrorInBlock: true))
				{
					return false;
				}
				string text = null;
				// The existing FilePath is reused unless saveAs is set or the query has never been
				// saved.
				if (!saveAs && !string.IsNullOrEmpty(GetCurrentQuery().FilePath))
				{
					text = GetCurrentQuery().FilePath;
				}
				else
				{
					text = FileDialogs.ShowSaveDialog(LabelStrings.SaveNafFile, FileDialogText.NafFilesFilter, "naf", GetCurrentQuery().FilePath, true, this);
				}
				if (text == null)
				{
					return false;
				}
				ErrorLogger.LogSaveQuery(text, saveAs);
				// The wait cursor is cleared on the success path and in the catch.
				Mouse.OverrideCursor = Cursors.Wait;
				GetCurrentQuery().ProjectPath = AppContext2.GetProject().FilePath;
				GetCurrentQuery().SaveFile(text);
				// Re-cloning after writing makes the saved file the new baseline, so hasChanges
				// returns to false.
				savedQuery = GetCurrentQuery().Clone();
				hasChanges = false;
				Mouse.OverrideCursor = null;
				AppContext2.GetRecentFiles().AddFile(text);
				UpdateTitle();
				UpdateAutoPreviewImage();
				return true;
			}
			catch (Exception ex)
			{
				Mouse.OverrideCursor = null;
				ErrorLogger.LogError(ex, null);
				MessageDialogs.ShowError("Error savinig query file" + ex.Message, this);
				return false;
			}
		}

		public bool LoadQueryFile(string path, bool confirmIfUnsavedChanges = true)
		{
			try
			{
				if (confirmIfUnsavedChanges && !ConfirmDiscardChanges())
				{
					return false;
				}
				ErrorLogger.LogOpenQuery(path);
				SetCurrentQuery(new Query());
				// ReadFile returns warnings, which are shown once the layout is restored.
				List<string> list = GetCurrentQuery().ReadFile(path);
				savedQuery = GetCurrentQuery().Clone();
				hasChanges = false;
				ConfigurationUtil.ReadWindowSize(this, GetCurrentQuery().WindowWidth, GetCurrentQuery().WindowHeight);
				// Only the layout of the pane matching the loaded query type is restored.
				if (GetCurrentQuery().QueryType == SqlQueryType.Builder)
				{
					QueryBuilderPaneHost.SetObjectsAreaWidth(GetCurrentQuery().QueryBuilderObjectsAreaWidth);
					QueryBuilderPaneHost.SetFiltersAreaHeight(GetCurrentQuery().QueryBuilderFiltersAreaHeight);
				}
				else
				{
					CustomSqlPaneHost.SetObjectsAreaWidth(GetCurrentQuery().CustomSqlObjectsAreaWidth);
					CustomSqlPaneHost.SetQueryAreaHeight(GetCurrentQuery().CustomSqlQueryAreaHeight);
				}
				AppContext2.GetRecentFiles().AddFile(path);
				if (!CollectionUtil.IsListNullOrEmpty(list))
				{
					QueryImporter.ShowImportWarnings(list, this);
				}
				return true;
			}
			catch (Exception ex)
			{
				ErrorLogger.LogError(ex, null);
				// A path that fails to load is dropped from the recent files list.
				AppContext2.GetRecentFiles().RemoveFile(path);
				MessageDialogs.ShowError("Error reading query file" + ex.Message, this);
				// Resets to a blank query so currentQuery is never left null or half-read.
				SetCurrentQuery(new Query());
				savedQuery = GetCurrentQuery().Clone();
				hasChanges = false;
				return false;
			}
			finally
			{
				// The finally block also runs when the discard prompt aborts, so the title and
				// icon are refreshed on every exit.
				UpdateTitle();
				UpdateAutoPreviewImage();
			}
		}

		public bool LoadQueryObject(Query query)
		{
			try
			{
				// Takes the given instance itself, not a copy, and does not bind controls;
				// OnLoaded does that when the window loads.
				SetCurrentQuery(query);
				savedQuery = GetCurrentQuery().Clone();
				hasChanges = false;
				ConfigurationUtil.ReadWindowSize(this, GetCurrentQuery().WindowWidth, GetCurrentQuery().WindowHeight);
				if (GetCurrentQuery().QueryType == SqlQueryType.Builder)
				{
					QueryBuilderPaneHost.SetObjectsAreaWidth(GetCurrentQuery().QueryBuilderObjectsAreaWidth);
					QueryBuilderPaneHost.SetFiltersAreaHeight(GetCurrentQuery().QueryBuilderFiltersAreaHeight);
				}
				else
				{
					CustomSqlPaneHost.SetObjectsAreaWidth(GetCurrentQuery().CustomSqlObjectsAreaWidth);
					CustomSqlPaneHost.SetQueryAreaHeight(GetCurrentQuery().CustomSqlQueryAreaHeight);
				}
				return true;
			}
			catch (Exception ex)
			{
				// Unlike LoadQueryFile, this path neither logs the error nor touches the recent
				// files list.
				MessageDialogs.ShowError("Error reading query definition" + ex.Message, this);
				SetCurrentQuery(new Query());
				savedQuery = GetCurrentQuery().Clone();
				hasChanges = false;
				return false;
			}
			finally
			{
				UpdateTitle();
				UpdateAutoPreviewImage();
			}
		}

		private void UpdateQueryFromControls()
		{
			if (GetCurrentQuery() != null)
			{
				// Each call copies the connector definition, query type and active pane content
				// into currentQuery, then compares it with savedQuery.
				GetCurrentQuery().DataConnectorDefinition = GetConnectorDefinition();
				GetCurrentQuery().QueryType = GetQueryType();
				if (GetCurrentQuery().QueryType == SqlQueryType.Builder)
				{
					QueryBuilderPaneHost.UpdateModel(GetCurrentQuery().Model, false);
				}
				else
				{
					CustomSqlPaneHost.UpdateQuery(GetCurrentQuery());
				}
				if (savedQuery != null)
				{
					// Because this is a full comparison, undoing an edit back to the saved state
					// clears hasChanges again.
					hasChanges = !savedQuery.Equals(GetCurrentQuery());
				}
			}
		}

		/// <summary>
		/// Writes into the given query rather than currentQuery, so CapturePreviewQuery can fill a
		/// separate snapshot.
		/// </summary>
		private bool FillQuery(Query query, bool showMessageIfErrorInBlock)
		{
			try
			{
				if (!ValidateQuery(showMessageIfErrorInBlock))
				{
					return false;
				}
				query.DataConnectorDefinition = GetConnectorDefinition();
				query.QueryType = GetQueryType();
				if (query.QueryType == SqlQueryType.Builder)
				{
					QueryBuilderPaneHost.UpdateModel(query.Model, false);
				}
				else
				{
					CustomSqlPaneHost.UpdateQuery(query);
				}
				// Window size is truncated to whole pixels; a width of 812.6 is stored as 812.
				query.WindowWidth = (int)base.Width;
				query.WindowHeight = (int)base.Height;
				// Only the active pane's layout is stored, which matches what the load methods
				// restore.
				if (query.QueryType == SqlQueryType.Builder)
				{
					query.QueryBuilderObjectsAreaWidth = QueryBuilderPaneHost.GetObjectsAreaWidth();
					query.QueryBuilderFiltersAreaHeight = QueryBuilderPaneHost.GetFiltersAreaHeight();
				}
				else
				{
					query.CustomSqlObjectsAreaWidth = CustomSqlPaneHost.GetObjectsAreaWidth();
					query.CustomSqlQueryAreaHeight = CustomSqlPaneHost.GetQueryAreaHeight();
				}
				return true;
			}
			catch (Exception ex)
			{
				MessageDialogs.ShowError("Error saving query" + ex.Message, this);
				return false;
			}
		}

		private bool ValidateQuery(bool showMessageIfErrorInBlock)
		{
			// The showMessage flag reaches only the builder pane's validation.
			if (GetQueryType() == SqlQueryType.CustomSql)
			{
				return CustomSqlPaneHost.Validate();
			}
			return QueryBuilderPaneHost.Validate(showMessageIfErrorInBlock);
		}

		private void BindQueryToControls()
		{
			// Handlers are detached while values are set, so the selector, connector panel and
			// panes do not raise changes that would mark the query edited or reset controls.
			QueryTypeSelectorHost.SelectionChanged -= OnQueryTypeChanged;
			SetQueryType(GetCurrentQuery().QueryType);
			QueryTypeSelectorHost.SelectionChanged += OnQueryTypeChanged;
			ConnectorPanelHost.DefinitionChanged -= OnDefinitionChanged;
			// The panel gets a clone, so panel edits reach the query only through
			// OnDefinitionChanged and UpdateQueryFromControls.
			ConnectorPanelHost.LoadDefinition("Database", AppContext2.GetProject(), GetCurrentQuery().DataConnectorDefinition.Clone());
			ConnectorPanelHost.DefinitionChanged += OnDefinitionChanged;
			QueryBuilderPaneHost.Changed -= OnQueryBuilderChanged;
			CustomSqlPaneHost.Changed -= OnCustomSqlChanged;
			ResetControls(processFinally: true);
			QueryBuilderPaneHost.LoadModel(GetCurrentQuery().Model);
			CustomSqlPaneHost.Clear();
			CustomSqlPaneHost.SetColumns(GetCurrentQuery().Columns.Clone());
			CustomSqlPaneHost.SetStatement(GetCurrentQuery().Statement);
			QueryBuilderPaneHost.Changed += OnQueryBuilderChanged;
			CustomSqlPaneHost.Changed += OnCustomSqlChanged;
		}

		private void ToggleViewAllColumns()
		{
			// The button text serves as the state. The pane ColumnsShown handlers set "&Do Not
			// View All Columns", and the ColumnsHidden handlers set "&View All Columns".
			if (RunStopButton.Text == "&Do Not View All Columns")
			{
				ViewAllColumns();
			}
			else
			{
				HideAllColumns();
			}
		}

		private void ViewAllColumns()
		{
			if (GetQueryType() == SqlQueryType.Builder)
			{
				QueryBuilderPaneHost.ShowAllColumns();
			}
			else
			{
				CustomSqlPaneHost.ShowAllColumns();
			}
		}

		private void HideAllColumns()
		{
			if (GetQueryType() == SqlQueryType.Builder)
			{
				QueryBuilderPaneHost.HideAllColumns();
			}
			else
			{
				CustomSqlPaneHost.HideAllColumns();
			}
		}

		private bool CanToggleAutoPreview()
		{
			return GetQueryType() == SqlQueryType.Builder;
		}

		private void ToggleAutoPreview()
		{
			// Flips the flag on the model itself, which UpdateQueryFromControls later compares
			// with the saved query.
			GetCurrentQuery().Model.AutoPreview = !GetCurrentQuery().Model.AutoPreview;
			UpdateAutoPreviewImage();
		}

		private void ZoomIn()
		{
			if (GetQueryType() == SqlQueryType.CustomSql)
			{
				CustomSqlPaneHost.ZoomIn();
			}
			else
			{
				QueryBuilderPaneHost.ZoomIn();
			}
		}

		private void ZoomOut()
		{
			if (GetQueryType() == SqlQueryType.CustomSql)
			{
				CustomSqlPaneHost.ZoomOut();
			}
			else
			{
				QueryBuilderPaneHost.ZoomOut();
			}
		}

		private void OnRecentFileClicked(object e, ObjectEventArgs<Tuple<MenuItem, string>> s)
		{
			try
			{
				// The recent-file click handler may be shared with other windows, so clicks on
				// items outside this window's menu are ignored.
				if (!ConnectionMenuHost.GetRecentFilesMenu().Items.Contains(s.Object.Item1))
				{
					return;
				}
				bool flag = LoadQueryFile(s.Object.Item2, true);
				if (flag)
				{
					BindQueryToControls();
				}
			}
			catch (Exception e2)
			{
				OnError(e2);
			}
		}

		private void OnDefinitionChanged(object e, EventArgs s)
		{
			try
			{
				// The order is reset, apply the panel edits, refresh visibility, then copy the new
				// definition into the query.
				ResetControls(processFinally: false);
				ConnectorPanelHost.ApplyChanges(true, false);
				UpdateVisibility();
				UpdateQueryFromControls();
			}
			catch (Exception e2)
			{
				OnError(e2);
			}
		}

		private void OnConnectorFailed(object e, ConnectorFailedEventArgs s)
		{
			ShowError(s.GetError());
		}

		private void OnConnectorErrorCleared(object e, EventArgs s)
		{
			ShowError(string.Empty);
		}

		private void UpdateVisibility()
		{
			// Every region requires a connector. The type selector and the dialect panel are
			// mutually exclusive, and only the pane matching the selected type is shown.
			WpfUtil.SetVisibility(HasConnector(), AutoPreviewButton, RunStopButton, ExecuteButton, ClearButton);
			WpfUtil.SetVisibility(HasConnector() && !IsDialectPanelRequired(), PlaceholderText, QueryTypeSelectorHost);
			WpfUtil.SetVisibility(HasConnector() && IsDialectPanelRequired(), DialectPanelHost);
			WpfUtil.SetVisibility(HasConnector() && GetQueryType() == SqlQueryType.Builder, QueryBuilderPaneHost);
			WpfUtil.SetVisibility(HasConnector() && GetQueryType() == SqlQueryType.CustomSql, CustomSqlPaneHost);
		}

		private void UpdateDocumentationLink()
		{
			// Visibility follows DocumentationLink.HasValue, while the text depends on a non-empty
			// Url. An empty Label falls back to DefaultLabel.
			WpfUtil.SetVisibility(dataConnector != null && dataConnector.DocumentationLink.HasValue, DocumentationLinkHost);
			if (dataConnector != null && !string.IsNullOrEmpty(dataConnector.DocumentationLink.Url))
			{
				DocumentationLinkHost.LinkText = (string.IsNullOrEmpty(dataConnector.DocumentationLink.Label) ? dataConnector.DocumentationLink.DefaultLabel : dataConnector.DocumentationLink.Label);
				DocumentationLinkHost.ToolTip = dataConnector.DocumentationLink.Url;
			}
			else
			{
				DocumentationLinkHost.LinkText = string.Empty;
				DocumentationLinkHost.ToolTip = null;
			}
		}

		private void CapturePreviewQuery()
		{
			// The snapshot is taken only when the active pane holds preview data, and validation
			// messages are suppressed.
			if (((GetQueryType() == SqlQueryType.Builder) ? QueryBuilderPaneHost.GetPreviewData() : CustomSqlPaneHost.GetPreviewData()) != null)
			{
				previewQuery = new Query();
				FillQuery(previewQuery, showMessageIfErrorInBlock: false);
			}
		}

		private bool HasConnector()
		{
			return ConnectorPanelHost.HasConnectorName() && dataConnector != null;
		}

		private bool IsDialectPanelRequired()
		{
			if (!HasConnector())
			{
				return false;
			}
			OdbcDataConnector odbcDataConnector = dataConnector as OdbcDataConnector;
			// Only an ODBC connector whose dialect class name is "Sqlanywhere" needs the dialect
			// panel.
			return odbcDataConnector != null && odbcDataConnector.SqlDialectType.ClassName == "Sqlanywhere";
		}

		private void OnCustomSqlChanged(object e, EventArgs s)
		{
			UpdateQueryFromControls();
		}

		private void OnCustomSqlError(object e, StringEventArgs s)
		{
			ShowError(s.Value);
		}

		private void OnCustomSqlErrorCleared(object e, EventArgs s)
		{
			ShowError(string.Empty);
		}

		private void OnCustomSqlException(object e, ErrorEventArgs s)
		{
			OnError(s.GetException(), s.GetMessage());
		}

		private void OnCustomSqlColumnsHidden(object e, EventArgs s)
		{
			RunStopButton.Text = "&View All Columns";
			RunStopButton.Image = ImageResources.GetImage("/Morph;component/Resources/Images/Icon_View_All_Columns.ico");
			WpfUtil.Refresh(RunStopButton);
		}

		private void OnCustomSqlColumnsShown(object e, EventArgs s)
		{
			RunStopButton.Text = "&Do Not View All Columns";
			RunStopButton.Image = ImageResources.GetImage("/Morph;component/Resources/Images/Icon_Not_ViewAll_Columns.ico");
			WpfUtil.Refresh(RunStopButton);
			// Records which query produced the preview now shown, for InsertIntoProject.
			CapturePreviewQuery();
		}

		private void OnEdited(object e, EventArgs s)
		{
			// Sets the flag directly without comparing against savedQuery.
			hasChanges = true;
		}

		private void OnQueryBuilderChanged(object e, EventArgs s)
		{
			UpdateQueryFromControls();
		}

		private void OnQueryBuilderFailed(object e, ConnectorFailedEventArgs s)
		{
			ShowError(s.GetError());
		}

		private void OnQueryBuilderErrorCleared(object e, EventArgs s)
		{
			ShowError(string.Empty);
		}

		private void OnQueryBuilderColumnsHidden(object e, EventArgs s)
		{
			RunStopButton.Text = "&View All Columns";
			RunStopButton.Image = ImageResources.GetImage("/Morph;component/Resources/Images/Icon_View_All_Columns.ico");
			WpfUtil.Refresh(RunStopButton);
		}

		private void OnQueryBuilderColumnsShown(object e, EventArgs s)
		{
			RunStopButton.Text = "&Do Not View All Columns";
			RunStopButton.Image = ImageResources.GetImage("/Morph;component/Resources/Images/Icon_Not_ViewAll_Columns.ico");
			WpfUtil.Refresh(RunStopButton);
			CapturePreviewQuery();
		}

		private void OnQueryBuilderException(object e, ErrorEventArgs s)
		{
			OnError(s.GetException());
		}

		private void OnQueryTypeChanged(object e, EventArgs s)
		{
			try
			{
				// The pane being left has its columns hidden before the switch.
				if (GetQueryType() == SqlQueryType.CustomSql)
				{
					QueryBuilderPaneHost.HideAllColumns();
				}
				else
				{
					CustomSqlPaneHost.HideAllColumns();
				}
				ResetControls(processFinally: false);
				// Switching to custom SQL resets the editor and seeds it from the builder's SQL;
				// switching back to the builder does no conversion.
				if (GetQueryType() == SqlQueryType.CustomSql)
				{
					CustomSqlPaneHost.ResetEditor();
					ConvertBuilderToSql();
				}
				UpdateVisibility();
				UpdateQueryFromControls();
			}
			catch (Exception e2)
			{
				OnError(e2);
			}
		}

		private void OnDocumentationLinkClick(object e, RoutedEventArgs s)
		{
			if (dataConnector != null && !string.IsNullOrEmpty(dataConnector.DocumentationLink.Url))
			{
				ActionLogger.OpenLink(dataConnector.DocumentationLink.Url, null);
			}
		}

		public DataConnectorDefinition GetConnectorDefinition()
		{
			return ConnectorPanelHost.GetDefinition();
		}

		public SqlQueryType GetQueryType()
		{
			if (QueryTypeSelectorHost.GetSelectedIndex() == 0)
			{
				return SqlQueryType.Builder;
			}
			return SqlQueryType.CustomSql;
		}

		public void SetQueryType(SqlQueryType type)
		{
			QueryTypeSelectorHost.SetSelectedIndex((type == SqlQueryType.Builder) ? 0 : 1);
		}

		private void UpdateTitle()
		{
			// An unsaved query gets the title "New Query - Visual Query Builder".
			string text = ((!string.IsNullOrEmpty(GetCurrentQuery().FileName)) ? GetCurrentQuery().FileName : "New Query") + " - ";
			base.Title = text + "Visual Query Builder";
		}

		private void UpdateAutoPreviewImage()
		{
			// The icon reflects the model's AutoPreview flag only in builder mode; custom SQL
			// always shows the disable-preview icon.
			if (GetQueryType() == SqlQueryType.Builder)
			{
				AutoPreviewButton.Image = (GetCurrentQuery().Model.AutoPreview ? ImageResources.GetImage("/Morph;component/Resources/Images/Icon_Disable_Preview_Mode.ico") : ImageResources.GetImage("/Morph;component/Resources/Images/Icon_Preview_Mode.ico"));
			}
			else
			{
				AutoPreviewButton.Image = ImageResources.GetImage("/Morph;component/Resources/Images/Icon_Disable_Preview_Mode.ico");
			}
		}

		private void OnInsertClick(object e, RoutedEventArgs s)
		{
			try
			{
				// The project is marked modified and the window closed even when FillQuery
				// validation fails inside InsertIntoProject.
				InsertIntoProject();
				AppContext2.GetProjectEditor().SetModified(true);
				Close();
			}
			catch (Exception e2)
			{
				OnError(e2);
			}
		}

		private void OnCloseClick(object e, RoutedEventArgs s)
		{
			Close();
		}

		private void OnOkClick(object e, RoutedEventArgs s)
		{
			// The dialog closes with a true result only when the query validates and fills;
			// otherwise it stays open.
			if (FillQuery(GetCurrentQuery(), showMessageIfErrorInBlock: true))
			{
				base.DialogResult = true;
				Close();
			}
		}

		public void ShowDialogButtons()
		{
			WpfUtil.SetVisibility(false, ReadOnlyButtons, CloseButton);
			WpfUtil.SetVisibility(true, OkButton, CancelButton);
		}

		private void InsertIntoProject()
		{
			if (FillQuery(GetCurrentQuery(), showMessageIfErrorInBlock: true))
			{
				// The dataset title is the builder's table name when it is simple text, otherwise
				// the connector name plus " Preview". A connector named "Sales" gives "Sales
				// Preview".
				string dataTitle = ((GetQueryType() == SqlQueryType.Builder && GetCurrentQuery().Model.TableName.Type == TypifiedTextType.SimpleText) ? GetCurrentQuery().Model.TableName.Value : (GetCurrentQuery().DataConnectorDefinition.Name + " Preview"));
				ConnectorPanelHost.ApplyChanges(false, true);
				Dataset data = null;
				// Preview data is reused only if the query is unchanged since CapturePreviewQuery,
				// apart from visual settings; otherwise data stays null.
				if (GetCurrentQuery().EqualsWithoutVisualSettings(previewQuery))
				{
					if (GetQueryType() == SqlQueryType.Builder)
					{
						// Builder data is reused only when it holds fewer rows than the preview
						// limit. With PreviewRows 100, 40 rows are reused, but 100 rows give null.
						if (QueryBuilderPaneHost.GetPreviewData() != null && QueryBuilderPaneHost.GetPreviewData().Length < previewQuery.Model.PreviewRows)
						{
							data = QueryBuilderPaneHost.GetPreviewData();
						}
					}
					else
					{
						data = CustomSqlPaneHost.GetPreviewData();
					}
				}
				ColumnFilterService.AddQuery(GetCurrentQuery(), dataTitle, data);
			}
		}

		private void ConvertBuilderToSql()
		{
			string statement;
			bool flag = QueryBuilderPaneHost.TryBuildSql(out statement, false);
			if (flag && !string.IsNullOrEmpty(statement))
			{
				// The user is asked to confirm only when a different, non-empty statement would be
				// replaced; declining keeps the existing SQL.
				if (!string.IsNullOrEmpty(CustomSqlPaneHost.GetStatement()) && CustomSqlPaneHost.GetStatement() != statement && !MessageDialogs.Confirm("Overwrite existing Sql?", this))
				{
					return;
				}
				CustomSqlPaneHost.SetStatement(statement);
				CustomSqlPaneHost.ShowAllColumns();
			}
		}

		public Module GetModule()
		{
			return module;
		}

		public void SetModule(Module module)
		{
			this.module = module;
			// Both panes receive the module, so either query type can use it.
			QueryBuilderPaneHost.SetModule(this.module);
			CustomSqlPaneHost.SetModule(this.module);
		}

		public MetaDataset GetMetaDataset()
		{
			return metaDataset;
		}

		public void SetMetaDataset(MetaDataset projectMetaDataset)
		{
			metaDataset = projectMetaDataset;
			QueryBuilderPaneHost.SetMetaDataset(metaDataset);
			CustomSqlPaneHost.SetMetaDataset(metaDataset);
		}

		private void ShowError(string value)
		{
			ErrorText.Text = value;
			lastError = null;
			// A plain message clears lastError, and a null, empty or whitespace message hides the
			// border.
			WpfUtil.SetVisibility(!string.IsNullOrWhiteSpace(value), ErrorBorder);
			WpfUtil.SetVisibility(false, ErrorDetailsButton);
		}

		private void ShowError(Exception details)
		{
			ErrorText.Text = details.Message;
			lastError = details;
			WpfUtil.SetVisibility(!string.IsNullOrWhiteSpace(details.Message), ErrorBorder);
			// Runs after the border visibility is set, because CanShowErrorDetails reads it;
			// details need an inner exception.
			WpfUtil.SetVisibility(CanShowErrorDetails(), ErrorDetailsButton);
		}

		private bool IsErrorVisible()
		{
			return ErrorBorder.Visibility == Visibility.Visible;
		}

		private void CopyError()
		{
			string text = string.Empty;
			// With an exception, the copied text is a full Error formatted with the project
			// location; otherwise it is the visible text.
			text = ((lastError != null) ? new Error(lastError, Location.Of(AppContext2.GetProject())).ToString() : ErrorText.Text);
			ClipboardHelper.SetText(text);
		}

		private bool CanHideError()
		{
			return IsErrorVisible();
		}

		private void HideError()
		{
			WpfUtil.SetVisibility(false, ErrorBorder);
		}

		private bool CanShowErrorDetails()
		{
			return ErrorBorder.Visibility == Visibility.Visible && lastError != null && lastError.InnerException != null;
		}

		private void ShowErrorDetails()
		{
			if (lastError != null)
			{
				ErrorsDialog.ShowError(new Error(lastError, null), AppContext2.GetProject(), AppContext2.GetReportContext(), true);
			}
		}

		public void AddClosedCallback(ErrorHandler handler)
		{
			// Lock-free update. The handler is combined with a snapshot, and the result is stored
			// only if the field still equals that snapshot; otherwise the loop retries with the
			// newer value, so concurrent adds are not lost.
			ErrorHandler current = closedCallback;
			ErrorHandler expected;
			do
			{
				expected = current;
				ErrorHandler value = (ErrorHandler)Delegate.Combine(expected, handler);
				current = System.Threading.Interlocked.CompareExchange(ref closedCallback, value, expected);
			}
			while (current != expected);
		}

		public void RemoveClosedCallback(ErrorHandler handler)
		{
			ErrorHandler current = closedCallback;
			ErrorHandler expected;
			do
			{
				expected = current;
				// Same compare-exchange retry as AddClosedCallback, using Delegate.Remove;
				// removing an absent handler leaves the value unchanged.
				ErrorHandler value = (ErrorHandler)Delegate.Remove(expected, handler);
				current = System.Threading.Interlocked.CompareExchange(ref closedCallback, value, expected);
			}
			while (current != expected);
		}

		private void OnError(ErrorEventArgs e)
		{
			// Copies the field to a local first, so a concurrent removal cannot null it between
			// the check and the call.
			ErrorHandler handler = closedCallback;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		private void OnError(Exception e, string message = null)
		{
			OnError(new ErrorEventArgs(e, message));
		}

		public static QueryWindow OpenQueryWindow(string dataConnectorName, bool isSpecialform, Window owner)
		{
			// With no database connector in the project or the shared registry and no name given,
			// a connector window opens instead.
			if (CollectionUtil.IsEnumerableNullOrEmpty(AppContext2.GetProject().DataConnectors.OfType<DbDataConnectorBase>()) && CollectionUtil.IsEnumerableNullOrEmpty(ConnectorRegistry.GetSharedConnectors().OfType<DbDataConnectorBase>()) && string.IsNullOrEmpty(dataConnectorName))
			{
				return OpenConnectorWindow("A database is required before you can create a query.", owner);
			}
			QueryWindow obj = new QueryWindow();
			obj.SetModule(AppContext2.GetCurrentModule());
			obj.Owner = owner ?? AppContext2.GetMainWindow();
			obj.LoadQueryObject(new Query(dataConnectorName, isSpecialform));
			TextExporter.PositionWindow(obj, 300, 100);
			// Any error routed through OnError reports it and closes this window.
			obj.AddClosedCallback((object o, ErrorEventArgs args) => CloseWithError((QueryWindow)o, args.GetException(), args.GetMessage()));
			obj.Show();
			// Pumps pending messages so the window is shown and laid out before it is returned.
			WpfUtil.DoEvents();
			return obj;
		}

		public static QueryWindow OpenConnectorWindow(string navigationMessage, Window owner)
		{
			// Returns null when creation is not allowed or the connector factory yields nothing.
			if (!ConnectorRegistry.EnsureCanCreate(owner))
			{
				return null;
			}
			DataConnectorBase dataConnectorBase = ConnectorFactory.CreateConnector(ConnectorCatalog.GetConnectorTypes("Database"), navigationMessage, owner);
			if (dataConnectorBase == null)
			{
				return null;
			}
			QueryWindow obj = new QueryWindow();
			obj.SetModule(AppContext2.GetCurrentModule());
			obj.Owner = owner ?? AppContext2.GetMainWindow();
			// The new query targets the just-created connector by name.
			obj.LoadQueryObject(new Query(dataConnectorBase.Name, true));
			TextExporter.PositionWindow(obj, 300, 100);
			obj.AddClosedCallback((object o, ErrorEventArgs args) => CloseWithError((QueryWindow)o, args.GetException(), args.GetMessage()));
			obj.Show();
			WpfUtil.DoEvents();
			return obj;
		}

		public static bool ShowQueryDialog(ref Query query, Module projectModule, MetaDataset projectMetaDataset, Window owner)
		{
			bool result = true;
			QueryWindow obj = new QueryWindow();
			obj.SetModule(projectModule);
			obj.SetMetaDataset(projectMetaDataset);
			obj.Owner = owner ?? AppContext2.GetMainWindow();
			// Switches OnLoaded to the OK and Cancel buttons.
			obj.SetIsStartupPrompt(true);
			QueryWindow queryWindow = obj;
			queryWindow.LoadQueryObject(query);
			queryWindow.AddClosedCallback((object o, ErrorEventArgs args) => CloseWithError((QueryWindow)o, args.GetException(), args.GetMessage()));
			bool? dialogResult = queryWindow.ShowDialog();
			// Only an OK close sets DialogResult to true; Cancel or closing otherwise leaves the
			// caller's query reference unchanged.
			bool flag = dialogResult == result;
			if (flag)
			{
				// Hands back the window's edited instance, which for LoadQueryObject is the same
				// object that was passed in.
				query = queryWindow.GetCurrentQuery();
			}
			return flag;
		}

		public static void CloseWithError(QueryWindow form, Exception error, string reportMessage)
		{
			// The report message is prefixed before the error is reported, and the window is
			// closed afterward.
			AppContext2.ReportError(error, "Merge Definition Manually: " + reportMessage);
			form.Close();
		}
	}
}
