/*
 * Edits a file-uploads parameter through a FileUploadControl. Setting Parameter copies the
 * parameter's files into a new observable collection on the control and subscribes to its changes.
 * Each change writes the control's full file list back to the parameter as a new array and raises
 * OnChanged. Read-only mode locks the control and shrinks it.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Morph.CSContracts.Parameters;
using Views;

internal sealed class FileUploadsEditor : ParameterEditorBase2
{
	private readonly FileUploadControl attachmentDataConnector;

	public FileUploadsEditor()
	{
		this.attachmentDataConnector = new FileUploadControl()
		{
			Height = 112,
		};

		this.BuildLayout(true, this.attachmentDataConnector);
	}

	private FileUploadsParameter? GetFileUploadsParameter()
	{
		return this.Parameter as FileUploadsParameter;
	}

	public override bool Validate(Action? validFailed = null)
	{
		return this.attachmentDataConnector.ValidateFiles(validFailed);
	}

	public override ParameterBase Parameter
	{
		get => base.Parameter;
		set
		{
			base.Parameter = value;

			// Other parameter types are stored in the base but leave the control and Value
			// unchanged.
			if (base.Parameter is FileUploadsParameter fileUploadsParameter)
			{
				this.Value = base.Parameter.Value;

				this.attachmentDataConnector.SetParameter(fileUploadsParameter);
				// The control edits a copy, so the parameter's files change only through the
				// handler below.
				this.attachmentDataConnector.SetFiles(new ObservableCollection<UploadedFileInfo>(fileUploadsParameter.Files));

				this.attachmentDataConnector.GetFiles().CollectionChanged += this.FileInfos_CollectionChanged!;
			}
		}
	}

	public override bool IsReadOnly
	{
		get => this.attachmentDataConnector.IsLocked();
		set
		{
			this.attachmentDataConnector.SetLocked(value);
			// Locked mode uses 78 instead of 112.
			this.attachmentDataConnector.Height = value ? 78 : 112;
		}
	}

	public bool HasUploadedFiles()
	{
		return this.attachmentDataConnector.GetShowsHint();
	}

	public void SetFilesEnabled(bool value)
	{
		this.attachmentDataConnector.SetShowsHint(value);
	}

	private void FileInfos_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
	{
		// The null-forgiving cast holds because this handler is subscribed only after Parameter
		// was set to a FileUploadsParameter.
		this.GetFileUploadsParameter()!.Files = new ReadOnlyArrayWrapper<UploadedFileInfo>(
			System.Linq.Enumerable.ToArray(
			this.attachmentDataConnector.GetFiles()));

		this.OnChanged(e);
	}
}
