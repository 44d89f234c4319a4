/*
 * Wraps one storage location for the file manager view. The constructor builds a FileDropPanel
 * bound to the location, a FileItemView bound back to this item, and the location's icon.
 * ApplyCapabilities turns a capability set into per-operation flags and marks the item
 * initialized; until it runs, every flag reads false. The Can/Has/Is predicates combine those
 * flags with the location type and the selection state of the panel's LocationBrowser. The
 * navigation, selection and listing methods forward directly to that same browser, so every one of
 * them shares the panel created at construction.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Morph.CSContracts.Capabilities;
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Locations;
using Morph.FileManager;
using Views;

internal sealed class LocationItem
{
    /// <summary>
    /// Assigned only in the constructor through the private setter, so the location never changes
    /// for the life of the item.
    /// </summary>
    private ILocation _location;
    /// <summary>
    /// Created once in the constructor and never replaced; its locationBrowser backs every
    /// selection and navigation call below.
    /// </summary>
    private FileDropPanel _locationModel;
    private FileItemView _locationActions;
    private bool _isSelected;
    private System.Windows.Media.ImageSource _image;
    /// <summary>
    /// Stays false until ApplyCapabilities has written every flag.
    /// </summary>
    private bool _isInitialized;

    /// <summary>
    /// These flags default to false and are written only by ApplyCapabilities through the private
    /// setters, so they all read false before that call.
    /// </summary>
    private bool _isBrowseAllowed;
    private bool _isWriteAllowed;
    private bool _isDeleteAllowed;
    private bool _isRenameAllowed;
    private bool _isCreateAllowed;
    private bool _isCopyAllowed;
    private bool _isMoveAllowed;
    private bool _isUploadAllowed;
    private bool _isDownloadAllowed;
    private bool _isShareAllowed;
    private bool _isEditAllowed;
    private bool _isLinkAllowed;
    private bool _isCompressAllowed;
    private bool _isExtractAllowed;
    private bool _isPreviewAllowed;
    private bool _isSyncAllowed;
    private bool _isPropertiesAllowed;
    private bool _isRefreshAllowed;

    public LocationItem(ILocation location)
    {
        // Location must be assigned first, because both the panel initializer and the icon lookup
        // read it.
        Location = location;
        SetLocationModel(new FileDropPanel() { Location = Location });
        SetLocationActions(new FileItemView());

        Image = ActionIcons.GetLocationIcon(Location.LocationType);
        // Binding runs last, so the view receives an item whose panel, actions and Image are
        // already set.
        GetLocationActions().Bind(this);
    }

    public ILocation Location
    {
        get => _location;
        private set => _location = value;
    }

    public FileDropPanel GetLocationModel()
    {
        return _locationModel;
    }

    private void SetLocationModel(FileDropPanel locationModel)
    {
        _locationModel = locationModel;
    }

    public FileItemView GetLocationActions()
    {
        return _locationActions;
    }

    private void SetLocationActions(FileItemView locationActions)
    {
        _locationActions = locationActions;
    }

    public bool IsSelected
    {
        get => _isSelected;
        set => _isSelected = value;
    }

    public System.Windows.Media.ImageSource Image
    {
        get => _image;
        set => _image = value;
    }

    public bool IsInitialized()
    {
        return _isInitialized;
    }

    private void SetIsInitialized(bool isInitialized)
    {
        _isInitialized = isInitialized;
    }

    public void ApplyCapabilities(ISet<FileManagerCapability> capabilities)
    {
        // Each flag is true when any element's CapabilityCode matches, so duplicates and unrelated
        // codes change nothing. An empty set leaves every flag false, and a null set throws from
        // Any. For example, {DeleteFile, ZipFiles} sets only delete and compress.
        SetBrowseAllowed(capabilities.Any(c => c.CapabilityCode == FileManagerKnownCapability.CanNavigateDirectoryStructure));
        // FileManagerKnownCapability holds no code for write, share, edit, link, preview, sync,
        // properties or refresh: no capability set carries one, so these stay false.
        SetWriteAllowed(false);
        SetDeleteAllowed(capabilities.Any(c => c.CapabilityCode == FileManagerKnownCapability.DeleteFile));
        SetRenameAllowed(capabilities.Any(c => c.CapabilityCode == FileManagerKnownCapability.RenameFile));
        SetCreateAllowed(capabilities.Any(c => c.CapabilityCode == FileManagerKnownCapability.CreateFolder));
        SetCopyAllowed(capabilities.Any(c => c.CapabilityCode == FileManagerKnownCapability.CopyFolder));
        SetMoveAllowed(capabilities.Any(c => c.CapabilityCode == FileManagerKnownCapability.MoveFile));
        SetUploadAllowed(capabilities.Any(c => c.CapabilityCode == FileManagerKnownCapability.UploadFile));
        SetDownloadAllowed(capabilities.Any(c => c.CapabilityCode == FileManagerKnownCapability.DownloadFiles));
        SetShareAllowed(false);
        SetEditAllowed(false);
        SetLinkAllowed(false);
        SetCompressAllowed(capabilities.Any(c => c.CapabilityCode == FileManagerKnownCapability.ZipFiles));
        SetExtractAllowed(capabilities.Any(c => c.CapabilityCode == FileManagerKnownCapability.UnzipFile));
        SetPreviewAllowed(false);
        SetSyncAllowed(false);
        SetPropertiesAllowed(false);
        SetRefreshAllowed(false);
        // Set after all flags are written, so IsInitialized turns true only once the whole set has
        // been applied.
        SetIsInitialized(true);
    }

    public bool IsBrowseAllowed()
    {
        return _isBrowseAllowed;
    }

    private void SetBrowseAllowed(bool isBrowseAllowed)
    {
        _isBrowseAllowed = isBrowseAllowed;
    }

    public bool IsWriteAllowed()
    {
        return _isWriteAllowed;
    }

    private void SetWriteAllowed(bool isWriteAllowed)
    {
        _isWriteAllowed = isWriteAllowed;
    }

    public bool IsDeleteAllowed()
    {
        return _isDeleteAllowed;
    }

    private void SetDeleteAllowed(bool isDeleteAllowed)
    {
        _isDeleteAllowed = isDeleteAllowed;
    }

    public bool IsRenameAllowed()
    {
        return _isRenameAllowed;
    }

    private void SetRenameAllowed(bool isRenameAllowed)
    {
        _isRenameAllowed = isRenameAllowed;
    }

    public bool IsCreateAllowed()
    {
        return _isCreateAllowed;
    }

    private void SetCreateAllowed(bool isCreateAllowed)
    {
        _isCreateAllowed = isCreateAllowed;
    }

    public bool IsCopyAllowed()
    {
        return _isCopyAllowed;
    }

    private void SetCopyAllowed(bool isCopyAllowed)
    {
        _isCopyAllowed = isCopyAllowed;
    }

    public bool IsMoveAllowed()
    {
        return _isMoveAllowed;
    }

    private void SetMoveAllowed(bool isMoveAllowed)
    {
        _isMoveAllowed = isMoveAllowed;
    }

    public bool IsUploadAllowed()
    {
        return _isUploadAllowed;
    }

    private void SetUploadAllowed(bool isUploadAllowed)
    {
        _isUploadAllowed = isUploadAllowed;
    }

    public bool IsDownloadAllowed()
    {
        return _isDownloadAllowed;
    }

    private void SetDownloadAllowed(bool isDownloadAllowed)
    {
        _isDownloadAllowed = isDownloadAllowed;
    }

    public bool IsShareAllowed()
    {
        return _isShareAllowed;
    }

    private void SetShareAllowed(bool isShareAllowed)
    {
        _isShareAllowed = isShareAllowed;
    }

    public bool IsEditAllowed()
    {
        return _isEditAllowed;
    }

    private void SetEditAllowed(bool isEditAllowed)
    {
        _isEditAllowed = isEditAllowed;
    }

    public bool IsLinkAllowed()
    {
        return _isLinkAllowed;
    }

    private void SetLinkAllowed(bool isLinkAllowed)
    {
        _isLinkAllowed = isLinkAllowed;
    }

    public bool IsCompressAllowed()
    {
        return _isCompressAllowed;
    }

    private void SetCompressAllowed(bool isCompressAllowed)
    {
        _isCompressAllowed = isCompressAllowed;
    }

    /// <summary>
    /// Plain OR of two flags with no selection check; with only DeleteFile granted this is true
    /// whatever is selected.
    /// </summary>
    public bool CanDeleteOrUpload()
    {
        return (IsDeleteAllowed() || IsUploadAllowed());
    }

    public bool CanRenameOrDownload()
    {
        return (IsRenameAllowed() || IsDownloadAllowed());
    }

    public bool IsExtractAllowed()
    {
        return _isExtractAllowed;
    }

    private void SetExtractAllowed(bool isExtractAllowed)
    {
        _isExtractAllowed = isExtractAllowed;
    }

    public bool IsPreviewAllowed()
    {
        return _isPreviewAllowed;
    }

    private void SetPreviewAllowed(bool isPreviewAllowed)
    {
        _isPreviewAllowed = isPreviewAllowed;
    }

    public bool IsSyncAllowed()
    {
        return _isSyncAllowed;
    }

    private void SetSyncAllowed(bool isSyncAllowed)
    {
        _isSyncAllowed = isSyncAllowed;
    }

    public bool IsPropertiesAllowed()
    {
        return _isPropertiesAllowed;
    }

    private void SetPropertiesAllowed(bool isPropertiesAllowed)
    {
        _isPropertiesAllowed = isPropertiesAllowed;
    }

    public bool IsRefreshAllowed()
    {
        return _isRefreshAllowed;
    }

    private void SetRefreshAllowed(bool isRefreshAllowed)
    {
        _isRefreshAllowed = isRefreshAllowed;
    }

    public bool CanDeleteItem()
    {
        // Each flag is paired with its own selection test. With delete and upload both granted and
        // one folder selected, the first clause fails and the second holds, so the result is true.
        return (IsDeleteAllowed() && GetListingState().IsSingleFileSelected()) ||
               (IsUploadAllowed() && GetListingState().IsSingleFolderSelected());
    }

    public bool CanCreateOrShare()
    {
        // Create needs the browser to report no folder selected; share needs exactly one folder
        // selected.
        return (IsCreateAllowed() && GetListingState().HasNoFolderSelected()) ||
               (IsShareAllowed() && GetListingState().IsSingleFolderSelected());
    }

    public bool CanRenameOrDownloadItem()
    {
        // Same pairing as CanCreateOrShare, using the rename and download flags.
        return (IsRenameAllowed() && GetListingState().HasNoFolderSelected()) ||
               (IsDownloadAllowed() && GetListingState().IsSingleFolderSelected());
    }

    public bool CanWriteSelectedItem()
    {
        return IsWriteAllowed() && GetListingState().HasNoFolderSelected();
    }

    public bool CanWriteSelectedFolder()
    {
        return IsWriteAllowed() && GetListingState().IsSingleFolderSelected();
    }

    /// <summary>
    /// IsNotLocalType and IsNonLocalType both just negate IsLocalType, and HasLocalType returns it
    /// unchanged.
    /// </summary>
    public bool IsNotLocalType()
    {
        return !IsLocalType();
    }

    public bool CanBrowseSelectedItem()
    {
        return IsBrowseAllowed() && GetListingState().HasNoFolderSelected();
    }

    public bool CanBrowseSelectedFolder()
    {
        return IsBrowseAllowed() && GetListingState().IsSingleFolderSelected();
    }

    public bool HasLocalType()
    {
        return IsLocalType();
    }

    public bool HasSelectionAccess()
    {
        // True for exactly one selected folder or exactly one selected file, whatever the location
        // type.
        return (GetListingState().IsSingleFolderSelected() || GetListingState().IsSingleFileSelected());
    }

    public bool HasTypedSelectionAccess()
    {
        // Differs from HasSelectionAccess only by excluding Local locations.
        return (GetListingState().IsSingleFolderSelected() || GetListingState().IsSingleFileSelected()) && Location.LocationType != LocationType.Local;
    }

    public bool IsNonLocalType()
    {
        return !IsLocalType();
    }

    public bool CanCompressLocal()
    {
        // Requires all three: a Local location, the compress flag, and a single folder or file
        // selected.
        return (Location.LocationType == LocationType.Local) && IsCompressAllowed() && (GetListingState().IsSingleFolderSelected() || GetListingState().IsSingleFileSelected());
    }

    public bool HasFolderAccess()
    {
        return GetListingState().IsSingleFolderSelected();
    }

    public bool IsPartitionWithFirstExtension()
    {
        // True only for an AmazonS3 location whose single selected item matches the first
        // extension string.
        return IsRemoteType() && HasFirstExtension();
    }

    public bool IsLocalWithAccess()
    {
        return IsLocalType() && (GetListingState().IsSingleFolderSelected() || GetListingState().HasNoFolderSelected());
    }

    public bool HasPartitionAccess()
    {
        // A Local location accepts the first or third extension, while AmazonS3 accepts only the
        // third. For example, AmazonS3 with the first extension gives false.
        return (IsLocalType() && (HasFirstExtension() || HasThirdExtension())) || (IsRemoteType() && HasThirdExtension());
    }

    public bool CanUsePartitionFolder()
    {
        // Any location type other than Local or AmazonS3 gives false whatever is selected.
        return (IsLocalType() || IsRemoteType()) && HasThirdExtension();
    }

    public bool CanMoveItem()
    {
        return IsMoveAllowed();
    }

    public bool CanExtractSelectedItem()
    {
        return IsExtractAllowed() && GetListingState().HasNoFolderSelected();
    }

    public bool CanPreviewFolder()
    {
        return IsPreviewAllowed() && GetListingState().IsSingleFolderSelected();
    }

    public bool CanSyncWithSecondExtension()
    {
        return IsSyncAllowed() && HasSecondExtension();
    }

    public bool CanEditFolder()
    {
        // IsFolderSelected is the single-folder test, so this needs the edit flag and one folder
        // selected.
        return IsEditAllowed() && IsFolderSelected();
    }

    public bool CanSetPropertiesFolder()
    {
        return IsPropertiesAllowed() && IsFolderSelected();
    }

    public bool CanRefreshSelectedItem()
    {
        return IsRefreshAllowed() && GetListingState().HasNoFolderSelected();
    }

    /// <summary>
    /// Every selection-dependent predicate and every forwarding method reaches the browser through
    /// this call on the panel built in the constructor.
    /// </summary>
    public LocationBrowser GetListingState()
    {
        return GetLocationModel().locationBrowser;
    }

    public bool CanLoadListing()
    {
        // Returns the browser's CanGoBack result.
        return GetListingState().CanGoBack();
    }

    public bool HasListingError()
    {
        // Returns the browser's CanGoUp result.
        return GetListingState().CanGoUp();
    }

    public bool IsFolderSelected()
    {
        return GetListingState().IsSingleFolderSelected();
    }

    public bool IsFileSelected()
    {
        return GetListingState().IsSingleFileSelected();
    }

    public bool IsItemSelected()
    {
        // Returns the browser's HasNoFolderSelected result rather than a count of selected items.
        return GetListingState().HasNoFolderSelected();
    }

    public FileListItem GetSelectedItem()
    {
        return GetListingState().GetSingleSelectedItem();
    }

    public bool HasFirstExtension()
    {
        // Compares the single selected item's formatted extension with a resolved resource string.
        // With no single selection, ?. yields null, which cannot equal a non-null resolved string.
        return GetSelectedItem()?.FormattedExtension == ResourceStrings.ResolveString(548664351);
    }

    public bool HasSecondExtension()
    {
        return GetSelectedItem()?.FormattedExtension == ResourceStrings.ResolveString(548516731);
    }

    public bool HasThirdExtension()
    {
        return GetSelectedItem()?.FormattedExtension == ResourceStrings.ResolveString(548609004);
    }

    public async Task RefreshListingAsync()
    {
        // Runs the browser's GoUpAsync.
        await GetListingState().GoUpAsync();
    }

    public async Task<Morph.DataDrivers.FileManager.Partition> LoadPartitionAsync()
    {
        // Runs the browser's GoBackAsync and passes on the Partition it returns.
        return await GetListingState().GoBackAsync();
    }

    public void ApplyFilter(string path)
    {
        // Hands the string to the browser's NavigateTo; no filtering happens here.
        GetListingState().NavigateTo(path);
    }

    public async Task ApplyPartitionAsync(Morph.DataDrivers.FileManager.Partition partition, string partitionName)
    {
        // Changes partition and path in one browser call, whereas SwitchPartitionAsync changes
        // only the partition.
        await GetListingState().ChangePartitionAndPathAsync(partition, partitionName);
    }

    /// <summary>
    /// This selects every row in the browser (the Select all command).
    /// </summary>
    public void BeginOperation()
    {
        GetListingState().SelectAllRows();
    }

    /// <summary>
    /// This clears the browser's selection (the Unselect all command).
    /// </summary>
    public void EndOperation()
    {
        GetListingState().UnselectAllRows();
    }

    public int? GetSelectionCount()
    {
        // With no selection this returns null rather than 0, so callers must handle null
        // separately from an empty count.
        if (!GetListingState().HasSelectedItems())
        {
            return null;
        }
        return GetListingState().GetSelectedItems().Count;
    }

    public bool HasSelection()
    {
        return GetListingState().HasSelectedItems();
    }

    public List<string> GetItemNames()
    {
        // Names, file paths and selected paths each come from a separate browser call, so the
        // three lists are not derived from one another.
        return GetListingState().GetSelectedFileNames();
    }

    public List<string> GetItemPaths()
    {
        return GetListingState().GetSelectedFilePaths();
    }

    public string GetCaption()
    {
        // Returns the browser's selected-item name, not a caption built here.
        return GetListingState().GetSelectedItemName();
    }

    public List<string> GetTags()
    {
        return GetListingState().GetSelectedPaths();
    }

    public async Task SwitchPartitionAsync(Morph.DataDrivers.FileManager.Partition partition)
    {
        await GetListingState().ChangePartitionAsync(partition);
    }

    public string GetFirstSelectedName()
    {
        // Element 0 is read only after IsFileSelected reports a single file. The value is a
        // selected file path, not a bare name.
        if (!IsFileSelected())
        {
            return string.Empty;
        }
        return GetListingState().GetSelectedFilePaths()[0];
    }

    public void NotifyRefresh()
    {
        // Only updates the action view's size text; the listing is not touched.
        GetLocationActions().RefreshSizeText();
    }

    public async Task CheckSelectionAsync()
    {
        // Runs the browser's ListAsync; the selection is not checked here.
        await GetListingState().ListAsync();
    }

    public void ResetListing()
    {
        // Reloads the whole panel rather than calling the browser.
        GetLocationModel().Reload();
    }

    public bool IsLocalType()
    {
        return Location.LocationType == LocationType.Local;
    }

    public bool IsRemoteType()
    {
        // Here only AmazonS3 counts as remote, so a location that is neither Local nor AmazonS3 is
        // non-local but not remote.
        return Location.LocationType == LocationType.AmazonS3;
    }

    public string GetPartitionName()
    {
        // Returns an empty string when the location has no partitions. Otherwise it returns the
        // partition's name, or null when Partition is null, so callers can get "", null or a name.
        if (!Location.HasPartitions)
        {
            return string.Empty;
        }
        return Location.Partition?.Name;
    }

    public bool HasPendingAction()
    {
        // Reports the browser's busy flag.
        return GetListingState().GetIsBusy();
    }
}
