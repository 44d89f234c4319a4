using System;

namespace Morph.Server.FSLogic.Authorization.OperationNames
{
    // The operation names the authorization requirements carry: F# unions of cases without values,
    // as C# sees them (a static property per case, Tag, IsX). Handlers switch on Tag, so each union
    // keeps its cases in the order the handlers read (see the comment of each union).

    /// <summary>
    /// The board operations; tags 1-3 need BoardsCreateEditDelete (BoardRequirementRules).
    /// </summary>
    [Serializable]
    public sealed class BoardsOperationName : IEquatable<BoardsOperationName>, IComparable<BoardsOperationName>, IComparable
    {
        public static class Tags
        {
            public const int BoardsList = 0;
            public const int BoardsCreate = 1;
            public const int BoardsDelete = 2;
            public const int BoardsEdit = 3;
        }

        private static readonly string[] Names = { "BoardsList", "BoardsCreate", "BoardsDelete", "BoardsEdit" };

        private BoardsOperationName(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static BoardsOperationName BoardsList { get; } = new BoardsOperationName(Tags.BoardsList);
        public static BoardsOperationName BoardsCreate { get; } = new BoardsOperationName(Tags.BoardsCreate);
        public static BoardsOperationName BoardsDelete { get; } = new BoardsOperationName(Tags.BoardsDelete);
        public static BoardsOperationName BoardsEdit { get; } = new BoardsOperationName(Tags.BoardsEdit);

        public bool IsBoardsList => this.Tag == Tags.BoardsList;
        public bool IsBoardsCreate => this.Tag == Tags.BoardsCreate;
        public bool IsBoardsDelete => this.Tag == Tags.BoardsDelete;
        public bool IsBoardsEdit => this.Tag == Tags.BoardsEdit;

        public bool Equals(BoardsOperationName other) => other is not null && other.Tag == this.Tag;
        public override bool Equals(object obj) => this.Equals(obj as BoardsOperationName);
        public override int GetHashCode() => this.Tag;
        public int CompareTo(BoardsOperationName other) => other is null ? 1 : this.Tag.CompareTo(other.Tag);
        public int CompareTo(object obj) => this.CompareTo(obj as BoardsOperationName);
        public override string ToString() => Names[this.Tag];
    }

    /// <summary>
    /// The catalog item operations.
    /// </summary>
    [Serializable]
    public sealed class CatalogItemOperationName : IEquatable<CatalogItemOperationName>, IComparable<CatalogItemOperationName>, IComparable
    {
        public static class Tags
        {
            public const int CatalogItemCreate = 0;
            public const int CatalogItemDelete = 1;
            public const int CatalogItemUpdate = 2;
            public const int CatalogItemExecute = 3;
        }

        private static readonly string[] Names = { "CatalogItemCreate", "CatalogItemDelete", "CatalogItemUpdate", "CatalogItemExecute" };

        private CatalogItemOperationName(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static CatalogItemOperationName CatalogItemCreate { get; } = new CatalogItemOperationName(Tags.CatalogItemCreate);
        public static CatalogItemOperationName CatalogItemDelete { get; } = new CatalogItemOperationName(Tags.CatalogItemDelete);
        public static CatalogItemOperationName CatalogItemUpdate { get; } = new CatalogItemOperationName(Tags.CatalogItemUpdate);
        public static CatalogItemOperationName CatalogItemExecute { get; } = new CatalogItemOperationName(Tags.CatalogItemExecute);

        public bool IsCatalogItemCreate => this.Tag == Tags.CatalogItemCreate;
        public bool IsCatalogItemDelete => this.Tag == Tags.CatalogItemDelete;
        public bool IsCatalogItemUpdate => this.Tag == Tags.CatalogItemUpdate;
        public bool IsCatalogItemExecute => this.Tag == Tags.CatalogItemExecute;

        // The names the catalog item handler (PermissionModels.Pending.cs) reads the cases by; it
        // reads running an item (Execute) as Read.
        public bool IsCreate => this.IsCatalogItemCreate;
        public bool IsUpdate => this.IsCatalogItemUpdate;
        public bool IsRead => this.IsCatalogItemExecute;
        public bool IsDelete => this.IsCatalogItemDelete;

        public bool Equals(CatalogItemOperationName other) => other is not null && other.Tag == this.Tag;
        public override bool Equals(object obj) => this.Equals(obj as CatalogItemOperationName);
        public override int GetHashCode() => this.Tag;
        public int CompareTo(CatalogItemOperationName other) => other is null ? 1 : this.Tag.CompareTo(other.Tag);
        public int CompareTo(object obj) => this.CompareTo(obj as CatalogItemOperationName);
        public override string ToString() => Names[this.Tag];
    }

    /// <summary>
    /// The data catalog operations; tag 0 is open to board viewers too (CatalogRequirementRules).
    /// </summary>
    [Serializable]
    public sealed class CatalogOperationName : IEquatable<CatalogOperationName>, IComparable<CatalogOperationName>, IComparable
    {
        public static class Tags
        {
            public const int RetrieveEnvironment = 0;
            public const int CatalogItemsList = 1;
            public const int CatalogItemsRunComputed = 2;
        }

        private static readonly string[] Names = { "RetrieveEnvironment", "CatalogItemsList", "CatalogItemsRunComputed" };

        private CatalogOperationName(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static CatalogOperationName RetrieveEnvironment { get; } = new CatalogOperationName(Tags.RetrieveEnvironment);
        public static CatalogOperationName CatalogItemsList { get; } = new CatalogOperationName(Tags.CatalogItemsList);
        public static CatalogOperationName CatalogItemsRunComputed { get; } = new CatalogOperationName(Tags.CatalogItemsRunComputed);

        public bool IsRetrieveEnvironment => this.Tag == Tags.RetrieveEnvironment;
        public bool IsCatalogItemsList => this.Tag == Tags.CatalogItemsList;
        public bool IsCatalogItemsRunComputed => this.Tag == Tags.CatalogItemsRunComputed;

        public bool Equals(CatalogOperationName other) => other is not null && other.Tag == this.Tag;
        public override bool Equals(object obj) => this.Equals(obj as CatalogOperationName);
        public override int GetHashCode() => this.Tag;
        public int CompareTo(CatalogOperationName other) => other is null ? 1 : this.Tag.CompareTo(other.Tag);
        public int CompareTo(object obj) => this.CompareTo(obj as CatalogOperationName);
        public override string ToString() => Names[this.Tag];
    }

    /// <summary>
    /// The computation item operations.
    /// </summary>
    [Serializable]
    public sealed class ComputationItemOperation : IEquatable<ComputationItemOperation>, IComparable<ComputationItemOperation>, IComparable
    {
        public static class Tags
        {
            public const int ComputationItemGetSingle = 0;
            public const int ComputationItemGetExtendedInfo = 1;
            public const int ComputationItemCancellation = 2;
        }

        private static readonly string[] Names = { "ComputationItemGetSingle", "ComputationItemGetExtendedInfo", "ComputationItemCancellation" };

