namespace Morph.Server.Dto.V1.CustomApiServer.Project;

public enum DifferenceTypeDto
{
    MutualVersions,
    OlderVersion,
    NewerVersion,
    AbsentLocal,
    AbsentRemote,
    FileAdded,
    FileMissing,
    FileModified,
    FileAccessError,
    FolderAccessError
}
