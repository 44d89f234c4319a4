// Stand-in for the Rebex virtual file system (a paid library, not to be used here): the node tree, the
// read-write provider base whose members a provider overrides, and a provider that mounts other providers
// under named folders. Nodes list and read through the provider they belong to. Only the members called.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Rebex.IO.FileSystem
{
    [Flags]
    public enum NodeType
    {
        File = 1,
        Directory = 2,
    }

    public enum NodeContentAccess
    {
        Read = 1,
        Write = 2,
    }

    public class FileSystemException : Exception
    {
        public FileSystemException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>A path inside a provider, "/" for its root.</summary>
    public sealed class NodePath
    {
        private readonly string _path;

        public NodePath(string path) => _path = path;

        public override string ToString() => _path;
    }

    public sealed class NodeTimeInfo
    {
        public NodeTimeInfo(DateTime? creationTime, DateTime? lastAccessTime, DateTime? lastWriteTime)
        {
            CreationTime = creationTime;
            LastAccessTime = lastAccessTime;
            LastWriteTime = lastWriteTime;
        }

        public DateTime? CreationTime { get; }
        public DateTime? LastAccessTime { get; }
        public DateTime? LastWriteTime { get; }
    }

    public sealed class NodeAttributes
    {
        public NodeAttributes(FileAttributes attributes) => FileAttributes = attributes;

        public FileAttributes FileAttributes { get; }
    }

    public sealed class NodeContentParameters
    {
        public NodeContentParameters(NodeContentAccess accessType) => AccessType = accessType;

        public NodeContentAccess AccessType { get; }
    }

    /// <summary>The stream of a file's content, for reading or for writing.</summary>
    public sealed class NodeContent
    {
        private readonly Stream _stream;

        private NodeContent(Stream stream, NodeContentAccess access)
        {
            _stream = stream;
            Access = access;
        }

        public NodeContentAccess Access { get; }

        public static NodeContent CreateReadOnlyContent(Stream stream) => new NodeContent(stream, NodeContentAccess.Read);

        public static NodeContent CreateImmediateWriteContent(Stream stream) => new NodeContent(stream, NodeContentAccess.Write);

        public Stream GetStream() => _stream;
    }

    public abstract class NodeBase
    {
        private readonly FileSystemProvider _provider;

        protected NodeBase(string name, DirectoryNode parent, NodeTimeInfo timeInfo, NodeAttributes attributes)
            : this(parent?._provider, name, parent, timeInfo, attributes)
        {
        }

        private protected NodeBase(FileSystemProvider provider, string name, DirectoryNode parent, NodeTimeInfo timeInfo, NodeAttributes attributes)
        {
            _provider = provider;
            Name = name;
            Parent = parent;
            TimeInfo = timeInfo;
            Attributes = attributes;
        }

        internal FileSystemProvider Provider => _provider;

        public string Name { get; }

        public DirectoryNode Parent { get; }

        public NodeTimeInfo TimeInfo { get; }

        public NodeAttributes Attributes { get; }

        public abstract NodeType NodeType { get; }

        public bool IsDirectory => NodeType == NodeType.Directory;

        public bool IsFile => NodeType == NodeType.File;

        public NodePath Path => new NodePath(Parent == null ? "/" : Parent.Path.ToString().TrimEnd('/') + "/" + Name);
    }

    /// <summary>A folder; enumerating it lists its children through its provider.</summary>
    public class DirectoryNode : NodeBase, IEnumerable<NodeBase>
    {
        public DirectoryNode(string name, DirectoryNode parent, NodeTimeInfo timeInfo, NodeAttributes attributes)
            : base(name, parent, timeInfo, attributes)
        {
        }

        internal DirectoryNode(FileSystemProvider provider)
            : base(provider, string.Empty, null, null, new NodeAttributes(FileAttributes.Directory))
        {
        }

        public override NodeType NodeType => NodeType.Directory;

        public IEnumerator<NodeBase> GetEnumerator() =>
            (Provider?.ListChildren(this) ?? Enumerable.Empty<NodeBase>()).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class FileNode : NodeBase
    {
        public FileNode(string name, DirectoryNode parent, NodeTimeInfo timeInfo, NodeAttributes attributes)
            : base(name, parent, timeInfo, attributes)
        {
        }

        public override NodeType NodeType => NodeType.File;
    }

    public abstract class FileSystemProvider
    {
        private DirectoryNode _root;

        /// <summary>The provider's root folder ("/").</summary>
        public DirectoryNode Root => _root ??= new DirectoryNode(this);

        internal abstract IEnumerable<NodeBase> ListChildren(DirectoryNode parent);
    }

    /// <summary>A provider that reads and writes; a subclass gives each operation.</summary>
    public abstract class ReadWriteFileSystemProvider : FileSystemProvider
    {
        internal override IEnumerable<NodeBase> ListChildren(DirectoryNode parent) =>
            GetChildren(parent, NodeType.File | NodeType.Directory);

        protected abstract DirectoryNode CreateDirectory(DirectoryNode parent, DirectoryNode child);
        protected abstract FileNode CreateFile(DirectoryNode parent, FileNode child);
        protected abstract NodeBase Delete(NodeBase node);
        protected abstract bool Exists(NodePath path, NodeType nodeType);
        protected abstract NodeBase GetChild(string name, DirectoryNode parent);
        protected abstract IEnumerable<NodeBase> GetChildren(DirectoryNode parent, NodeType nodeType);
        protected abstract NodeContent GetContent(NodeBase node, NodeContentParameters contentParameters);
        protected abstract long GetLength(NodeBase node);
        protected abstract NodeTimeInfo GetTimeInfo(NodeBase node);
        protected abstract NodeBase Rename(NodeBase node, string newName);
        protected abstract NodeBase SaveContent(NodeBase node, NodeContent content);
        protected abstract NodeBase SetTimeInfo(NodeBase node, NodeTimeInfo newTimeInfo);
    }

    /// <summary>Shows other providers as folders of its root, one per mount name.</summary>
    public class MountCapableFileSystemProvider : FileSystemProvider
    {
        private readonly Dictionary<string, FileSystemProvider> _mounts = new();

        public void Mount(string name, FileSystemProvider provider)
        {
            lock (_mounts)
            {
                _mounts[name] = provider;
            }
        }

        public void Unmount(DirectoryNode node)
        {
            lock (_mounts)
            {
                _mounts.Remove(node.Name);
            }
        }

        internal override IEnumerable<NodeBase> ListChildren(DirectoryNode parent)
        {
            if (parent.Parent != null)
            {
                return Enumerable.Empty<NodeBase>();
            }

            lock (_mounts)
            {
                return _mounts.Keys
                    .Select(name => (NodeBase)new DirectoryNode(name, parent, null, new NodeAttributes(FileAttributes.Directory)))
                    .ToList();
            }
        }
    }
}