        private ComputationItemOperation(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static ComputationItemOperation ComputationItemGetSingle { get; } = new ComputationItemOperation(Tags.ComputationItemGetSingle);
        public static ComputationItemOperation ComputationItemGetExtendedInfo { get; } = new ComputationItemOperation(Tags.ComputationItemGetExtendedInfo);
        public static ComputationItemOperation ComputationItemCancellation { get; } = new ComputationItemOperation(Tags.ComputationItemCancellation);

        public bool IsComputationItemGetSingle => this.Tag == Tags.ComputationItemGetSingle;
        public bool IsComputationItemGetExtendedInfo => this.Tag == Tags.ComputationItemGetExtendedInfo;
        public bool IsComputationItemCancellation => this.Tag == Tags.ComputationItemCancellation;

        public bool Equals(ComputationItemOperation other) => other is not null && other.Tag == this.Tag;
        public override bool Equals(object obj) => this.Equals(obj as ComputationItemOperation);
        public override int GetHashCode() => this.Tag;
        public int CompareTo(ComputationItemOperation other) => other is null ? 1 : this.Tag.CompareTo(other.Tag);
        public int CompareTo(object obj) => this.CompareTo(obj as ComputationItemOperation);
        public override string ToString() => Names[this.Tag];
    }

    /// <summary>
    /// The API server operations.
    /// </summary>
    [Serializable]
    public sealed class CustomApiServerOperationName : IEquatable<CustomApiServerOperationName>, IComparable<CustomApiServerOperationName>, IComparable
    {
        public static class Tags
        {
            public const int Configuration = 0;
        }

        private static readonly string[] Names = { "Configuration" };

        private CustomApiServerOperationName(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static CustomApiServerOperationName Configuration { get; } = new CustomApiServerOperationName(Tags.Configuration);

        public bool IsConfiguration => this.Tag == Tags.Configuration;

        public bool Equals(CustomApiServerOperationName other) => other is not null && other.Tag == this.Tag;
        public override bool Equals(object obj) => this.Equals(obj as CustomApiServerOperationName);
        public override int GetHashCode() => this.Tag;
        public int CompareTo(CustomApiServerOperationName other) => other is null ? 1 : this.Tag.CompareTo(other.Tag);
        public int CompareTo(object obj) => this.CompareTo(obj as CustomApiServerOperationName);
        public override string ToString() => Names[this.Tag];
    }

    /// <summary>
    /// The dataset operations.
    /// </summary>
    [Serializable]
    public sealed class DatasetsOperationName : IEquatable<DatasetsOperationName>, IComparable<DatasetsOperationName>, IComparable
    {
        public static class Tags
        {
            public const int GetSourceDsetAnalysisView = 0;
            public const int GetSourceCatalogAnalysisView = 1;
            public const int GetChartDatasetRequest = 2;
            public const int GetBoardSectionDataset = 3;
            public const int DownloadInAnalysisView = 4;
            public const int SaveAnalysisView = 5;
        }

        private static readonly string[] Names = { "GetSourceDsetAnalysisView", "GetSourceCatalogAnalysisView", "GetChartDatasetRequest", "GetBoardSectionDataset", "DownloadInAnalysisView", "SaveAnalysisView" };

        private DatasetsOperationName(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static DatasetsOperationName GetSourceDsetAnalysisView { get; } = new DatasetsOperationName(Tags.GetSourceDsetAnalysisView);
        public static DatasetsOperationName GetSourceCatalogAnalysisView { get; } = new DatasetsOperationName(Tags.GetSourceCatalogAnalysisView);
        public static DatasetsOperationName GetChartDatasetRequest { get; } = new DatasetsOperationName(Tags.GetChartDatasetRequest);
        public static DatasetsOperationName GetBoardSectionDataset { get; } = new DatasetsOperationName(Tags.GetBoardSectionDataset);
        public static DatasetsOperationName DownloadInAnalysisView { get; } = new DatasetsOperationName(Tags.DownloadInAnalysisView);
        /// <summary>
        /// Saving the analysis view of a catalog asset (021 AnalysisViewService).
        /// </summary>
        public static DatasetsOperationName SaveAnalysisView { get; } = new DatasetsOperationName(Tags.SaveAnalysisView);

        public bool IsGetSourceDsetAnalysisView => this.Tag == Tags.GetSourceDsetAnalysisView;
        public bool IsGetSourceCatalogAnalysisView => this.Tag == Tags.GetSourceCatalogAnalysisView;
        public bool IsGetChartDatasetRequest => this.Tag == Tags.GetChartDatasetRequest;
        public bool IsGetBoardSectionDataset => this.Tag == Tags.GetBoardSectionDataset;
        public bool IsDownloadInAnalysisView => this.Tag == Tags.DownloadInAnalysisView;
        public bool IsSaveAnalysisView => this.Tag == Tags.SaveAnalysisView;

        public bool Equals(DatasetsOperationName other) => other is not null && other.Tag == this.Tag;
        public override bool Equals(object obj) => this.Equals(obj as DatasetsOperationName);
        public override int GetHashCode() => this.Tag;
        public int CompareTo(DatasetsOperationName other) => other is null ? 1 : this.Tag.CompareTo(other.Tag);
        public int CompareTo(object obj) => this.CompareTo(obj as DatasetsOperationName);
        public override string ToString() => Names[this.Tag];
    }

    /// <summary>
    /// The space file operations; tag order as SpaceResourceAuthorizationHandler.EvaluateFiles reads it (0 list: download or upload, 1 upload, 2 download, 5-6 need FilesSeeHideUnHideFolders).
    /// </summary>
    [Serializable]
    public sealed class FilesOperationName : IEquatable<FilesOperationName>, IComparable<FilesOperationName>, IComparable
    {
        public static class Tags
        {
            public const int FilesList = 0;
            public const int FileUpload = 1;
            public const int FileDownload = 2;
            public const int FileRename = 3;
            public const int FileDeletion = 4;
            public const int SeeHiddenFilesAndFolders = 5;
            public const int HideAndUnHideFolders = 6;
            public const int FolderCreate = 7;
            public const int FolderRename = 8;
            public const int FolderDeletion = 9;
        }

        private static readonly string[] Names = { "FilesList", "FileUpload", "FileDownload", "FileRename", "FileDeletion", "SeeHiddenFilesAndFolders", "HideAndUnHideFolders", "FolderCreate", "FolderRename", "FolderDeletion" };

