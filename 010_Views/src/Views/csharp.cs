/*
 * Defines WPF pieces for editing commands: a padded text label whose background switches between a
 * stored brush and transparent, and editor panels for zip, issue-update, Azure blob upload and
 * Salesforce delete commands, plus a picker that reports clicked items by Guid. The panels follow
 * one call order: ShowProperties loads the command's values into the input controls, passing
 * clones of the path values. GetPropertyChanges then records each property whose control value
 * differs from the command, with its old and new value. Apply writes the control values back to
 * the command.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.Properties;
using DataGridColumn = Morph.Controls.DataGrid.DataGridColumn;

namespace Views
{
	/// <summary>
	/// Shows a text label inside a border and keeps the highlight brush separate from Background,
	/// so highlighting can be toggled without losing the brush.
	/// </summary>
	sealed class HighlightLabel : Border
	{
		private readonly EllipsisTextBlock label;
		private System.Windows.Media.Brush highlightBrush; // background brush
		private bool isHighlighted;

		public HighlightLabel()
		{
			// The label gets a 5-unit margin, stretches horizontally and is centred vertically.
			label = ControlFactory.CreateTextLabel(string.Empty, new Thickness(5), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, true, false, null);
			Child = label;
		}

		public string Text
		{
			get { return label.Text; }
			set
			{
				label.Text = value;
			}
		}

		public FontWeight FontWeight
		{
			get { return label.FontWeight; }
			set
			{
				label.FontWeight = value;
			}
		}

		public Brush GetHighlightBrush()
		{
			return highlightBrush;
		}

		/// <summary>
		/// A new brush replaces Background at once only while the label is highlighted; otherwise
		/// it is shown the next time IsHighlighted is set to true.
		/// </summary>
		public void SetHighlightBrush(Brush b)
		{
			highlightBrush = b;
			if (IsHighlighted)
			{
				Background = highlightBrush;
			}
		}

		public bool IsHighlighted
		{
			get { return isHighlighted; }
			set
			{
				isHighlighted = value;
				// Turning the highlight off sets Transparent rather than clearing Background.
				// Turning it on before any brush is set makes Background null.
				Background = isHighlighted ? highlightBrush : Brushes.Transparent;
			}
		}
	}

	sealed partial class ZipFileCommandEditor : PropertiesPanelBase
	{
		public ZipFileCommandEditor(FileCommandZipFile b)
			: base(b)
		{
			InitializeComponent();
		}

		public new FileCommandZipFile GetCommand()
		{
			return (FileCommandZipFile)base.GetCommand();
		}

		public override void ShowProperties()
		{
			SetFilePath(GetCommand().FilePath.Clone());
			SetArchivePath(GetCommand().ArchivePath.Clone());
		}

		/// <summary>
		/// Adds an entry only when a path's Equals reports a difference. Each entry holds the
		/// command, the property name, the current command value and the edited value.
		/// </summary>
		public override void GetPropertyChanges(NamedItemCollection b)
		{
			if (!GetFilePath().Equals(GetCommand().FilePath))
				b.AddItem(GetCommand(), "FilePath", GetCommand().FilePath, GetFilePath());
			if (!GetArchivePath().Equals(GetCommand().ArchivePath))
				b.AddItem(GetCommand(), "ArchivePath", GetCommand().ArchivePath, GetArchivePath());
		}

		public override void Apply()
		{
			GetCommand().FilePath = GetFilePath();
			GetCommand().ArchivePath = GetArchivePath();
		}

		private TypifiedPath GetFilePath()
		{
			return filePathBox.TypifiedPath;
		}

		private void SetFilePath(TypifiedPath b)
		{
			// The action's first input is passed along with the path, and the archive path box
			// gets the same input.
			filePathBox.SetTypifiedPathWithColumnNames(b, GetFirstInput());
		}

		private TypifiedPath GetArchivePath()
		{
			return archivePathBox.TypifiedPath;
		}

		private void SetArchivePath(TypifiedPath b)
		{
			archivePathBox.SetTypifiedPathWithColumnNames(b, GetFirstInput());
		}
	}

	sealed partial class IssueUpdateCommandEditor : CommandControlBase
	{
		public IssueUpdateCommandEditor(IssueCommandUpdateIssue b)
			: base(b)
		{
			InitializeComponent();
		}

		public new IssueCommandUpdateIssue GetCommand()
		{
			return (IssueCommandUpdateIssue)base.GetCommand();
		}

		/// <summary>
		/// BuildEditor only calls ReleaseEditor, which is empty, and ApplyParameter, ResetEditor
		/// and OnAttached do nothing, so this editor leaves the command unchanged.
		/// </summary>
		public override void BuildEditor()
		{
			ReleaseEditor();
		}

		public override void ApplyParameter(NamedItemCollection b)
		{
		}

		public override void ResetEditor()
		{
		}

		public override void OnAttached()
		{
		}

		public override void ReleaseEditor()
		{
		}
	}

	sealed partial class AzureBlobUploadEditor : BlobCommandEditorBase
	{
		public AzureBlobUploadEditor(AzureBlobStorageCommandUploadFile b)
			: base(b)
		{
			InitializeComponent();
			// The remote folder editor offers no list option, only an async picker that calls
			// PickFolderAsync with a string and awaits the returned string.
			remoteFolderEditor.HideListOption();
			remoteFolderEditor.ShowAsyncInputPicker(Global.GetImageSource("web24.png"), Res.FileCommandOpenFieldHelper, new Func<string, Task<string>>(PickFolderAsync));
			// Passing null excludes no option, so every FileExistsOption value fills the box in
			// order. That order is what lets SelectedIndex map straight to the enum value.
			fileExistsOptionBox.SetEnumOptionsExcept<FileExistsOption>(null);
		}

		public new AzureBlobStorageCommandUploadFile GetCommand()
		{
			return (AzureBlobStorageCommandUploadFile)base.GetCommand();
		}

		public override void ShowProperties()
		{
			SetLocalFilePath(GetCommand().LocalFilePath.Clone());
			SetRemoteFolderPath(GetCommand().RemoteFolderPath.Clone());
			SetFileExistsOption(GetCommand().FileExistsOption);

			// Runs after the values are loaded so the remote folder editor's input mode matches
			// HasFileBrowser from the start.
			OnFileBrowserChanged();
		}

		public override void GetPropertyChanges(NamedItemCollection b)
		{
			if (!GetLocalFilePath().Equals(GetCommand().LocalFilePath))
				b.AddItem(GetCommand(), "LocalFilePath", GetCommand().LocalFilePath, GetLocalFilePath());
			if (!GetRemoteFolderPath().Equals(GetCommand().RemoteFolderPath))
				b.AddItem(GetCommand(), "RemoteFolderPath", GetCommand().RemoteFolderPath, GetRemoteFolderPath());
			if (GetFileExistsOption() != GetCommand().FileExistsOption)
				b.AddItem(GetCommand(), "FileExistsOption", GetCommand().FileExistsOption, GetFileExistsOption());
		}

		public override void Apply()
		{
			GetCommand().LocalFilePath = GetLocalFilePath();
			GetCommand().RemoteFolderPath = GetRemoteFolderPath();
			GetCommand().FileExistsOption = GetFileExistsOption();
		}

		public override void OnFileBrowserChanged()
		{
			remoteFolderEditor.SetInputDateMode(HasFileBrowser());
		}

		private TypifiedPath GetLocalFilePath()
		{
			return localFilePathBox.TypifiedPath;
		}

		private void SetLocalFilePath(TypifiedPath b)
		{
			localFilePathBox.SetTypifiedPathWithColumnNames(b, GetFirstInput());
		}

		private TypifiedText GetRemoteFolderPath()
		{
			return remoteFolderEditor.TypifiedText;
		}

		private void SetRemoteFolderPath(TypifiedText b)
		{
			remoteFolderEditor.SetValueWithColumns(b, GetFirstInput());
		}

		private FileExistsOption GetFileExistsOption()
		{
			// The index is cast straight to the enum: index 2 becomes the FileExistsOption member
			// whose value is 2. With nothing selected, the index is -1 and the result is no
			// defined member.
			return (FileExistsOption)fileExistsOptionBox.SelectedIndex;
		}

		private void SetFileExistsOption(FileExistsOption b)
		{
			fileExistsOptionBox.SelectedIndex = (int)b;
		}
	}

	sealed partial class ObjectPickerControl : UserControl
	{
		private ObjectEventHandler<Guid> objectSelected;

		public ObjectPickerControl()
		{
			InitializeComponent();
		}

		private void OnItemClick(object sender, RoutedEventArgs e)
		{
			// Every clickable item must carry a boxed Guid in its Tag. A null Tag throws
			// NullReferenceException when it is unboxed, and any other type throws
			// InvalidCastException.
			Guid id = (Guid)((FrameworkElement)sender).Tag;
			RaiseObjectSelected(new ObjectEventArgs<Guid>(id));
		}

		public string GetText()
		{
			return textBox.Text;
		}

		public void SetText(string b)
		{
			// A null or empty value shows a resource title instead. GetText then returns that
			// title, not the empty string that was passed in.
			textBox.Text = string.IsNullOrEmpty(b) ? Res.AddDatasetTableSelectionPageTitle : b;
		}

		public IEnumerable GetItemsSource()
		{
			return itemsList.ItemsSource;
		}

		public void SetItemsSource(IEnumerable b)
		{
			itemsList.ItemsSource = b;
		}

		public void AddSelectedHandler(ObjectEventHandler<Guid> b)
		{
			objectSelected += b;
		}

		public void RemoveSelectedHandler(ObjectEventHandler<Guid> b)
		{
			objectSelected -= b;
		}

		protected void RaiseObjectSelected(ObjectEventArgs<Guid> b)
		{
			// With no handlers attached, the null-conditional call raises nothing.
			objectSelected?.Invoke(this, b);
		}
	}

	sealed partial class SalesforceDeleteCommandEditor : SalesforceCommandControl
	{
		public SalesforceDeleteCommandEditor(SalesforceCommandBase b)
			: base(b)
		{
			InitializeComponent();
			// Every SalesforceDeleteErrorHandlingOption value is listed in enum order, which
			// GetErrorHandlingOption and SetErrorHandlingOption rely on when they cast the index.
			errorHandlingComboBox.SetEnumOptionsExcept<SalesforceDeleteErrorHandlingOption>(null);
		}

		public new SalesforceCommandDelete GetCommand()
		{
			return (SalesforceCommandDelete)base.GetCommand();
		}

		public override void ShowProperties()
		{
			// The command's current RecordIdsColumnName is passed both to the column-name lookup
			// on the action's first input and as the value to select.
			recordIdsComboBox.LoadItemsFromStrings(MetaDataset.GetKnownColumnNames(Action.FirstInput, GetCommand().RecordIdsColumnName), GetCommand().RecordIdsColumnName, false);
			SetErrorHandlingOption(GetCommand().ErrorHandlingOption);
		}

		public override void GetPropertyChanges(NamedItemCollection b)
		{
			// The != operator on strings compares by value, so only a different column name, or a
			// change to or from null, is recorded.
			if (GetRecordIdsColumnName() != GetCommand().RecordIdsColumnName)
				b.AddItem(GetCommand(), "RecordIdsColumnName", GetCommand().RecordIdsColumnName, GetRecordIdsColumnName());
			if (GetErrorHandlingOption() != GetCommand().ErrorHandlingOption)
				b.AddItem(GetCommand(), "ErrorHandlingOption", GetCommand().ErrorHandlingOption, GetErrorHandlingOption());
		}

		public override void Apply()
		{
			GetCommand().RecordIdsColumnName = GetRecordIdsColumnName();
			GetCommand().ErrorHandlingOption = GetErrorHandlingOption();
		}

		private string GetRecordIdsColumnName()
		{
			return recordIdsComboBox.SelectedValue;
		}

		private SalesforceDeleteErrorHandlingOption GetErrorHandlingOption()
		{
			return (SalesforceDeleteErrorHandlingOption)errorHandlingComboBox.SelectedIndex;
		}

		private void SetErrorHandlingOption(SalesforceDeleteErrorHandlingOption b)
		{
			errorHandlingComboBox.SelectedIndex = (int)b;
		}
	}
}
