/*
 * Editor control for a SharePoint list-files command that edits the remote folder path and the set
 * of file columns to list. LoadInputs copies the command's values into the controls and refreshes
 * their state. AddInputsChanges records each field whose control value differs from the command's
 * value, and SaveInputs writes both values back. SaveAllControlsBoundToHandler blocks saving when
 * the column selection fails validation.
 */
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using System.Linq;

namespace Views
{
	partial class ListFilesControl : CommandEditorBase
	{
		public ListFilesControl(Morph.CSContracts.Commands.SharePointCommandListFiles cm)
			: base(cm)
		{
			InitializeComponent();
			sourcePathBox.SelectParameterLabel();
			sourcePathBox.SetAdornment(AppServices.LoadImage(ResourceStrings.Lookup(1419665111)), ResourceStrings.Lookup(1419665319), v => ResolveParameterText(v, false, false));
		}
		public Morph.CSContracts.Commands.SharePointCommandListFiles SharePointCommandListFiles()
		{
			return (Morph.CSContracts.Commands.SharePointCommandListFiles)Command();
		}

		public override void LoadInputs()
		{
			// The box receives a clone of the command's path rather than the command's own object.
			// This keeps the later comparison in AddInputsChanges against the command's unedited
			// value.
			setSourceInternal(SharePointCommandListFiles().RemoteFolderPath.Clone());
			fileColumnCollectionBox.SetCheckedItems<FileColumn, FileColumnCollection>(SharePointCommandListFiles().Columns, new FileColumn[] { FileColumn.FileName, FileColumn.FilePath });
			RefreshState();
		}
		public override void AddInputsChanges(ChangeRecorder cs)
		{
			if (!getSourceInternal().Equals(SharePointCommandListFiles().RemoteFolderPath))
			{
				// Each recorded change carries the command, a caption, the old value and the new
				// value.
				cs.AddChange<TypifiedText>(SharePointCommandListFiles(), Localization.TextCap(Strings.ID_SharepointSiteURL), SharePointCommandListFiles().RemoteFolderPath, getSourceInternal());
			}
			// SequenceEqual is order-sensitive. Columns FileName, FilePath versus FilePath,
			// FileName count as a change even though the set is the same.
			if (!SharePointCommandListFiles().Columns.SequenceEqual(getColumnsInternal()))
			{
				cs.AddChange<FileColumnCollection>(SharePointCommandListFiles(), Localization.TextCap(Strings.ID_SelectedFileColumns), SharePointCommandListFiles().Columns, getColumnsInternal());
			}
		}
		public override void SaveInputs()
		{
			SharePointCommandListFiles().RemoteFolderPath = getSourceInternal();
			SharePointCommandListFiles().Columns = getColumnsInternal();
		}
		public override bool SaveAllControlsBoundToHandler()
		{
			if (!fileColumnCollectionBox.Validate(ResourceStrings.Lookup(1419661540)))
			{
				return false;
			}
			return true;
		}
		public override void RefreshState()
		{
			// The path box is editable only while editing is enabled for this editor.
			sourcePathBox.SetTextBoxState(IsEditingEnabled());
		}

		private TypifiedText getSourceInternal()
		{
			return sourcePathBox.TypifiedText;
		}
		private void setSourceInternal(TypifiedText v)
		{
			sourcePathBox.TypifiedText = v;
		}	
		private FileColumnCollection getColumnsInternal()
		{
			return fileColumnCollectionBox.FromDescriptions<FileColumn, FileColumnCollection>();
		}
	}
}