        private FilesOperationName(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static FilesOperationName FilesList { get; } = new FilesOperationName(Tags.FilesList);
        public static FilesOperationName FileUpload { get; } = new FilesOperationName(Tags.FileUpload);
        public static FilesOperationName FileDownload { get; } = new FilesOperationName(Tags.FileDownload);
        public static FilesOperationName FileRename { get; } = new FilesOperationName(Tags.FileRename);
        public static FilesOperationName FileDeletion { get; } = new FilesOperationName(Tags.FileDeletion);
        public static FilesOperationName SeeHiddenFilesAndFolders { get; } = new FilesOperationName(Tags.SeeHiddenFilesAndFolders);
        public static FilesOperationName HideAndUnHideFolders { get; } = new FilesOperationName(Tags.HideAndUnHideFolders);
        public static FilesOperationName FolderCreate { get; } = new FilesOperationName(Tags.FolderCreate);
        public static FilesOperationName FolderRename { get; } = new FilesOperationName(Tags.FolderRename);
        public static FilesOperationName FolderDeletion { get; } = new FilesOperationName(Tags.FolderDeletion);

        public bool IsFilesList => this.Tag == Tags.FilesList;
        public bool IsFileUpload => this.Tag == Tags.FileUpload;
        public bool IsFileDownload => this.Tag == Tags.FileDownload;
        public bool IsFileRename => this.Tag == Tags.FileRename;
        public bool IsFileDeletion => this.Tag == Tags.FileDeletion;
        public bool IsSeeHiddenFilesAndFolders => this.Tag == Tags.SeeHiddenFilesAndFolders;
        public bool IsHideAndUnHideFolders => this.Tag == Tags.HideAndUnHideFolders;
        public bool IsFolderCreate => this.Tag == Tags.FolderCreate;
        public bool IsFolderRename => this.Tag == Tags.FolderRename;
        public bool IsFolderDeletion => this.Tag == Tags.FolderDeletion;

        public bool Equals(FilesOperationName other) => other is not null && other.Tag == this.Tag;
        public override bool Equals(object obj) => this.Equals(obj as FilesOperationName);
        public override int GetHashCode() => this.Tag;
        public int CompareTo(FilesOperationName other) => other is null ? 1 : this.Tag.CompareTo(other.Tag);
        public int CompareTo(object obj) => this.CompareTo(obj as FilesOperationName);
        public override string ToString() => Names[this.Tag];
    }

    /// <summary>
    /// The issue operations; tag order as IssueRequirementRules reads it (0,1,3,4 create/modify/forward/snooze, 5-7 archive/restore, 2 and 8 read only, 8-9 settings through the ephemeral flag).
    /// </summary>
    [Serializable]
    public sealed class IssuesOperationName : IEquatable<IssuesOperationName>, IComparable<IssuesOperationName>, IComparable
    {
        public static class Tags
        {
            public const int IssuesCreate = 0;
            public const int IssuesModify = 1;
            public const int IssuesList = 2;
            public const int IssuesSnooze = 3;
            public const int IssuesForward = 4;
            public const int IssuesArchive = 5;
            public const int IssuesRestore = 6;
            public const int IssuesDelete = 7;
            public const int IssuesGetSettings = 8;
            public const int IssuesSetSettings = 9;
        }

        private static readonly string[] Names = { "IssuesCreate", "IssuesModify", "IssuesList", "IssuesSnooze", "IssuesForward", "IssuesArchive", "IssuesRestore", "IssuesDelete", "IssuesGetSettings", "IssuesSetSettings" };

        private IssuesOperationName(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static IssuesOperationName IssuesCreate { get; } = new IssuesOperationName(Tags.IssuesCreate);
        public static IssuesOperationName IssuesModify { get; } = new IssuesOperationName(Tags.IssuesModify);
        public static IssuesOperationName IssuesList { get; } = new IssuesOperationName(Tags.IssuesList);
        public static IssuesOperationName IssuesSnooze { get; } = new IssuesOperationName(Tags.IssuesSnooze);
        public static IssuesOperationName IssuesForward { get; } = new IssuesOperationName(Tags.IssuesForward);
        public static IssuesOperationName IssuesArchive { get; } = new IssuesOperationName(Tags.IssuesArchive);
        public static IssuesOperationName IssuesRestore { get; } = new IssuesOperationName(Tags.IssuesRestore);
        public static IssuesOperationName IssuesDelete { get; } = new IssuesOperationName(Tags.IssuesDelete);
        public static IssuesOperationName IssuesGetSettings { get; } = new IssuesOperationName(Tags.IssuesGetSettings);
        public static IssuesOperationName IssuesSetSettings { get; } = new IssuesOperationName(Tags.IssuesSetSettings);

        public bool IsIssuesCreate => this.Tag == Tags.IssuesCreate;
        public bool IsIssuesModify => this.Tag == Tags.IssuesModify;
        public bool IsIssuesList => this.Tag == Tags.IssuesList;
        public bool IsIssuesSnooze => this.Tag == Tags.IssuesSnooze;
        public bool IsIssuesForward => this.Tag == Tags.IssuesForward;
        public bool IsIssuesArchive => this.Tag == Tags.IssuesArchive;
        public bool IsIssuesRestore => this.Tag == Tags.IssuesRestore;
        public bool IsIssuesDelete => this.Tag == Tags.IssuesDelete;
        public bool IsIssuesGetSettings => this.Tag == Tags.IssuesGetSettings;
        public bool IsIssuesSetSettings => this.Tag == Tags.IssuesSetSettings;

        public bool Equals(IssuesOperationName other) => other is not null && other.Tag == this.Tag;
        public override bool Equals(object obj) => this.Equals(obj as IssuesOperationName);
        public override int GetHashCode() => this.Tag;
        public int CompareTo(IssuesOperationName other) => other is null ? 1 : this.Tag.CompareTo(other.Tag);
        public int CompareTo(object obj) => this.CompareTo(obj as IssuesOperationName);
        public override string ToString() => Names[this.Tag];
    }

    /// <summary>
    /// The orphan web task operations.
    /// </summary>
    [Serializable]
    public sealed class OrphanWebTaskManagementOperationName : IEquatable<OrphanWebTaskManagementOperationName>, IComparable<OrphanWebTaskManagementOperationName>, IComparable
    {
        public static class Tags
        {
            public const int RemoveOrphanWebTask = 0;
        }

        private static readonly string[] Names = { "RemoveOrphanWebTask" };

        private OrphanWebTaskManagementOperationName(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static OrphanWebTaskManagementOperationName RemoveOrphanWebTask { get; } = new OrphanWebTaskManagementOperationName(Tags.RemoveOrphanWebTask);

        public bool IsRemoveOrphanWebTask => this.Tag == Tags.RemoveOrphanWebTask;

        public bool Equals(OrphanWebTaskManagementOperationName other) => other is not null && other.Tag == this.Tag;
        public override bool Equals(object obj) => this.Equals(obj as OrphanWebTaskManagementOperationName);
        public override int GetHashCode() => this.Tag;
        public int CompareTo(OrphanWebTaskManagementOperationName other) => other is null ? 1 : this.Tag.CompareTo(other.Tag);
        public int CompareTo(object obj) => this.CompareTo(obj as OrphanWebTaskManagementOperationName);
        public override string ToString() => Names[this.Tag];
    }

    /// <summary>
    /// The querybook operations; tag 1 needs QuerybooksModify, tag 2 QuerybooksModifyAndSave (QuerybookRequirementRules).
    /// </summary>
    [Serializable]
    public sealed class QuerybookOperationName : IEquatable<QuerybookOperationName>, IComparable<QuerybookOperationName>, IComparable
    {
        public static class Tags
        {
            public const int OpenQuerybookAndRunQueries = 0;
            public const int ModifyQuerybook = 1;
            public const int ModifyAndSaveQuerybook = 2;
        }

