/*
 * Edits a command that downloads a Tableau workbook view to a file: project, workbook and view,
 * output path, file-exists choice, filters, and page orientation and size. ShowProperties copies
 * the command's values into the child controls, GetPropertyChanges reports each field whose
 * control value differs from the command as an old/new pair, and Apply writes every control value
 * back. Until Apply runs, edits live only in the controls. Changes in the filter and view pickers
 * are forwarded to changeCallback, and a later data connector is handed to the view picker, which
 * then refreshes.
 */
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.DataConnectors;
using Serilog;
using System.Linq;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Views;

namespace Morph.Commands;

internal partial class TableauCommandDownloadWorkbookViewControl : PropertiesControlBase
{
    public TableauCommandDownloadWorkbookViewControl(TableauCommandDownloadWorkbookView command) : base(command)
    {
        InitializeComponent();
        // The file-exists selector is filled here, before ShowProperties sets its index, because
        // the FileExistsOption property reads and writes it by position.
        rsFileExistsOption.SetEnumOptionsExcept<FileExistsOptionWithRename>(null);
    }

    public TableauCommandDownloadWorkbookView CastedCommand => (TableauCommandDownloadWorkbookView)GetCommand();

    private void control_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
        // The null-conditional chain passes null for project, module and input when the command
        // has no action yet.
        ctlFileName.ShowOpenButton("morph|Tableau\\Tableau Workbook", CastedCommand?.Action?.Project, CastedCommand?.Action?.Module, CastedCommand?.Action?.FirstInput, null);
    }

    public override async void ShowProperties()
    {
        // Cloning keeps edits in the path control from changing the command's FileName before
        // Apply; the Filters clone below does the same.
        this.FileName = CastedCommand.FileName.Clone();
        this.FileExistsOption = CastedCommand.FileExistsOption;
        ctlFilters.MetaDataset = ((TableauCommandBase)CastedCommand)?.Action.FirstInput;
        this.Filters = CastedCommand.Filters.Clone();
        this.PageOrientation = CastedCommand.PageOrientation;
        this.PageSize = CastedCommand.PageSize;

        // The stored names and ids are packed into one asset so the view picker starts on the
        // command's current selection.
        var asset = new TableauAssetResult
        {
            ProjectName = CastedCommand.ProjectName,
            ProjectId = CastedCommand.ProjectId,
            WorkbookName = CastedCommand.WorkbookName,
            WorkbookId = CastedCommand.WorkbookId,
            ViewName = CastedCommand.ViewName,
            ViewId = CastedCommand.ViewId
        };

        ctlView.SetAsset(asset);
        // Because the method is async void, the caller returns before this refresh finishes.
        await ctlView.RefreshAsync();
    }

    private TypifiedPath FileName
    {
        get => ctlFileName.TypifiedPath;
        // Besides the path, the action's first input is passed, which is null when the command has
        // no action.
        set => ctlFileName.SetTypifiedPathWithColumnNames(value, CastedCommand?.Action?.FirstInput);
    }

    private FileExistsOptionWithRename FileExistsOption
    {
        // The index is cast straight to the enum, so the entries must follow the enum's numeric
        // order from zero; the member with value 2 is the third entry.
        get => (FileExistsOptionWithRename)rsFileExistsOption.SelectedIndex;
        set => rsFileExistsOption.SelectedIndex = (int)value;
    }

    private TableauFilterCollection Filters
    {
        get => ctlFilters.Items;
        set => ctlFilters.Items = value;
    }

    private PageOrientation PageOrientation
    {
        get => cboPageOrientation.SelectedEnumValue<PageOrientation>();
        set => cboPageOrientation.Initialize(value);
    }

    private PageSize PageSize
    {
        get => cboPageSize.SelectedEnumValue<PageSize>();
        set => cboPageSize.Initialize(value);
    }

    private void ctlFilters_PropertyChanged(object sender, System.EventArgs e)
    {
        // Both picker events go to changeCallback unchanged; nothing happens when no callback is
        // set.
        changeCallback?.Invoke(e);
    }

    private void ctlView_PropertyChanged(object sender, System.EventArgs e)
    {
        changeCallback?.Invoke(e);
    }

    public override void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
        // Each field is recorded with its old and new value only when they differ, so an untouched
        // form adds nothing.
        if (ctlView.GetProjectName() != CastedCommand.ProjectName)
        {
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.ProjectName), CastedCommand.ProjectName, ctlView.GetProjectName());
        }

        if (ctlView.GetProjectId() != CastedCommand.ProjectId)
        {
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.ProjectId), CastedCommand.ProjectId, ctlView.GetProjectId());
        }

        if (ctlView.GetWorkbookName() != CastedCommand.WorkbookName)
        {
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.WorkbookName), CastedCommand.WorkbookName, ctlView.GetWorkbookName());
        }

        if (ctlView.GetWorkbookId() != CastedCommand.WorkbookId)
        {
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.WorkbookId), CastedCommand.WorkbookId, ctlView.GetWorkbookId());
        }

        if (ctlView.GetViewName() != CastedCommand.ViewName)
        {
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.ViewName), CastedCommand.ViewName, ctlView.GetViewName());
        }

        if (ctlView.GetViewId() != CastedCommand.ViewId)
        {
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.ViewId), CastedCommand.ViewId, ctlView.GetViewId());
        }

        // Equals is used here because the shown value is a clone of the command's path.
        if (!this.FileName.Equals(CastedCommand.FileName))
        {
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.FileName), CastedCommand.FileName, this.FileName);
        }

        if (this.FileExistsOption != CastedCommand.FileExistsOption)
        {
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.FileExistsOption), CastedCommand.FileExistsOption, this.FileExistsOption);
        }

        // Filters are compared item by item with TableauFilterComparer; a null collection skips
        // the check, and this entry uses the AddItem overload without the command argument.
        if (this.Filters != null && !this.Filters.SequenceEqual(CastedCommand.Filters, new TableauFilterComparer()))
        {
            propertyChanges.AddItem(nameof(CastedCommand.Filters), CastedCommand.Filters, this.Filters);
        }

        if (this.PageOrientation != CastedCommand.PageOrientation)
        {
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.PageOrientation), CastedCommand.PageOrientation, this.PageOrientation);
        }

        if (this.PageSize != CastedCommand.PageSize)
        {
            propertyChanges.AddItem(CastedCommand, nameof(CastedCommand.PageSize), CastedCommand.PageSize, this.PageSize);
        }

    }


    public override void Apply()
    {
        // Every value is copied back whether or not it changed; Filters hands the filter control's
        // own collection to the command.
        CastedCommand.ProjectName = ctlView.GetProjectName();
        CastedCommand.ProjectId = ctlView.GetProjectId();
        CastedCommand.WorkbookName = ctlView.GetWorkbookName();
        CastedCommand.WorkbookId = ctlView.GetWorkbookId();
        CastedCommand.ViewName = ctlView.GetViewName();
        CastedCommand.ViewId = ctlView.GetViewId();
        CastedCommand.FileName = this.FileName;
        CastedCommand.FileExistsOption = this.FileExistsOption;
        CastedCommand.Filters = this.Filters;
        CastedCommand.PageOrientation = this.PageOrientation;
        CastedCommand.PageSize = this.PageSize;
    }

    public override void Dispose()
    {
        // Only the view picker's pending work is cancelled; nothing else is released here.
        ctlView.CancelPending();
      }

    public override async void SetDataConnector(
        TableauDataConnectorBase dataConnector,
        bool hasError)
    {
        // The base class gets the connector first, then the view picker gets it and is refreshed
        // against it.
        base.SetDataConnector(dataConnector, hasError);
        ctlView.SetDataConnectorAsync(dataConnector, hasError);
        await ctlView.RefreshAsync();
    }
}
