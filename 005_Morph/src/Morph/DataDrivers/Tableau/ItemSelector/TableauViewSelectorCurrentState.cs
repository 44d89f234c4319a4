/*
 * Holds the project, workbook and view currently picked for a Tableau view. The constructor seeds
 * them from a catalog asset result and marks each present. UpdateProject, UpdateWorkbook and
 * UpdateView then either overwrite one of them from a REST DTO or only flag it missing when the
 * lookup gave null. The state objects are classes mutated in place, so a caller holding one sees
 * later updates, while the property setters swap in a whole new object.
 */
using Morph.CSContracts.Catalog.Results;
using Morph.DataDrivers.Tableau.RestApi.DTO;

namespace Morph.DataDrivers.Tableau.ItemSelector;

public class TableauViewSelectorCurrentState
{
    private ProjectState project;
    private WorkbookState workbook;
    private ViewState view;
    
    /// <summary>
    /// Every item starts as present whatever the asset result holds; no field of assetResult is
    /// checked for null or empty.
    /// </summary>
    public TableauViewSelectorCurrentState(TableauAssetResult assetResult)
    {
        Project = new ProjectState
            { Id = assetResult.ProjectId, Name = assetResult.ProjectName, IsMissing = false };
        Workbook = new WorkbookState
            { Id = assetResult.WorkbookId, Name = assetResult.WorkbookName, IsMissing = false };
        View = new ViewState
            { Id = assetResult.ViewId, Name = assetResult.ViewName, IsMissing = false };
    }

    public ProjectState Project
    {
        get => project;
        set => project = value;
    }

    public WorkbookState Workbook
    {
        get => workbook;
        set => workbook = value;
    }

    public ViewState View
    {
        get => view;
        set => view = value;
    }

    public void UpdateProject(Project? projectDto)
    {
        // A null DTO means the project was not found: IsMissing is set but the last Id and Name
        // stay readable. A found project overwrites both and clears the flag, so a project that
        // vanishes and then reappears ends up not missing.
        if (null == projectDto)
        {
            Project.IsMissing = true;
        }
        else
        {
            Project.Id = projectDto.Value.Id;
            Project.Name = projectDto.Value.Name;
            Project.IsMissing = false;
        }
    }

    public void UpdateWorkbook(Workbook? workbookDto)
    {
        if (null == workbookDto)
        {
            Workbook.IsMissing = true;
        }
        else
        {
            Workbook.Id = workbookDto.Value.Id;
            Workbook.Name = workbookDto.Value.Name;
            Workbook.IsMissing = false;
        }
    }

    public void UpdateView(View? viewDto)
    {
        if (null == viewDto)
        {
            View.IsMissing = true;
        }
        else
        {
            View.Id = viewDto.Value.Id;
            View.Name = viewDto.Value.Name;
            View.IsMissing = false;
        }
    }

    /// <summary>
    /// ProjectState, ViewState and WorkbookState share one shape: an id, a name and a missing flag,
    /// all unset until assigned.
    /// </summary>
    public class ProjectState
    {
        private string id;
        private string name;
        private bool isMissing;

        public ProjectState()
        {
        }

        public string Id
        {
            get => id;
            set => id = value;
        }

        public string Name
        {
            get => name;
            set => name = value;
        }

        public bool IsMissing
        {
            get => isMissing;
            set => isMissing = value;
        }
    }

    public class ViewState
    {
        private string id;
        private string name;
        private bool isMissing;

        public ViewState()
        {
        }

        public string Id
        {
            get => id;
            set => id = value;
        }

        public string Name
        {
            get => name;
            set => name = value;
        }

        public bool IsMissing
        {
            get => isMissing;
            set => isMissing = value;
        }
    }

    public class WorkbookState
    {
        private string id;
        private string name;
        private bool isMissing;

        public WorkbookState()
        {
        }

        public string Id
        {
            get => id;
            set => id = value;
        }

        public string Name
        {
            get => name;
            set => name = value;
        }

        public bool IsMissing
        {
            get => isMissing;
            set => isMissing = value;
        }
    }
}