        private static readonly string[] Names = { "OpenQuerybookAndRunQueries", "ModifyQuerybook", "ModifyAndSaveQuerybook" };

        private QuerybookOperationName(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static QuerybookOperationName OpenQuerybookAndRunQueries { get; } = new QuerybookOperationName(Tags.OpenQuerybookAndRunQueries);
        public static QuerybookOperationName ModifyQuerybook { get; } = new QuerybookOperationName(Tags.ModifyQuerybook);
        public static QuerybookOperationName ModifyAndSaveQuerybook { get; } = new QuerybookOperationName(Tags.ModifyAndSaveQuerybook);

        public bool IsOpenQuerybookAndRunQueries => this.Tag == Tags.OpenQuerybookAndRunQueries;
        public bool IsModifyQuerybook => this.Tag == Tags.ModifyQuerybook;
        public bool IsModifyAndSaveQuerybook => this.Tag == Tags.ModifyAndSaveQuerybook;

        public bool Equals(QuerybookOperationName other) => other is not null && other.Tag == this.Tag;
        public override bool Equals(object obj) => this.Equals(obj as QuerybookOperationName);
        public override int GetHashCode() => this.Tag;
        public int CompareTo(QuerybookOperationName other) => other is null ? 1 : this.Tag.CompareTo(other.Tag);
        public int CompareTo(object obj) => this.CompareTo(obj as QuerybookOperationName);
        public override string ToString() => Names[this.Tag];
    }

    /// <summary>
    /// The remote location operations.
    /// </summary>
    [Serializable]
    public sealed class RemoteFilesOperationName : IEquatable<RemoteFilesOperationName>, IComparable<RemoteFilesOperationName>, IComparable
    {
        public static class Tags
        {
            public const int AccessRemoteLocations = 0;
        }

        private static readonly string[] Names = { "AccessRemoteLocations" };

        private RemoteFilesOperationName(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static RemoteFilesOperationName AccessRemoteLocations { get; } = new RemoteFilesOperationName(Tags.AccessRemoteLocations);

        public bool IsAccessRemoteLocations => this.Tag == Tags.AccessRemoteLocations;

        public bool Equals(RemoteFilesOperationName other) => other is not null && other.Tag == this.Tag;
        public override bool Equals(object obj) => this.Equals(obj as RemoteFilesOperationName);
        public override int GetHashCode() => this.Tag;
        public int CompareTo(RemoteFilesOperationName other) => other is null ? 1 : this.Tag.CompareTo(other.Tag);
        public int CompareTo(object obj) => this.CompareTo(obj as RemoteFilesOperationName);
        public override string ToString() => Names[this.Tag];
    }

    /// <summary>
    /// The SFTP server operations; tag order as EvaluateSftpServer reads it (1 list only, 7 download, the others upload and delete).
    /// </summary>
    [Serializable]
    public sealed class SftpServerOperationName : IEquatable<SftpServerOperationName>, IComparable<SftpServerOperationName>, IComparable
    {
        public static class Tags
        {
            public const int CreateDirectory = 0;
            public const int ListFileAndDirectories = 1;
            public const int DeleteDirectory = 2;
            public const int RenameDirectory = 3;
            public const int DeleteFile = 4;
            public const int CreateFile = 5;
            public const int UploadFile = 6;
            public const int RetrieveFile = 7;
            public const int RenameFile = 8;
        }

        private static readonly string[] Names = { "CreateDirectory", "ListFileAndDirectories", "DeleteDirectory", "RenameDirectory", "DeleteFile", "CreateFile", "UploadFile", "RetrieveFile", "RenameFile" };

        private SftpServerOperationName(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static SftpServerOperationName CreateDirectory { get; } = new SftpServerOperationName(Tags.CreateDirectory);
        public static SftpServerOperationName ListFileAndDirectories { get; } = new SftpServerOperationName(Tags.ListFileAndDirectories);
        public static SftpServerOperationName DeleteDirectory { get; } = new SftpServerOperationName(Tags.DeleteDirectory);
        public static SftpServerOperationName RenameDirectory { get; } = new SftpServerOperationName(Tags.RenameDirectory);
        public static SftpServerOperationName DeleteFile { get; } = new SftpServerOperationName(Tags.DeleteFile);
        public static SftpServerOperationName CreateFile { get; } = new SftpServerOperationName(Tags.CreateFile);
        public static SftpServerOperationName UploadFile { get; } = new SftpServerOperationName(Tags.UploadFile);
        public static SftpServerOperationName RetrieveFile { get; } = new SftpServerOperationName(Tags.RetrieveFile);
        public static SftpServerOperationName RenameFile { get; } = new SftpServerOperationName(Tags.RenameFile);

        public bool IsCreateDirectory => this.Tag == Tags.CreateDirectory;
        public bool IsListFileAndDirectories => this.Tag == Tags.ListFileAndDirectories;
        public bool IsDeleteDirectory => this.Tag == Tags.DeleteDirectory;
        public bool IsRenameDirectory => this.Tag == Tags.RenameDirectory;
        public bool IsDeleteFile => this.Tag == Tags.DeleteFile;
        public bool IsCreateFile => this.Tag == Tags.CreateFile;
        public bool IsUploadFile => this.Tag == Tags.UploadFile;
        public bool IsRetrieveFile => this.Tag == Tags.RetrieveFile;
        public bool IsRenameFile => this.Tag == Tags.RenameFile;

        public bool Equals(SftpServerOperationName other) => other is not null && other.Tag == this.Tag;
        public override bool Equals(object obj) => this.Equals(obj as SftpServerOperationName);
        public override int GetHashCode() => this.Tag;
        public int CompareTo(SftpServerOperationName other) => other is null ? 1 : this.Tag.CompareTo(other.Tag);
        public int CompareTo(object obj) => this.CompareTo(obj as SftpServerOperationName);
        public override string ToString() => Names[this.Tag];
    }

    /// <summary>
    /// The shared connector operations; tag order as EvaluateSpaceSharedConnector reads it (0 copy, 1 read, 2-4 edit, 5 base settings, 6 per space, 7 per user).
    /// </summary>
    [Serializable]
    public sealed class SharedConnectorOperationName : IEquatable<SharedConnectorOperationName>, IComparable<SharedConnectorOperationName>, IComparable
    {
        public static class Tags
        {
            public const int CopyToClipboardConnector = 0;
            public const int ListConnectors = 1;
            public const int CreateConnector = 2;
            public const int DeleteConnector = 3;
            public const int UpdateConnector = 4;
            public const int ConfigureBaseSettings = 5;
            public const int AuthorizePerSpace = 6;
            public const int AuthorizePerUser = 7;
        }

        private static readonly string[] Names = { "CopyToClipboardConnector", "ListConnectors", "CreateConnector", "DeleteConnector", "UpdateConnector", "ConfigureBaseSettings", "AuthorizePerSpace", "AuthorizePerUser" };

