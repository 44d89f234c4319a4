using Morph.Server.Dto.V1.Spaces;

namespace Morph.Server.Dto.Catalog;

/// <summary>
/// The catalog of a space as the web console shows it: the state of the feature, the item types the caller may create
/// (by their names) and what the caller may do in each area.
/// </summary>
public class CatalogEnvironmentDto
{
    public CatalogEnvironmentDto(SpaceFeatureStateDto featureState, string[] creationAllowed, UserPermissionsDto userPermissions)
    {
        FeatureState = featureState;
        CreationAllowed = creationAllowed;
        UserPermissions = userPermissions;
    }

    public SpaceFeatureStateDto FeatureState { get; }
    public string[] CreationAllowed { get; }
    public UserPermissionsDto UserPermissions { get; }
}

public class UserPermissionsDto
{
    public IssuePermissionsDto Issues { get; set; }
    public BoardPermissionsDto Boards { get; set; }
    public DatasetPermissionsDto Datasets { get; set; }
    public AssetsPermissionsDto Assets { get; set; }
    public QuerybooksPermissionsDto Querybooks { get; set; }
    public ConnectorsPermissionsDto Connectors { get; set; }
}

public class IssuePermissionsDto
{
    public bool CanArchive { get; set; }
    public bool CanCreate { get; set; }
    public bool CanDelete { get; set; }
    public bool CanModify { get; set; }
    public bool CanForward { get; set; }
    public bool CanRestore { get; set; }
    public bool CanSnooze { get; set; }
}

public class BoardPermissionsDto
{
    public bool CanCreate { get; set; }
    public bool CanDelete { get; set; }
    public bool CanEdit { get; set; }
    public bool CanView { get; set; }
}

public class DatasetPermissionsDto
{
    public bool CanDownloadInAnalysisView { get; set; }
}

public class AssetsPermissionsDto
{
    public bool CanView { get; set; }
}
