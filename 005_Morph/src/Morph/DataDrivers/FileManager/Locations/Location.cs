/*
 * Base class for a browsable storage location. It tracks the current partition, path, connection
 * state, tags and creation time, and raises change notifications for each of them. A
 * `PropertyChangeDeferral` scope can collect those notifications and replay them when it is
 * disposed. `List` wraps the derived `ListCore` so that a reconnect is tried first and the outcome
 * updates `State`. `Read` and `Save` move the path, partition and creation time to and from XML.
 * Derived types supply listing, adapters, display strings and path handling through the abstract
 * and virtual members.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataDrivers.FileManager.Adapters;
using Morph.DataDrivers.FileManager.Attributes;
using Morph.DataDrivers.FileTransfer.Models;

namespace Morph.DataDrivers.FileManager.Locations
{
    public abstract class Location : INotifyPropertyChanged, IXmlPersistable, ILocation
    {
        private Partition partition = Partition.None;
        private string path = string.Empty;
        private LocationState state = LocationState.NotConnected;
        private string disconnectReason;
        private readonly Lazy<LocationType> locationType;
        private readonly TagCollection tags = new ();
        private DateTime createdAt;
        private readonly FileManagerEngine engine;
        private static readonly ConcurrentDictionary<Type, IPathValidator> pathValidators = new ();
        
        private PropertyChangeDeferral batchedPropertyChanges;

        protected Location (FileManagerEngine engine)
        {
            this.engine = engine;
            // Reads `MatchesLocationTypeAttribute` from the runtime type only when `LocationType`
            // is first read. It throws `InvalidDataException` then, not at construction, if the
            // attribute is missing.
            locationType = new (() => (GetType().GetCustomAttributes(typeof(MatchesLocationTypeAttribute), false).Cast<MatchesLocationTypeAttribute>().FirstOrDefault() ?? throw new InvalidDataException("Could not find not find MatchesLocationType for this location " + GetType().Name)).LocationType);
            CreatedAt = DateTime.Now;
            // The setter calls the virtual `PrepareExternalPath`, so a derived override runs here
            // before the derived constructor body. Notifications are raised only if the override
            // turns the empty string into something non-empty.
            Path = string.Empty;
        }

        /// <summary>
        /// Nests through `previousBatch`: each new scope makes itself the owner's current batch and
        /// remembers the one it replaced, so scopes must be disposed in reverse order of creation.
        /// </summary>
        private sealed class PropertyChangeDeferral : IDisposable
        {
            private readonly Location owner;
            private readonly PropertyChangeDeferral previousBatch;
            private readonly List<string> changedProperties = new ();
            private bool disposed;

            public PropertyChangeDeferral (Location owner)
            {
                this.owner = owner;
                previousBatch = owner.batchedPropertyChanges;
                owner.batchedPropertyChanges = this;
            }

            public void RecordPropertyName (string propertyName)
            {
                // Duplicates are kept, so a property recorded twice is raised twice on replay.
                changedProperties.Add (propertyName);
            }

            public void Dispose ()
            {
                // A second `Dispose` neither resets the owner's batch again nor replays names
                // twice.
                if (disposed) return;
                disposed = true;
                // The outer batch is restored before replay, so inside a nested scope the replayed
                // names are recorded into the outer scope instead of being raised.
                owner.batchedPropertyChanges = previousBatch;
                foreach (var propertyName in changedProperties)
                    owner.OnPropertyChanged (propertyName);
            }
        }

        public virtual IPathValidator PathValidator
        {
            get
            {
                // Cached per runtime type in a static dictionary shared by every instance. If the
                // attribute is absent, `Resolve` receives null from `FirstOrDefault`.
                return pathValidators.GetOrAdd(GetType(), static t => LocationPathValidatorResolver.Resolve(t.GetCustomAttributes(typeof(MatchesLocationTypeAttribute), false).Cast<MatchesLocationTypeAttribute>().FirstOrDefault()));
            }
        }

        public virtual string FolderName
        {
            // Splits on both separators and drops empty parts, so "a/b\\c/" gives "c". A null or
            // empty path gives an empty string.
            get { return Path?.Split (['\\', '/'], StringSplitOptions.RemoveEmptyEntries).LastOrDefault() ?? string.Empty; }
        }

        public abstract string DisplayName { get; }

        public abstract string DisplayPath { get; }

        public abstract bool HasPartitions { get; }

        public abstract Task<List<NavigationChainItem>> GetNavigationChain(CancellationToken cancellationToken);

        public virtual string PartitionDisplayName => Localizer.Localize<Location> ("L_Partition");

        public Partition Partition
        {
            get => partition;

            protected set => this.SetField (ref partition, value);
        }

        public virtual Partition DefaultPartition => Partition.None;

        public string Path
        {
            get { return path; }
            set
            {
                // Comparison uses the prepared value, so assigning a path that prepares to the
                // current one raises nothing. A null result is stored as empty.
                var newPath = PrepareExternalPath (value) ?? string.Empty;
                var oldPath = path ?? string.Empty;
                if (newPath == oldPath)
                    return;
                path = newPath;
                OnPropertyChanged(nameof(Path));
                // DisplayPath is raised here by default, and DisplayName is raised
                // below.
                OnDisplayPathChanged();
                // Notifications go out in the order Path, DisplayPath (through the overridable
                // hook), DisplayName.
                OnPropertyChanged(nameof(DisplayName));
            }
        }
        
        protected virtual void OnDisplayPathChanged()
        {
            OnPropertyChanged(nameof(DisplayPath));
        }

        public LocationState State
        {
            get { return state; }
            protected set
            {
                // `SetField` reports "State", and `IsActive` is derived from `State`, so it is
                // raised only when `State` actually changed.
                if (this.SetField (ref state, value))
                    OnPropertyChanged (nameof (IsActive));
            }
        }

        public bool IsActive => State == LocationState.Connected;

        public virtual string IconResname => LocationType.ToString();

        public string DisconnectReason
        {
            // The stored reason stays in the field, but it is exposed only while the state is
            // `Disconnected`.
            get => State == LocationState.Disconnected ? disconnectReason : null;
            protected set
            {
                if (value == disconnectReason) return;
                disconnectReason = value;
                OnPropertyChanged (nameof (DisconnectReason));
            }
        }

        public Task DismissDisconnectedState (CancellationToken token)
        {
            // Only `Disconnected` is reset to `NotConnected`; `Connected` and `NotConnected` are
            // left unchanged.
            if (State != LocationState.Disconnected) return Task.CompletedTask;
            State = LocationState.NotConnected;
            DisconnectReason = null;
            return Task.CompletedTask;
        }

        public LocationType LocationType => locationType.Value;

        public DateTime CreatedAt
        {
            get => createdAt;
            protected set => createdAt = value;
        }

        protected FileManagerEngine Engine => engine;

        public virtual Task ChangePartition(Partition partition, CancellationToken token)
        {
            if (Equals(Partition, partition))
                return Task.CompletedTask;

            Partition = partition;
            // Setting `Path` to the root notifies only if it differs, so the explicit raise below
            // makes sure listeners always see a Path change after a partition switch.
            Path = GetRootPath();
            
            OnPropertyChanged(nameof(Path));
            
            return Task.CompletedTask;
        }

        public async Task ChangePartitionAndPath(Partition partition, string path, CancellationToken token)
        {
            // Compares the raw argument with the stored path, which has passed through
            // `PrepareExternalPath`, so an equivalent but unprepared path still goes through.
            if (Equals(Partition, partition) && Path == path)
                return;

            // All notifications from the partition change and the new path are held until the
            // scope ends and then replayed; Path is reported several times. The scope stays active
            // across the awaited `ChangePartition`.
            using (new PropertyChangeDeferral (this))
            {
                await ChangePartition(partition, token);
                Path = path;
                OnPropertyChanged(nameof (Path));
            }
        }
        
        public virtual Task GoUp(CancellationToken token)
        {
            if (string.IsNullOrEmpty (Path))
                return Task.CompletedTask; /* unable to go higher */

            var folder = Path;
            // "a/b/c" becomes "a/b", "a/b/" becomes "a/b", and "a" or "/a" becomes empty.
            var indexOfParentFolder = folder.LastIndexOfAny(['\\', '/']);
            this.Path = indexOfParentFolder == -1 ? string.Empty : folder.Substring(0, indexOfParentFolder);

            return Task.CompletedTask;
        }

        public virtual Task<Partition[]> GetPartitions(CancellationToken token)
        {
            return Task.FromResult(Array.Empty<Partition>());
        }

        public virtual async Task<ListCloudFilesResult> List(CancellationToken token)
        {
            // When reconnection fails, the message uses `DisconnectReason`, which is non-null only
            // while the state is `Disconnected`.
            if (!await ReconnectIfNeeded(token))
                throw new DisconnectedException(DisconnectReason ?? "Failed reconnection attempt.");

            try
            {
                var result = await ListCore(token);
                // A successful listing marks the location connected even if `Reconnect` left the
                // state untouched.
                AssumeConnected();
                return result;
            }
            catch (Exception ex)
            {
                // Cancellation does not mark the location disconnected. Any other failure does,
                // keeping an earlier reason if one exists, and is rethrown unchanged.
                if (ex is not OperationCanceledException)
                    AssumeDisconnected(ex.Message);
                throw;
            }
        }

        protected abstract Task<ListCloudFilesResult> ListCore(CancellationToken token);

        public virtual ILocation Clone()
        {
            // `MemberwiseClone` is shallow, so the clone shares the tag collection, the lazy
            // location type and any current deferral with the original.
            return (Location)MemberwiseClone();
        }
        
        protected virtual string GetRootPath()
        {
            return string.Empty; /* by default there is no path for a given partition, so make it empty */
        }
        
        protected virtual string PrepareExternalPath(string path)
        {
            /* let derived locations sanitize paths if needed */
            return path;
        }
        
        public static bool ArePathsEqual(string path1, string path2)
        {
            if (path1 == null || path2 == null) return false;
            // Leading and trailing slashes, backslashes and spaces are trimmed and case is
            // ignored, so "/Docs/ " equals "docs". Null on either side, even both, gives false.
            return string.Equals(path1.Trim (['\\', '/', ' ']), path2.Trim (['\\', '/', ' ']), StringComparison.OrdinalIgnoreCase);
        }

        protected virtual void AssumeDisconnected(string reason)
        {
            if (State == LocationState.Disconnected)
                return; /* do not overwrite an existing disconnected reason */

            State = LocationState.Disconnected;
            DisconnectReason = reason;
        }

        /// <summary>
        /// Clears the reason in every case, including when the state was already `Connected`.
        /// </summary>
        protected virtual void AssumeConnected()
        {
            State = LocationState.Connected;
            DisconnectReason = null;
        }

        protected virtual Task<bool> ReconnectIfNeeded(CancellationToken token)
        {
            /* NOTE: this method is called BEFORE each client request. */
            return State == LocationState.Connected
                ? Task.FromResult(true)
                : Reconnect(token);
        }

        /// <summary>
        /// Tries to connect given a local cache state associated with a location. Shall not raise exceptions.
        /// </summary>
        /// <returns>An indicator whether reconnection succeeded.</returns>
        protected virtual Task<bool> Reconnect(CancellationToken token)
        {
            // The default reports success without changing `State`; `List` then relies on
            // `AssumeConnected` after `ListCore` succeeds.
            return Task.FromResult(true);
        }

        public virtual async Task<ISet<FileManagerCapability>> GetCapabilities(CancellationToken token)
        {
            // A detached `GetCaps` task is used because no content is transferred. The adapter is
            // disposed after the capabilities have been awaited.
            using var adapter = await CreateAdapterFor(FileTask.CreateDetached(FileTaskKind.GetCaps, token));
            return await adapter.GetCapabilities(token);
        }

        /// <summary>
        /// Creates a file transfer adapter for a given file task. Involves all preconditions to pave the way for transferring
        /// the file e.g. if the directory tree of the target does not exist, it is created in this method.
        /// </summary>
        /// <param name="fileTask">The file task to prepare a transfer adapter for. May also be a detached task for such file tasks which do not require transferring file content.</param>
        /// <returns>Returns an instance of <see cref="IFileManagerAdapter"/>.</returns>
        public abstract Task<IFileManagerAdapter> CreateAdapterFor(FileTask fileTask);
        
        /// <summary>
        /// Tag operations go straight to the tag collection and raise no property change.
        /// </summary>
        public TTag GetTag<TTag> (string optionalName = null) where TTag : class => tags.GetTag<TTag> (optionalName);
        public bool SetTag<TTag> (TTag tag, string optionalName = null) where TTag : class => tags.SetTag(tag, optionalName);
        public bool SetTagExplicit(string key, object tag) => tags.SetTagExplicit(key, tag);

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged ([CallerMemberName] string propertyName = null)
        {
            // While a deferral scope is active, the name is recorded for later replay instead of
            // being raised.
            if (batchedPropertyChanges != null)
            {
                batchedPropertyChanges.RecordPropertyName (propertyName);
                return;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Uses the default equality comparer. The bool result lets callers raise dependent
            // properties, as `State` does for `IsActive`.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged (propertyName);
            return true;
        }

        public const string XmlAttrLocationType = "locationType";

        public virtual void Read (XElement data)
        {
            // A missing attribute gives null, which the `Path` setter stores as empty. Assigning
            // `Partition` directly afterwards does not reset the path to the partition root.
            Path = data.Attribute ("path")?.Value;
            var partitionName = data.Attribute ("partition")?.Value;
            // Falls back to the current time when the attribute is absent.
            CreatedAt = data.GetXAttributeRoundtripDateTimeValue ("createdAt") ?? DateTime.Now;
            Partition = PartitionFactory (partitionName);
        }
        
        public virtual XElement Save (string name)
        {
            var xml = new XElement (name);
            xml.Add (new XAttribute ("locationType", LocationType.ToString()));
            xml.Add (new XAttribute ("path", Path ?? string.Empty));
            xml.AddRoundtripDateAttribute ("createdAt", CreatedAt);
            // The attribute is omitted when the name is null or empty, and `Read` turns that
            // absence back into `Partition.None`.
            if (!string.IsNullOrEmpty (Partition?.Name))
                xml.Add (new XAttribute ("partition", Partition.Name));
            return xml;
        }
        
        protected virtual Partition PartitionFactory (string path)
        {
            // The argument is a partition name read from XML. A null or empty value gives
            // `Partition.None`, and any other value gets `PartitionDisplayName` as its display
            // name.
            return !string.IsNullOrEmpty (path) ? new Partition (path, PartitionDisplayName) : Partition.None;
        }
    }
}