        private SharedConnectorOperationName(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static SharedConnectorOperationName CopyToClipboardConnector { get; } = new SharedConnectorOperationName(Tags.CopyToClipboardConnector);
        public static SharedConnectorOperationName ListConnectors { get; } = new SharedConnectorOperationName(Tags.ListConnectors);
        public static SharedConnectorOperationName CreateConnector { get; } = new SharedConnectorOperationName(Tags.CreateConnector);
        public static SharedConnectorOperationName DeleteConnector { get; } = new SharedConnectorOperationName(Tags.DeleteConnector);
        public static SharedConnectorOperationName UpdateConnector { get; } = new SharedConnectorOperationName(Tags.UpdateConnector);
        public static SharedConnectorOperationName ConfigureBaseSettings { get; } = new SharedConnectorOperationName(Tags.ConfigureBaseSettings);
        public static SharedConnectorOperationName AuthorizePerSpace { get; } = new SharedConnectorOperationName(Tags.AuthorizePerSpace);
        public static SharedConnectorOperationName AuthorizePerUser { get; } = new SharedConnectorOperationName(Tags.AuthorizePerUser);

        public bool IsCopyToClipboardConnector => this.Tag == Tags.CopyToClipboardConnector;
        public bool IsListConnectors => this.Tag == Tags.ListConnectors;
        public bool IsCreateConnector => this.Tag == Tags.CreateConnector;
        public bool IsDeleteConnector => this.Tag == Tags.DeleteConnector;
        public bool IsUpdateConnector => this.Tag == Tags.UpdateConnector;
        public bool IsConfigureBaseSettings => this.Tag == Tags.ConfigureBaseSettings;
        public bool IsAuthorizePerSpace => this.Tag == Tags.AuthorizePerSpace;
        public bool IsAuthorizePerUser => this.Tag == Tags.AuthorizePerUser;

        public bool Equals(SharedConnectorOperationName other) => other is not null && other.Tag == this.Tag;
        public override bool Equals(object obj) => this.Equals(obj as SharedConnectorOperationName);
        public override int GetHashCode() => this.Tag;
        public int CompareTo(SharedConnectorOperationName other) => other is null ? 1 : this.Tag.CompareTo(other.Tag);
        public int CompareTo(object obj) => this.CompareTo(obj as SharedConnectorOperationName);
        public override string ToString() => Names[this.Tag];
    }

    /// <summary>
    /// The space operations.
    /// </summary>
    [Serializable]
    public sealed class SpaceOperationName : IEquatable<SpaceOperationName>, IComparable<SpaceOperationName>, IComparable
    {
        public static class Tags
        {
            public const int Status = 0;
        }

        private static readonly string[] Names = { "Status" };

        private SpaceOperationName(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static SpaceOperationName Status { get; } = new SpaceOperationName(Tags.Status);

        public bool IsStatus => this.Tag == Tags.Status;

        public bool Equals(SpaceOperationName other) => other is not null && other.Tag == this.Tag;
        public override bool Equals(object obj) => this.Equals(obj as SpaceOperationName);
        public override int GetHashCode() => this.Tag;
        public int CompareTo(SpaceOperationName other) => other is null ? 1 : this.Tag.CompareTo(other.Tag);
        public int CompareTo(object obj) => this.CompareTo(obj as SpaceOperationName);
        public override string ToString() => Names[this.Tag];
    }

    /// <summary>
    /// The space web connector operations.
    /// </summary>
    [Serializable]
    public sealed class SpaceWebConnectorsOperationName : IEquatable<SpaceWebConnectorsOperationName>, IComparable<SpaceWebConnectorsOperationName>, IComparable
    {
        public static class Tags
        {
            public const int SpaceWebConnectorsList = 0;
        }

        private static readonly string[] Names = { "SpaceWebConnectorsList" };

        private SpaceWebConnectorsOperationName(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static SpaceWebConnectorsOperationName SpaceWebConnectorsList { get; } = new SpaceWebConnectorsOperationName(Tags.SpaceWebConnectorsList);

        public bool IsSpaceWebConnectorsList => this.Tag == Tags.SpaceWebConnectorsList;

        public bool Equals(SpaceWebConnectorsOperationName other) => other is not null && other.Tag == this.Tag;
        public override bool Equals(object obj) => this.Equals(obj as SpaceWebConnectorsOperationName);
        public override int GetHashCode() => this.Tag;
        public int CompareTo(SpaceWebConnectorsOperationName other) => other is null ? 1 : this.Tag.CompareTo(other.Tag);
        public int CompareTo(object obj) => this.CompareTo(obj as SpaceWebConnectorsOperationName);
        public override string ToString() => Names[this.Tag];
    }

    /// <summary>
    /// The operations on one task.
    /// </summary>
    [Serializable]
    public sealed class SpecificTaskActionName : IEquatable<SpecificTaskActionName>, IComparable<SpecificTaskActionName>, IComparable
    {
        public static class Tags
        {
            public const int TaskCreate = 0;
            public const int TaskJournalView = 1;
            public const int TaskDocumentation = 2;
            public const int TaskModify = 3;
            public const int TaskEnableDisable = 4;
            public const int TaskChangeProjectFile = 5;
            public const int TaskDeletion = 6;
            public const int TriggerManage = 7;
        }

        private static readonly string[] Names = { "TaskCreate", "TaskJournalView", "TaskDocumentation", "TaskModify", "TaskEnableDisable", "TaskChangeProjectFile", "TaskDeletion", "TriggerManage" };

        private SpecificTaskActionName(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static SpecificTaskActionName TaskCreate { get; } = new SpecificTaskActionName(Tags.TaskCreate);
        public static SpecificTaskActionName TaskJournalView { get; } = new SpecificTaskActionName(Tags.TaskJournalView);
        public static SpecificTaskActionName TaskDocumentation { get; } = new SpecificTaskActionName(Tags.TaskDocumentation);
        public static SpecificTaskActionName TaskModify { get; } = new SpecificTaskActionName(Tags.TaskModify);
        public static SpecificTaskActionName TaskEnableDisable { get; } = new SpecificTaskActionName(Tags.TaskEnableDisable);
        public static SpecificTaskActionName TaskChangeProjectFile { get; } = new SpecificTaskActionName(Tags.TaskChangeProjectFile);
        public static SpecificTaskActionName TaskDeletion { get; } = new SpecificTaskActionName(Tags.TaskDeletion);
        public static SpecificTaskActionName TriggerManage { get; } = new SpecificTaskActionName(Tags.TriggerManage);

        public bool IsTaskCreate => this.Tag == Tags.TaskCreate;
        public bool IsTaskJournalView => this.Tag == Tags.TaskJournalView;
        public bool IsTaskDocumentation => this.Tag == Tags.TaskDocumentation;
        public bool IsTaskModify => this.Tag == Tags.TaskModify;
        public bool IsTaskEnableDisable => this.Tag == Tags.TaskEnableDisable;
        public bool IsTaskChangeProjectFile => this.Tag == Tags.TaskChangeProjectFile;
        public bool IsTaskDeletion => this.Tag == Tags.TaskDeletion;
        public bool IsTriggerManage => this.Tag == Tags.TriggerManage;

        public bool Equals(SpecificTaskActionName other) => other is not null && other.Tag == this.Tag;
        public override bool Equals(object obj) => this.Equals(obj as SpecificTaskActionName);
        public override int GetHashCode() => this.Tag;
        public int CompareTo(SpecificTaskActionName other) => other is null ? 1 : this.Tag.CompareTo(other.Tag);
        public int CompareTo(object obj) => this.CompareTo(obj as SpecificTaskActionName);
        public override string ToString() => Names[this.Tag];
    }

