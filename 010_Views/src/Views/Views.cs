/*
 * Holds three WPF views and an auto-complete box that reads from a grid. The rule editor puts its
 * two-way bound Rule into its DataContext and re-raises notifications from its child controls as
 * its own public events. It keeps the rule model and the expression editor in step by writing each
 * setting to both. The tutorial window is a single static instance reused across calls: it stores
 * a topic, shows it once the content view is ready, and on close either runs the caller's callback
 * or reports the dismissal, then clears the instance. The folder-list view copies command values
 * into its inputs, reports differences as named changes, and writes them back only in Apply.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Parameters;
using Morph.Wpf.Common.Utils;

namespace Views
{
	internal sealed partial class RuleEditorControl : UserControl
	{
		public RuleEditorControl()
		{
			InitializeComponent();
		}

		#region Properties

		#region Rule

		/// <summary>
		/// Binds two-way by default, so edits flow back to the bound source; each new value passes
		/// through OnRuleChanged into Rule_Changed.
		/// </summary>
		public static readonly DependencyProperty RuleProperty = DependencyProperty
			.Register(ResourceStrings.ResolveString(548596117), typeof(Rule), typeof(RuleEditorControl), new FrameworkPropertyMetadata(null,
				FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
				OnRuleChanged));

		public Rule Rule
		{
			get => (Rule)GetValue(RuleProperty);
			set => SetValue(RuleProperty, value);
		}

		private static void OnRuleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			((RuleEditorControl)obj).Rule_Changed((Rule)args.NewValue);
		}

		public Rule GetRule()
		{
			return _Rule;
		}

		/// <summary>
		/// Caches the value and makes it the DataContext, so bindings inside the control retarget
		/// to the new rule; a null value clears both. GetRule returns this cached field rather than
		/// reading the dependency property.
		/// </summary>
		private void Rule_Changed(Rule value)
		{
			_Rule = value;
			DataContext = _Rule;
		}

		private Rule _Rule;

		#endregion

		/// <summary>
		/// Set only through SetPlaceholderShown and read by ApplyEditState, so it must be set
		/// before ApplyEditState is called to take effect.
		/// </summary>
		private bool placeholderShown;

		#endregion

		#region Events

		public event EventHandler ContentChanged;
		public event EventHandler EditRequested;
		public event EventHandler SelectionChanged;
		public event EventHandler ValidationRequested;
		public event EventHandler DialogClosed;

		protected void OnContentChanged(EventArgs e) => ContentChanged?.Invoke(this, e);
		protected void OnEditRequested(EventArgs e) => EditRequested?.Invoke(this, e);
		protected void OnSelectionChanged(EventArgs e) => SelectionChanged?.Invoke(this, e);
		protected void OnValidationRequested(EventArgs e) => ValidationRequested?.Invoke(this, e);
		protected void OnDialogClosed(EventArgs e) => DialogClosed?.Invoke(this, e);

		/// <summary>
		/// This handler and the two below all collapse into ContentChanged with empty arguments, so
		/// subscribers learn that something changed but not what.
		/// </summary>
		private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			OnContentChanged(EventArgs.Empty);
		}

		private void Expression_Changed(object sender, EventArgs e)
		{
			OnContentChanged(EventArgs.Empty);
		}

		private void Parameters_Changed(object sender, EventArgs e)
		{
			OnContentChanged(EventArgs.Empty);
		}

		private void EditButton_Click(object sender, RoutedEventArgs e)
		{
			OnEditRequested(EventArgs.Empty);
		}

		private void Selection_Changed(object sender, EventArgs e)
		{
			OnSelectionChanged(EventArgs.Empty);
		}

		private void Validation_Requested(object sender, EventArgs e)
		{
			OnValidationRequested(EventArgs.Empty);
		}

		private void Dialog_Closed(object sender, EventArgs e)
		{
			OnDialogClosed(EventArgs.Empty);
		}

		#endregion

		#region Methods

		/// <summary>
		/// The placeholder shows only when not editing and the flag is set; for example
		/// editing=false with the flag true makes it visible, and editing=true hides it either way.
		/// Parameter buttons show only when neither readOnly nor hidden. UpdateLayout forces a
		/// synchronous layout pass, so GetEditorHeight, which reads ActualHeight, reflects the new
		/// state right after this call.
		/// </summary>
		public void ApplyEditState(bool editing, bool readOnly, bool hidden)
		{
			WpfUtil.SetVisibility(!editing && IsPlaceholderShown(), new UIElement[] { placeholderBlock });
			parametersPanel.SetButtonVisibility(!readOnly && !hidden, !editing);
			UpdateLayout();
		}

		public void ApplyMetaData(MetaDataset metaData)
		{
			// Field names are pushed only when the metadata counts as calculated and the dialog
			// mode is Default; otherwise the earlier names stay in place.
			if (MetaDataset.IsCalculated(metaData) && GetDialogMode() == ExportScope.Default)
			{
				ruleModel.SetVariableNames(metaData.Dataset.FieldNames);
				expressionEditor.ColumnNames = metaData.Dataset.FieldNames;
			}
		}

		public double GetEditorHeight() => parametersPanel.ActualHeight;

		public string GetPlaceholderText() => nameBlock.Text;

		public void SetPlaceholderText(string value) => nameBlock.Text = value;

		public bool IsPlaceholderShown() => placeholderShown;

		public void SetPlaceholderShown(bool value) => placeholderShown = value;

		public ExportScope GetDialogMode() => ruleModel.Context;

		/// <summary>
		/// This setter and the ones after it write to both ruleModel and expressionEditor; the
		/// paired getters read back only from ruleModel.
		/// </summary>
		public void SetDialogMode(ExportScope value)
		{
			ruleModel.Context = value;
			expressionEditor.DialogMode = value;
		}

		public IEnumerable<string> GetParameterNames() => ruleModel.GetColumnNames();

		public void SetParameterNames(IEnumerable<string> value)
		{
			ruleModel.SetColumnNames(value);
			expressionEditor.ParameterNames = value;
		}

		public string GetCurrentParameterName() => ruleModel.GetCaption();

		public void SetCurrentParameterName(string value)
		{
			ruleModel.SetCaption(value);
			expressionEditor.CurrentParameterName = value;
		}

		public bool GetAllowEditParameters() => ruleModel.AllowParameters;

		public void SetAllowEditParameters(bool value)
		{
			ruleModel.AllowParameters = value;
			expressionEditor.AllowEditParameters = value;
		}

		public Func<string, ParameterBase> GetFindParameterCallback() => ruleModel.GetParameterFactory();

		public void SetFindParameterCallback(Func<string, ParameterBase> value)
		{
			ruleModel.SetParameterFactory(value);
			expressionEditor.FindParameterCallback = value;
		}

		#endregion
	}

	internal sealed class GridCellAutoCompleteBox : AutoCompleteTextBox
	{
		/// <summary>
		/// Null until SetSource is called; both overrides allow for that by returning no grid host
		/// and an empty default text.
		/// </summary>
		private DatasetGridControl sourceGrid;

		protected override GridHostControl GetColumnSource()
		{
			return sourceGrid?.Grid;
		}

		protected override string GetDefaultText()
		{
			if (sourceGrid == null)
			{
				return string.Empty;
			}
			return sourceGrid.GetCurrentCellText();
		}

		/// <summary>
		/// The grid is assigned before CommitText, so any call back into the overrides during the
		/// commit sees the new grid.
		/// </summary>
		public void SetSource(DatasetGridControl grid)
		{
			sourceGrid = grid;
			CommitText();
		}
	}

	internal sealed partial class TutorialWindow : DialogWindowBase
	{
		private ChartNote topic;
		private Action onClose;
		/// <summary>
		/// Set only by the dismiss link; it decides in OnClosed between reporting the dismissal and
		/// running onClose.
		/// </summary>
		private bool dismissed;
		/// <summary>
		/// The one live window, or null when none is open. OnClosed resets it, so the next
		/// ShowTutorial builds a fresh window, since a closed WPF window cannot be shown again.
		/// </summary>
		private static TutorialWindow instance;

		public TutorialWindow()
		{
			InitializeComponent();
		}

		public ChartNote GetTopic() => topic;

		private void SetTopic(ChartNote value) => topic = value;

		public Action GetOnClose() => onClose;

		private void SetOnClose(Action value) => onClose = value;

		/// <summary>
		/// Sizing is set to manual before the stored placement is restored, so the restored size is
		/// kept rather than recomputed from the content.
		/// </summary>
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			ResizeMode = ResizeMode.CanResize;
			SizeToContent = SizeToContent.Manual;
			WindowStyle = WindowStyle.ToolWindow;
			RestoreWindowPlacement();
		}

		/// <summary>
		/// Placement is saved while the window is still open, before base closing runs.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			SaveWindowPlacement();
			base.OnClosing(e);
		}

		/// <summary>
		/// A dismissal shows a follow-up tip and skips onClose; any other close runs the callback
		/// if one was set. The instance is cleared on both paths.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			if (dismissed)
			{
				QuickTutorialManager.TryShowTip(ActionItem.QuickTutorialDismissed, null);
			}
			else
			{
				GetOnClose()?.Invoke();
			}
			SetInstance(null);
		}

		/// <summary>
		/// Escape goes through the normal Close path, so dismissed stays false and the close
		/// callback runs, as it does for the close button.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				Close();
			}
			base.OnPreviewKeyDown(e);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			ShowStoredTopicWhenReady();
		}

		/// <summary>
		/// Reads the stored topic only after the wait ends, so if ShowTutorial retargets the window
		/// meanwhile, the latest topic is the one shown.
		/// </summary>
		private async void ShowStoredTopicWhenReady()
		{
			await tutorialView.WaitUntilReadyAsync();
			ShowTopic(GetTopic());
		}

		private void DismissLink_Click(object sender, RoutedEventArgs e)
		{
			dismissed = true;
			Close();
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void ShowTopic(ChartNote note)
		{
			SetTopic(note);
			// The title is a resource prefix followed by the topic text; the stored note must be
			// non-null here.
			Title = ResourceStrings.ResolveString(548420142) + GetTopic().Topic;
			tutorialView.ShowContent(GetTopic());
		}

		private void RestoreWindowPlacement()
		{
			ConfigurationUtil.ReadWindowLocationAndSize(this, Morph.Global.Configuration.QuickTutorialConfiguration.GetWindowSettings());
		}

		private void SaveWindowPlacement()
		{
			ConfigurationUtil.SaveWindowLocationAndSize(this, Morph.Global.Configuration.QuickTutorialConfiguration.GetWindowSettings());
		}

		public static TutorialWindow GetInstance() => instance;

		private static void SetInstance(TutorialWindow value) => instance = value;

		/// <summary>
		/// Reuses a single static window: a second call while it is open re-targets the same
		/// instance instead of opening another. The new topic is stored now and shown once the
		/// content view is ready, by Window_Loaded on first load or at once if already loaded.
		/// </summary>
		public static void ShowTutorial(ChartNote note, Action closeCallback, Window owner)
		{
			if (GetInstance() == null)
			{
				SetInstance(new TutorialWindow());
			}
			GetInstance().SetTopic(note);
			if (GetInstance().IsLoaded)
			{
				GetInstance().ShowStoredTopicWhenReady();
			}
			// The callback and owner replace those from any earlier call, so only the most recent
			// caller's callback runs on close.
			GetInstance().SetOnClose(closeCallback);
			GetInstance().Owner = owner;
			GetInstance().ShowActivated = true;
			GetInstance().Show();
		}
	}

	internal sealed partial class DropboxFolderListView : DropboxCommandControlBase
	{
		/// <summary>
		/// The picker button passes the current path text to ShowFileDialog.
		/// </summary>
		public DropboxFolderListView(DropboxCommandListFolders command) : base(command)
		{
			InitializeComponent();
			pathInput.HideListOption();
			pathInput.ShowInputPicker(Morph.Global.GetImageSource(ResourceStrings.ResolveString(548614978)), ResourceStrings.ResolveString(548614936),
				path => ShowFileDialog(path, false, false));
		}

		/// <summary>
		/// Hides the base accessor with a typed cast, which holds because the constructor accepts
		/// only this command type.
		/// </summary>
		public new DropboxCommandListFolders GetCommand()
		{
			return (DropboxCommandListFolders)base.GetCommand();
		}

		/// <summary>
		/// Shows the command's values; the path is a clone, so edits stay off the command until
		/// Apply.
		/// </summary>
		public override void ShowProperties()
		{
			SetRemoteFolderPath(GetCommand().RemoteFolderPath.Clone());
			SetColumns(GetCommand().Columns);
		}

		/// <summary>
		/// The path is compared with Equals and the columns with order-sensitive SequenceEqual, so
		/// the same columns in a different order count as a change. Each difference adds an entry
		/// with the command's value before the edited one.
		/// </summary>
		public override void GetPropertyChanges(NamedItemCollection changes)
		{
			if (!GetRemoteFolderPath().Equals(GetCommand().RemoteFolderPath))
			{
				changes.AddItem(GetCommand(), ResourceStrings.ResolveString(548542528), GetCommand().RemoteFolderPath, GetRemoteFolderPath());
			}
			if (!Enumerable.SequenceEqual<FolderColumn>(GetCommand().Columns, GetColumns()))
			{
				changes.AddItem(GetCommand(), ResourceStrings.ResolveString(548613955), GetCommand().Columns, GetColumns());
			}
		}

		/// <summary>
		/// Writes both values without comparing them; the path assigned is the edited copy from the
		/// input.
		/// </summary>
		public override void Apply()
		{
			GetCommand().RemoteFolderPath = GetRemoteFolderPath();
			GetCommand().Columns = GetColumns();
		}

		/// <summary>
		/// Switches the path input's mode on whether a file browser is attached.
		/// </summary>
		public override void OnFileBrowserSet()
		{
			pathInput.SetInputDateMode(HasFileBrowser());
		}

		private TypifiedText GetRemoteFolderPath()
		{
			return pathInput.TypifiedText;
		}

		private void SetRemoteFolderPath(TypifiedText value)
		{
			pathInput.SetValueWithColumns(value, GetFirstInput());
		}

		/// <summary>
		/// Builds a new collection from the editor on each call, so GetPropertyChanges and Apply
		/// each read the editor's current state.
		/// </summary>
		private FolderColumnCollection GetColumns()
		{
			return columnsEditor.LoadEnumCollection<FolderColumn, FolderColumnCollection>();
		}

		private void SetColumns(FolderColumnCollection columns)
		{
			columnsEditor.AddUnselectedEnumValues<FolderColumn, FolderColumnCollection>(columns, null);
		}
	}
}
