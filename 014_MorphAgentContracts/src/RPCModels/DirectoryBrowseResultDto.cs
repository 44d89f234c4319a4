/*
 * Protobuf listing of a directory's folders and files, both initialized empty, plus whether the
 * browsed folder is hidden.
 */
using ProtoBuf;
namespace Morph.AgentContracts.RPCModels
{
    [ProtoContract]
    public class DirectoryBrowseResultDto
    {
        [ProtoMember(1)]
        public bool IsCurrentFolderHidden { get; set; }
        [ProtoMember(2)]
        public List<FolderItemDto> Folders { get; set; } = new();
        [ProtoMember(3)]
        public List<FileItemDto> Files { get; set; } = new();
    }
}