    /// <summary>
    /// The ways to run one task.
    /// </summary>
    [Serializable]
    public sealed class SpecificTaskExecutionOption : IEquatable<SpecificTaskExecutionOption>, IComparable<SpecificTaskExecutionOption>, IComparable
    {
        public static class Tags
        {
            public const int TaskExecution = 0;
            public const int TaskExecutionWithParameters = 1;
        }

        private static readonly string[] Names = { "TaskExecution", "TaskExecutionWithParameters" };

        private SpecificTaskExecutionOption(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static SpecificTaskExecutionOption TaskExecution { get; } = new SpecificTaskExecutionOption(Tags.TaskExecution);
        public static SpecificTaskExecutionOption TaskExecutionWithParameters { get; } = new SpecificTaskExecutionOption(Tags.TaskExecutionWithParameters);

        public bool IsTaskExecution => this.Tag == Tags.TaskExecution;
        public bool IsTaskExecutionWithParameters => this.Tag == Tags.TaskExecutionWithParameters;

        public bool Equals(SpecificTaskExecutionOption other) => other is not null && other.Tag == this.Tag;
        public override bool Equals(object obj) => this.Equals(obj as SpecificTaskExecutionOption);
        public override int GetHashCode() => this.Tag;
        public int CompareTo(SpecificTaskExecutionOption other) => other is null ? 1 : this.Tag.CompareTo(other.Tag);
        public int CompareTo(object obj) => this.CompareTo(obj as SpecificTaskExecutionOption);
        public override string ToString() => Names[this.Tag];
    }

    /// <summary>
    /// The task group operations.
    /// </summary>
    [Serializable]
    public sealed class TaskGroupsOperationName : IEquatable<TaskGroupsOperationName>, IComparable<TaskGroupsOperationName>, IComparable
    {
        public static class Tags
        {
            public const int TaskGroupsList = 0;
            public const int TaskGroupsManage = 1;
        }

        private static readonly string[] Names = { "TaskGroupsList", "TaskGroupsManage" };

        private TaskGroupsOperationName(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static TaskGroupsOperationName TaskGroupsList { get; } = new TaskGroupsOperationName(Tags.TaskGroupsList);
        public static TaskGroupsOperationName TaskGroupsManage { get; } = new TaskGroupsOperationName(Tags.TaskGroupsManage);

        public bool IsTaskGroupsList => this.Tag == Tags.TaskGroupsList;
        public bool IsTaskGroupsManage => this.Tag == Tags.TaskGroupsManage;

        public bool Equals(TaskGroupsOperationName other) => other is not null && other.Tag == this.Tag;
        public override bool Equals(object obj) => this.Equals(obj as TaskGroupsOperationName);
        public override int GetHashCode() => this.Tag;
        public int CompareTo(TaskGroupsOperationName other) => other is null ? 1 : this.Tag.CompareTo(other.Tag);
        public int CompareTo(object obj) => this.CompareTo(obj as TaskGroupsOperationName);
        public override string ToString() => Names[this.Tag];
    }

    /// <summary>
    /// The task list operations.
    /// </summary>
    [Serializable]
    public sealed class TaskOperationName : IEquatable<TaskOperationName>, IComparable<TaskOperationName>, IComparable
    {
        public static class Tags
        {
            public const int TasksList = 0;
            public const int TasksRun = 1;
        }

        private static readonly string[] Names = { "TasksList", "TasksRun" };

        private TaskOperationName(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static TaskOperationName TasksList { get; } = new TaskOperationName(Tags.TasksList);
        public static TaskOperationName TasksRun { get; } = new TaskOperationName(Tags.TasksRun);

        public bool IsTasksList => this.Tag == Tags.TasksList;
        public bool IsTasksRun => this.Tag == Tags.TasksRun;

        public bool Equals(TaskOperationName other) => other is not null && other.Tag == this.Tag;
        public override bool Equals(object obj) => this.Equals(obj as TaskOperationName);
        public override int GetHashCode() => this.Tag;
        public int CompareTo(TaskOperationName other) => other is null ? 1 : this.Tag.CompareTo(other.Tag);
        public int CompareTo(object obj) => this.CompareTo(obj as TaskOperationName);
        public override string ToString() => Names[this.Tag];
    }

    /// <summary>
    /// The user group directory operations.
    /// </summary>
    [Serializable]
    public sealed class UserGroupsDirectoryOperationName : IEquatable<UserGroupsDirectoryOperationName>, IComparable<UserGroupsDirectoryOperationName>, IComparable
    {
        public static class Tags
        {
            public const int FindByIdPId = 0;
            public const int RetrieveMetrics = 1;
        }

        private static readonly string[] Names = { "FindByIdPId", "RetrieveMetrics" };

        private UserGroupsDirectoryOperationName(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static UserGroupsDirectoryOperationName FindByIdPId { get; } = new UserGroupsDirectoryOperationName(Tags.FindByIdPId);
        public static UserGroupsDirectoryOperationName RetrieveMetrics { get; } = new UserGroupsDirectoryOperationName(Tags.RetrieveMetrics);

        public bool IsFindByIdPId => this.Tag == Tags.FindByIdPId;
        public bool IsRetrieveMetrics => this.Tag == Tags.RetrieveMetrics;

        public bool Equals(UserGroupsDirectoryOperationName other) => other is not null && other.Tag == this.Tag;
        public override bool Equals(object obj) => this.Equals(obj as UserGroupsDirectoryOperationName);
        public override int GetHashCode() => this.Tag;
        public int CompareTo(UserGroupsDirectoryOperationName other) => other is null ? 1 : this.Tag.CompareTo(other.Tag);
        public int CompareTo(object obj) => this.CompareTo(obj as UserGroupsDirectoryOperationName);
        public override string ToString() => Names[this.Tag];
    }

    /// <summary>
    /// The user directory operations.
    /// </summary>
    [Serializable]
    public sealed class UsersDirectoryOperationName : IEquatable<UsersDirectoryOperationName>, IComparable<UsersDirectoryOperationName>, IComparable
    {
        public static class Tags
        {
            public const int SearchUsers = 0;
            public const int AutoSuggest = 1;
            public const int QueryUsersDashboard = 2;
            public const int FindByIdPId = 3;
            public const int RetrieveMetrics = 4;
        }

        private static readonly string[] Names = { "SearchUsers", "AutoSuggest", "QueryUsersDashboard", "FindByIdPId", "RetrieveMetrics" };

        private UsersDirectoryOperationName(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static UsersDirectoryOperationName SearchUsers { get; } = new UsersDirectoryOperationName(Tags.SearchUsers);
        public static UsersDirectoryOperationName AutoSuggest { get; } = new UsersDirectoryOperationName(Tags.AutoSuggest);
        public static UsersDirectoryOperationName QueryUsersDashboard { get; } = new UsersDirectoryOperationName(Tags.QueryUsersDashboard);
        public static UsersDirectoryOperationName FindByIdPId { get; } = new UsersDirectoryOperationName(Tags.FindByIdPId);
        public static UsersDirectoryOperationName RetrieveMetrics { get; } = new UsersDirectoryOperationName(Tags.RetrieveMetrics);

        public bool IsSearchUsers => this.Tag == Tags.SearchUsers;
        public bool IsAutoSuggest => this.Tag == Tags.AutoSuggest;
        public bool IsQueryUsersDashboard => this.Tag == Tags.QueryUsersDashboard;
        public bool IsFindByIdPId => this.Tag == Tags.FindByIdPId;
        public bool IsRetrieveMetrics => this.Tag == Tags.RetrieveMetrics;

        public bool Equals(UsersDirectoryOperationName other) => other is not null && other.Tag == this.Tag;
        public override bool Equals(object obj) => this.Equals(obj as UsersDirectoryOperationName);
        public override int GetHashCode() => this.Tag;
        public int CompareTo(UsersDirectoryOperationName other) => other is null ? 1 : this.Tag.CompareTo(other.Tag);
        public int CompareTo(object obj) => this.CompareTo(obj as UsersDirectoryOperationName);
        public override string ToString() => Names[this.Tag];
    }

    /// <summary>
    /// The web page operations.
    /// </summary>
    [Serializable]
    public sealed class WebPagesOperationName : IEquatable<WebPagesOperationName>, IComparable<WebPagesOperationName>, IComparable
    {
        public static class Tags
        {
            public const int SeeWebPages = 0;
        }

        private static readonly string[] Names = { "SeeWebPages" };

        private WebPagesOperationName(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static WebPagesOperationName SeeWebPages { get; } = new WebPagesOperationName(Tags.SeeWebPages);

        public bool IsSeeWebPages => this.Tag == Tags.SeeWebPages;

        public bool Equals(WebPagesOperationName other) => other is not null && other.Tag == this.Tag;
        public override bool Equals(object obj) => this.Equals(obj as WebPagesOperationName);
        public override int GetHashCode() => this.Tag;
        public int CompareTo(WebPagesOperationName other) => other is null ? 1 : this.Tag.CompareTo(other.Tag);
        public int CompareTo(object obj) => this.CompareTo(obj as WebPagesOperationName);
        public override string ToString() => Names[this.Tag];
    }

    /// <summary>
    /// The operations on one web space ACL entry; tags 1-2 only for elevated web admins (SpacePermissionChecks), as suspension and activation are in the batch ACL operations.
    /// </summary>
    [Serializable]
    public sealed class WebSpaceAclItemOperationName : IEquatable<WebSpaceAclItemOperationName>, IComparable<WebSpaceAclItemOperationName>, IComparable
    {
        public static class Tags
        {
            public const int UserUpdate = 0;
            public const int Suspend = 1;
            public const int Activate = 2;
            public const int Delete = 3;
        }

        private static readonly string[] Names = { "UserUpdate", "Suspend", "Activate", "Delete" };

        private WebSpaceAclItemOperationName(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static WebSpaceAclItemOperationName UserUpdate { get; } = new WebSpaceAclItemOperationName(Tags.UserUpdate);
        public static WebSpaceAclItemOperationName Suspend { get; } = new WebSpaceAclItemOperationName(Tags.Suspend);
        public static WebSpaceAclItemOperationName Activate { get; } = new WebSpaceAclItemOperationName(Tags.Activate);
        public static WebSpaceAclItemOperationName Delete { get; } = new WebSpaceAclItemOperationName(Tags.Delete);

        public bool IsUserUpdate => this.Tag == Tags.UserUpdate;
        public bool IsSuspend => this.Tag == Tags.Suspend;
        public bool IsActivate => this.Tag == Tags.Activate;
        public bool IsDelete => this.Tag == Tags.Delete;

        public bool Equals(WebSpaceAclItemOperationName other) => other is not null && other.Tag == this.Tag;
        public override bool Equals(object obj) => this.Equals(obj as WebSpaceAclItemOperationName);
        public override int GetHashCode() => this.Tag;
        public int CompareTo(WebSpaceAclItemOperationName other) => other is null ? 1 : this.Tag.CompareTo(other.Tag);
        public int CompareTo(object obj) => this.CompareTo(obj as WebSpaceAclItemOperationName);
        public override string ToString() => Names[this.Tag];
    }

    /// <summary>
    /// The web space ACL operations; tags 5-6 only for elevated web admins (SpacePermissionChecks).
    /// </summary>
    [Serializable]
    public sealed class WebSpaceAclOperationName : IEquatable<WebSpaceAclOperationName>, IComparable<WebSpaceAclOperationName>, IComparable
    {
        public static class Tags
        {
            public const int ListAcl = 0;
            public const int AddSingleUser = 1;
            public const int InitiateUserUpdate = 2;
            public const int BatchUpsertEmails = 3;
            public const int InitiateBatchDelete = 4;
            public const int InitiateBatchSuspend = 5;
            public const int InitiateBatchActivation = 6;
        }

        private static readonly string[] Names = { "ListAcl", "AddSingleUser", "InitiateUserUpdate", "BatchUpsertEmails", "InitiateBatchDelete", "InitiateBatchSuspend", "InitiateBatchActivation" };

        private WebSpaceAclOperationName(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static WebSpaceAclOperationName ListAcl { get; } = new WebSpaceAclOperationName(Tags.ListAcl);
        public static WebSpaceAclOperationName AddSingleUser { get; } = new WebSpaceAclOperationName(Tags.AddSingleUser);
        public static WebSpaceAclOperationName InitiateUserUpdate { get; } = new WebSpaceAclOperationName(Tags.InitiateUserUpdate);
        public static WebSpaceAclOperationName BatchUpsertEmails { get; } = new WebSpaceAclOperationName(Tags.BatchUpsertEmails);
        public static WebSpaceAclOperationName InitiateBatchDelete { get; } = new WebSpaceAclOperationName(Tags.InitiateBatchDelete);
        public static WebSpaceAclOperationName InitiateBatchSuspend { get; } = new WebSpaceAclOperationName(Tags.InitiateBatchSuspend);
        public static WebSpaceAclOperationName InitiateBatchActivation { get; } = new WebSpaceAclOperationName(Tags.InitiateBatchActivation);

        public bool IsListAcl => this.Tag == Tags.ListAcl;
        public bool IsAddSingleUser => this.Tag == Tags.AddSingleUser;
        public bool IsInitiateUserUpdate => this.Tag == Tags.InitiateUserUpdate;
        public bool IsBatchUpsertEmails => this.Tag == Tags.BatchUpsertEmails;
        public bool IsInitiateBatchDelete => this.Tag == Tags.InitiateBatchDelete;
        public bool IsInitiateBatchSuspend => this.Tag == Tags.InitiateBatchSuspend;
        public bool IsInitiateBatchActivation => this.Tag == Tags.InitiateBatchActivation;

        public bool Equals(WebSpaceAclOperationName other) => other is not null && other.Tag == this.Tag;
        public override bool Equals(object obj) => this.Equals(obj as WebSpaceAclOperationName);
        public override int GetHashCode() => this.Tag;
        public int CompareTo(WebSpaceAclOperationName other) => other is null ? 1 : this.Tag.CompareTo(other.Tag);
        public int CompareTo(object obj) => this.CompareTo(obj as WebSpaceAclOperationName);
        public override string ToString() => Names[this.Tag];
    }

    /// <summary>
    /// The web space operations; tag 0 (retrieve) is open to external-user managers (SpacePermissionChecks).
    /// </summary>
    [Serializable]
    public sealed class WebSpaceManagementOperationName : IEquatable<WebSpaceManagementOperationName>, IComparable<WebSpaceManagementOperationName>, IComparable
    {
        public static class Tags
        {
            public const int RetrieveWebSpaceConfig = 0;
            public const int RemoveWebSpace = 1;
            public const int UpdateWebSpace = 2;
            public const int UploadLogo = 3;
            public const int RemoveLogo = 4;
        }

        private static readonly string[] Names = { "RetrieveWebSpaceConfig", "RemoveWebSpace", "UpdateWebSpace", "UploadLogo", "RemoveLogo" };

        private WebSpaceManagementOperationName(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static WebSpaceManagementOperationName RetrieveWebSpaceConfig { get; } = new WebSpaceManagementOperationName(Tags.RetrieveWebSpaceConfig);
        public static WebSpaceManagementOperationName RemoveWebSpace { get; } = new WebSpaceManagementOperationName(Tags.RemoveWebSpace);
        public static WebSpaceManagementOperationName UpdateWebSpace { get; } = new WebSpaceManagementOperationName(Tags.UpdateWebSpace);
        public static WebSpaceManagementOperationName UploadLogo { get; } = new WebSpaceManagementOperationName(Tags.UploadLogo);
        public static WebSpaceManagementOperationName RemoveLogo { get; } = new WebSpaceManagementOperationName(Tags.RemoveLogo);

        public bool IsRetrieveWebSpaceConfig => this.Tag == Tags.RetrieveWebSpaceConfig;
        public bool IsRemoveWebSpace => this.Tag == Tags.RemoveWebSpace;
        public bool IsUpdateWebSpace => this.Tag == Tags.UpdateWebSpace;
        public bool IsUploadLogo => this.Tag == Tags.UploadLogo;
        public bool IsRemoveLogo => this.Tag == Tags.RemoveLogo;

        public bool Equals(WebSpaceManagementOperationName other) => other is not null && other.Tag == this.Tag;
        public override bool Equals(object obj) => this.Equals(obj as WebSpaceManagementOperationName);
        public override int GetHashCode() => this.Tag;
        public int CompareTo(WebSpaceManagementOperationName other) => other is null ? 1 : this.Tag.CompareTo(other.Tag);
        public int CompareTo(object obj) => this.CompareTo(obj as WebSpaceManagementOperationName);
        public override string ToString() => Names[this.Tag];
    }

    /// <summary>
    /// The permitted domain operations; tag 0 (retrieve) is open to external-user managers (SpacePermissionChecks).
    /// </summary>
    [Serializable]
    public sealed class WebSpacePermittedDomainsOperationName : IEquatable<WebSpacePermittedDomainsOperationName>, IComparable<WebSpacePermittedDomainsOperationName>, IComparable
    {
        public static class Tags
        {
            public const int RetrieveCurrentConfig = 0;
            public const int ManageAllowList = 1;
            public const int ManageBlockList = 2;
        }

        private static readonly string[] Names = { "RetrieveCurrentConfig", "ManageAllowList", "ManageBlockList" };

        private WebSpacePermittedDomainsOperationName(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static WebSpacePermittedDomainsOperationName RetrieveCurrentConfig { get; } = new WebSpacePermittedDomainsOperationName(Tags.RetrieveCurrentConfig);
        public static WebSpacePermittedDomainsOperationName ManageAllowList { get; } = new WebSpacePermittedDomainsOperationName(Tags.ManageAllowList);
        public static WebSpacePermittedDomainsOperationName ManageBlockList { get; } = new WebSpacePermittedDomainsOperationName(Tags.ManageBlockList);

        public bool IsRetrieveCurrentConfig => this.Tag == Tags.RetrieveCurrentConfig;
        public bool IsManageAllowList => this.Tag == Tags.ManageAllowList;
        public bool IsManageBlockList => this.Tag == Tags.ManageBlockList;

        public bool Equals(WebSpacePermittedDomainsOperationName other) => other is not null && other.Tag == this.Tag;
        public override bool Equals(object obj) => this.Equals(obj as WebSpacePermittedDomainsOperationName);
        public override int GetHashCode() => this.Tag;
        public int CompareTo(WebSpacePermittedDomainsOperationName other) => other is null ? 1 : this.Tag.CompareTo(other.Tag);
        public int CompareTo(object obj) => this.CompareTo(obj as WebSpacePermittedDomainsOperationName);
        public override string ToString() => Names[this.Tag];
    }

    /// <summary>
    /// The web task operations.
    /// </summary>
    [Serializable]
    public sealed class WebTaskManagementOperationName : IEquatable<WebTaskManagementOperationName>, IComparable<WebTaskManagementOperationName>, IComparable
    {
        public static class Tags
        {
            public const int Retrieve = 0;
            public const int Remove = 1;
            public const int Update = 2;
            public const int Sync = 3;
        }

        private static readonly string[] Names = { "Retrieve", "Remove", "Update", "Sync" };

        private WebTaskManagementOperationName(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static WebTaskManagementOperationName Retrieve { get; } = new WebTaskManagementOperationName(Tags.Retrieve);
        public static WebTaskManagementOperationName Remove { get; } = new WebTaskManagementOperationName(Tags.Remove);
        public static WebTaskManagementOperationName Update { get; } = new WebTaskManagementOperationName(Tags.Update);
        public static WebTaskManagementOperationName Sync { get; } = new WebTaskManagementOperationName(Tags.Sync);

        public bool IsRetrieve => this.Tag == Tags.Retrieve;
        public bool IsRemove => this.Tag == Tags.Remove;
        public bool IsUpdate => this.Tag == Tags.Update;
        public bool IsSync => this.Tag == Tags.Sync;

        public bool Equals(WebTaskManagementOperationName other) => other is not null && other.Tag == this.Tag;
        public override bool Equals(object obj) => this.Equals(obj as WebTaskManagementOperationName);
        public override int GetHashCode() => this.Tag;
        public int CompareTo(WebTaskManagementOperationName other) => other is null ? 1 : this.Tag.CompareTo(other.Tag);
        public int CompareTo(object obj) => this.CompareTo(obj as WebTaskManagementOperationName);
        public override string ToString() => Names[this.Tag];
    }
}
