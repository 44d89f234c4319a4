/*
 * Holds a data connector's identity, display and documentation metadata, and the mutable-state
 * provider it reads and writes through. The XML members save and restore the same attributes, and
 * an id that is missing on read is derived from the name. Every async state operation takes the
 * per-instance _providerLock before it swaps or uses the provider. The detach, merge and attach
 * methods re-check their conditions after acquiring the lock, so that two racing calls make at
 * most one swap. The transient-state helpers skip the lock and go straight to the provider's
 * TransientCache, keyed by the connector Id.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Morph.CSContracts.DataConnectors.Capsules;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Logging;
using Morph.CSContracts.MutableStates;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.DataConnectors;

/// <summary>
/// Subclasses supply Clone() and may extend Read, Save and GenerateDocumentationOverride. The base
/// keeps XML round-tripping and the mutable-state plumbing.
/// </summary>
public abstract class DataConnectorBase : IXmlPersistable
{
    public const int DefaultHttpPort = 80;
    public const int DefaultHttpsPort = 443;
    
    /// <summary>
    /// Starts as a fresh Guid, so BaseRead only applies a stored or name-derived id when something
    /// has first set Id to Guid.Empty, for example Create called with Guid.Empty.
    /// </summary>
    private Guid _id = Guid.NewGuid();
    private bool _useMutableState;
    private bool _dontDetachMutableState;

    /// <summary>
    /// Starts detached, so the state methods have a provider instance before
    /// InitializeMutableStateAsync installs a real one.
    /// </summary>
    private MutableStateProviderBase _mutableStateProvider = DetachedMutableStateProvider.New();
    
    /// <summary>
    /// Optional pointer to project, default is null
    /// </summary>
    private Project _project;
    private string _name = String.Empty;
    private ConnectorCredentialScope _connectorCredentialScope = ConnectorCredentialScope.Shared;
    private DataConnectorMetadata _dataConnectorMetadata = new(DateTime.MinValue);
    private string _note = String.Empty;

    private Link _documentationLink = new("http://galrovel.io");

    /// <summary>
    /// A single-permit semaphore, which is not reentrant: a method holding it must not await
    /// another locking method on the same instance, or it waits forever.
    /// </summary>
    private readonly SemaphoreSlim _providerLock = new(1, 1);
    
    protected DataConnectorBase()
    {
    }

    public Guid Id
    {
        get => _id;
        protected set => _id = value;
    }

    private MutableStateProviderBase GetMutableStateProvider()
    {
        return _mutableStateProvider;
    }
    
    private void SetMutableStateProvider(MutableStateProviderBase value)
    {
        _mutableStateProvider = value;
    }

    public bool UseMutableState
    {
        get => _useMutableState;
        set => _useMutableState = value;
    }

    public bool DontDetachMutableState
    {
        get => _dontDetachMutableState;
        set => _dontDetachMutableState = value;
    }

    /// <summary>
    /// Query to see if mutable state is available at all. Not to be confused with the connectors UseMutableState property
    /// </summary>
    public bool IsMutableStateAvailable
    {
        get 
        {
            // A null provider counts as unavailable rather than throwing.
            return GetMutableStateProvider()?.IsAvailable ?? false;
        }
    }

    /// <summary>
    /// Cross-referenced from DataConnectorGroup. This value will be set for local connectors.
    /// For global external data connectors or global shared data connectors, this value will be null.
    /// Safe programming practice: always check for nullability before dereferencing this value.
    /// </summary>
    public Project Project
    {
        get => _project;
        set => _project = value;
    }

    public DataConnectorMetadata DataConnectorMetadata
    {
        get => _dataConnectorMetadata;
        set => _dataConnectorMetadata = value;
    }

    public string Name
    {
        get => _name;
        set => _name = value;
    }
    
    /// <summary>
    /// Defines where the credentials for this connector are propagated from.
    /// Shared is the default.
    /// </summary>
    public ConnectorCredentialScope ConnectorCredentialScope
    {
        get => _connectorCredentialScope;
        set => _connectorCredentialScope = value;
    }

    /// <summary>
    /// A note to update the documentation subsection for the data connector.
    /// </summary>
    public string Note
    {
        get => _note;
        set => _note = value;
    }

    /// <summary>
    /// Optional documentation link.
    /// </summary>
    public Link DocumentationLink
    {
        get => _documentationLink;
        set => _documentationLink = value;
    }

    public virtual string DisplayName => ContractsUtil.GetDisplayName(GetType());

    public string Class => ContractsUtil.GetDataConnectorClass(GetType()).Class;

    /// <summary>
    /// A connector counts as shared exactly when it has no owning project.
    /// </summary>
    public bool IsShared => Project == null;
    public bool IsEditable => ContractsUtil.GetDataConnectorClass(GetType()).IsEditable;

    public abstract DataConnectorBase Clone();

    public void GenerateDocumentation(Subsection subsection)
    {
        subsection.Description.AddText(Name + " " + StringUtil.InParentheses(DisplayName));

        // An annotation is added when there is either a note or a link URL; then subclasses append
        // their own content through the override.
        if (!String.IsNullOrEmpty(Note) || !String.IsNullOrEmpty(DocumentationLink.Url))
        {
            subsection.SetAnnotation(Note, DocumentationLink);
        }

        GenerateDocumentationOverride(subsection);
    }

    protected virtual void GenerateDocumentationOverride(Subsection subsection)
    {
    }

    /// <summary>
    /// The header row of a connector's two-column documentation table, as the other connectors write it.
    /// </summary>
    protected static string[] TableHeader => new[] { "Property", "Value" };

    /// <summary>
    /// The provider reference is shared with the clone rather than duplicated, so both instances
    /// read and write the same backing state under the same Id.
    /// </summary>
    public T Clone<T>() where T : DataConnectorBase, new()
    {
        var c = new T();
        c.Project = Project;
        c.SetMutableStateProvider(GetMutableStateProvider());
        c.Id = Id;
        c.UseMutableState = UseMutableState;
        c.Name = Name;
        c.Note = Note;
        // The link and metadata go through their own Clone calls, so edits to the copy's link or
        // metadata objects do not go through this instance's references.
        c.DocumentationLink = DocumentationLink.Clone();
        c.DataConnectorMetadata = DataConnectorMetadata.Clone();
        c.ConnectorCredentialScope = ConnectorCredentialScope;
        return c;
    }

    public virtual void Read(XElement data)
    {
        BaseRead(data);
    }

    public virtual XElement Save(string name)
    {
        return BaseSave(name);
    }

    /// <summary>
    /// Reads the attributes that BaseSave writes. Subclass Read overrides are expected to call this
    /// and then read their own elements.
    /// </summary>
    protected void BaseRead(XElement data)
    {
        Name = XmlUtil.GetXAttributeValue(data, ContractsConstants.NameAttributeName, true, false);
        Note = XmlUtil.GetXAttributeValue(data, ContractsConstants.NoteAttributeName, true, false);
        var id = XmlUtil.GetXAttributeValue(data, ContractsConstants.DataConnectorIdAttributeName, true, false);
        UseMutableState = XmlUtil.GetXAttributeBoolValue(data, ContractsConstants.UseMutableStateAttributeName, false);
        var scopeStr = XmlUtil.GetXAttributeValue(data, ContractsConstants.ConnectorCredentialScopeAttributeName, true, false);
        // A missing, blank or unrecognized scope falls back to Shared, matching BaseSave, which
        // omits the attribute for Shared. Matching ignores case, so "project" and "Project" read
        // the same.
        ConnectorCredentialScope = string.IsNullOrWhiteSpace(scopeStr) || !Enum.TryParse<ConnectorCredentialScope>(scopeStr, ignoreCase: true, out var parsedScope)
            ? ConnectorCredentialScope.Shared
            : parsedScope;

        if (Id == Guid.Empty)
        {
            if (!string.IsNullOrWhiteSpace(id))
            {
                // Guid.Parse throws FormatException on a malformed id attribute, and reading stops
                // there.
                Id = Guid.Parse(id);
            }
            else
            {
                // Id attribute not found, create a Guid Id based on hash of name
                var bytes = Encoding.UTF8.GetBytes(Name);
                // The first 16 bytes of the SHA-256 of the UTF-8 name form the Guid, so the same
                // name always yields the same Id on every load.
                var hash = SHA256.HashData(bytes);
                var guidBytes = hash.Take(16).ToArray();
                Id = new Guid(guidBytes);
            }
        }

        // The documentation link child element is read last, after the id is settled.
        DocumentationLink.Read(data.Element(ContractsConstants.DocumentationLinkTag));
    }

    /// <summary>
    /// Writes the element named by the caller. The name, id and UseMutableState attributes are
    /// always present.
    /// </summary>
    protected XElement BaseSave(string name)
    {
        var dataConnectorEl = new XElement(name, XmlUtil.CreateAttribute(ContractsConstants.NameAttributeName, Name));
        // Optional values are written only when they differ from what BaseRead assumes when they
        // are absent: an empty note, the Shared scope, and a link without value.
        if (!String.IsNullOrEmpty(Note))
        {
            dataConnectorEl.Add(XmlUtil.CreateAttribute(ContractsConstants.NoteAttributeName, Note));
        }

        dataConnectorEl.Add(XmlUtil.CreateAttribute(ContractsConstants.DataConnectorIdAttributeName, Id.ToString()));
        dataConnectorEl.Add(XmlUtil.CreateAttribute(ContractsConstants.UseMutableStateAttributeName, UseMutableState));
        if (ConnectorCredentialScope != ConnectorCredentialScope.Shared)
        {
            dataConnectorEl.Add(XmlUtil.CreateAttribute(ContractsConstants.ConnectorCredentialScopeAttributeName, ConnectorCredentialScope.ToString()));
        }

        if (DocumentationLink.HasValue)
        {
            dataConnectorEl.Add(DocumentationLink.Save(ContractsConstants.DocumentationLinkTag));
        }

        return dataConnectorEl;
    }

    public static DataConnectorBase Create(string typeName, Guid id)
    {
        // Builds the full type name by prefixing typeName with the contracts namespace constant
        // and loads it from the contracts assembly. The cast throws if the type is not a
        // DataConnectorBase.
        var val = (DataConnectorBase) Activator.CreateInstance(ContractsConstants.MorphContractsAssemblyName, ContractsConstants.DataConnectorNamespace + typeName).Unwrap();
        val.Id = id;
        return val;
    }
    
    /// <summary>
    /// Requires t to have a public parameterless constructor and to derive from DataConnectorBase.
    /// The id passed in replaces the one generated at construction.
    /// </summary>
    public static DataConnectorBase Create(Type t, Guid id)
    {
        var val = (DataConnectorBase) Activator.CreateInstance(t);
        val.Id = id;
        return val;
    }

    /// <summary>
    /// Check to see if a data connector of type T can be created in this Contracts library
    /// </summary>
    /// <param name="typeName"></param>
    /// <returns></returns>
    public static bool CanCreate(string typeName)
    {
        // Compares only simple type names among the executing assembly's exported types, so a
        // match does not prove the type lives in the namespace that Create prefixes.
        return Assembly.GetExecutingAssembly().GetExportedTypes().Any(n => n.Name == typeName);
    }
    
    /// <summary>
    /// Gives the connector a new identity, and if it still has an available non-detached provider,
    /// replaces that provider with an empty detached one. No existing state is carried over.
    /// </summary>
    public async Task DetachPermanently( CancellationToken token)
    {
        // The new Id is assigned before any check, so it changes even when no provider swap
        // follows. State stored under the old Id is no longer addressed by this connector.
        Id = Guid.NewGuid();
        // These unlocked checks skip the lock in the common case. The check is repeated under the
        // lock because another caller may have swapped the provider while this one was waiting.
        if (GetMutableStateProvider() is DetachedMutableStateProvider) return;
        if (!IsMutableStateAvailable) return;
        await _providerLock.WaitAsync(token);
        try
        {
            if (GetMutableStateProvider() is DetachedMutableStateProvider) return;
            SetMutableStateProvider(DetachedMutableStateProvider.New());
        }
        finally
        {
            _providerLock.Release();
        }
    }

    /// <summary>
    /// Returns true only when the provider reference actually changed. Returns false when detaching
    /// is disabled, the connector is already detached, or state is unavailable.
    /// </summary>
    public async Task<bool> DetachMutableStateAsync(CancellationToken token)
    {
        if (DontDetachMutableState) return false;
        if (GetMutableStateProvider() is DetachedMutableStateProvider) return false;
        if (!IsMutableStateAvailable) return false;
        await _providerLock.WaitAsync(token);
        try
        {
            if (GetMutableStateProvider() is DetachedMutableStateProvider) return false;

            var current = GetMutableStateProvider();
            // DetachFrom receives the current provider and the Id. Whatever it returns is
            // installed, and the reference comparison below reports whether it was a different
            // instance.
            var newProvider = await DetachedMutableStateProvider.DetachFrom(GetMutableStateProvider(), Id, token);
            SetMutableStateProvider(newProvider);
            return !ReferenceEquals(current, GetMutableStateProvider());
        }
        finally
        {
            _providerLock.Release();
        }
    }
    
    /// <summary>
    /// Unlike DetachMutableStateAsync, this does not require the current provider to be available,
    /// and it starts from an empty detached provider instead of one derived from the current
    /// provider.
    /// </summary>
    public async Task<bool> AttachEmptyDetachedMutableStateAsync(CancellationToken token)
    {
        if (DontDetachMutableState) return false;
        if (GetMutableStateProvider() is DetachedMutableStateProvider) return false;

        await _providerLock.WaitAsync(token);
        try
        {
            if (GetMutableStateProvider() is DetachedMutableStateProvider) return false;

            SetMutableStateProvider(DetachedMutableStateProvider.New());
            return true;
        }
        finally
        {
            _providerLock.Release();
        }
    }
    /// <summary>
    /// Gives a human-readable summary of the provider's type and its availability, detach and merge
    /// flags, or a fixed text when there is no provider.
    /// </summary>
    public string MutableStateProviderDescription
    {
        get
        {
            if (GetMutableStateProvider() == null)
            {
                return "No state provider.";
            }
            return $"{GetMutableStateProvider().GetType().Name}. Available: {(GetMutableStateProvider().IsAvailable ? "Yes" : "No")}. Can be detached: {(GetMutableStateProvider().CanBeDetached ? "Yes" : "No")}. Can be merged: {(GetMutableStateProvider().CanBeMerged ? "Yes" : "No")}";
        }
    }

    /// <summary>
    /// Returns false without merging when either side is unavailable, the current provider cannot
    /// merge, or both are already the same provider.
    /// </summary>
    public async Task<bool> MergeMutableStateAsync(MutableStateProviderBase targetProvider, CancellationToken token)
    {
        // These checks run before the lock is taken and are repeated under it, because the
        // provider can be swapped while waiting.
        if (!IsMutableStateAvailable || !targetProvider.IsAvailable) return false;
        if (!GetMutableStateProvider().CanBeMerged) return false;
        if (object.Equals(GetMutableStateProvider(), targetProvider)) return false;

        await _providerLock.WaitAsync(token);
        try
        {
            var current = GetMutableStateProvider();
            // The full condition is evaluated again on the provider read under the lock, including
            // a null check that the unlocked pre-checks lack.
            if (current == null || !current.IsAvailable || !targetProvider.IsAvailable || !current.CanBeMerged || object.Equals(current, targetProvider)) return false;
            // A null result leaves the current provider in place and reports false. A non-null
            // result replaces it, even if Merge returned the same instance.
            var newProvider = await current.Merge(targetProvider, token);
            if (newProvider != null)
            {
                SetMutableStateProvider(newProvider);
            }
            return newProvider != null;
        }
        finally
        {
            _providerLock.Release();
        }
    }
    
    
    /// <summary>
    /// Copies every state entry from the source connector's provider into this connector's provider
    /// under this connector's Id. The copy waits without cancellation and always overwrites
    /// existing entries.
    /// </summary>
    public async Task CopyMutableStateFrom(QlikCloudDataConnector sourceConnector)
    {
        if (!IsMutableStateAvailable || !sourceConnector.IsMutableStateAvailable)
            return;

        await _providerLock.WaitAsync();
        try
        {
            // Only this instance's lock is held. The source connector's lock is not taken while
            // its snapshot is read.
            var all = await sourceConnector.GetMutableStateProvider().GetStatesSnapshot(sourceConnector.Id, CancellationToken.None);
            Loggers.MutableState.Verbose("MutableState GetStatesSnapshot: {Count} items for {SourceConnection}/{TargetConnection}", all.Count, LogTools.ObfuscateIfVerbose(sourceConnector.Id), LogTools.ObfuscateIfVerbose(Id));
            foreach (var comp in all)
            {
                // Each entry keeps its DynamicId but is re-keyed to this connector's Id.
                await GetMutableStateProvider().SetState(comp.Value, Id, comp.Key.DynamicId, OverwriteBehavior.Overwrite, CancellationToken.None);
            }
        }
        finally
        {
              _providerLock.Release();
        }
    }

    /// <summary>
    /// Installs the given provider unconditionally, with no availability or detach checks, and
    /// waits for any in-flight locked operation first.
    /// </summary>
    public async Task InitializeMutableStateAsync(MutableStateProviderBase targetProvider, CancellationToken token)
    {
        await _providerLock.WaitAsync(token);
        try
        {
            SetMutableStateProvider(targetProvider);
        }
        finally
        {
            _providerLock.Release();
        }
    }

    /// <summary>
    /// Returns default (null) when state is unavailable or UseMutableState is off, so callers must
    /// handle null. The provider is queried with a null dynamic id.
    /// </summary>
    public async Task<TMutableState?> GetMutableStateAsync<TMutableState>(bool allowCache, CancellationToken token) where TMutableState: MutableState
    {
        if (!IsMutableStateAvailable || !UseMutableState)
        {
            Loggers.MutableState.Verbose("MutableState GetStateAsync: not available for {DataConnectorId}", LogTools.ObfuscateIfVerbose(Id));
            return default;
        }

        await _providerLock.WaitAsync(token);
        try
        {
            return await GetMutableStateProvider().GetState<TMutableState>(Id, null, allowCache, token);
        }
        finally
        {
            _providerLock.Release();
        }
    }
    
    /// <summary>
    /// When state is unavailable or switched off, the input state is returned unchanged, so callers
    /// cannot tell from the result that nothing was stored.
    /// </summary>
    public async Task<MutableState> SetMutableStateAsync(MutableState state, CancellationToken token, UpdateStrategy updateStrategy = UpdateStrategy.OnlyIfNewer)
    {
        // NOTE: Updates use an update-if-newer strategy to avoid race conditions.
        // For debugging (if required) Force "must update" can be used instead.

        if (!IsMutableStateAvailable || !UseMutableState)
        {
            Loggers.MutableState.Verbose("MutableState SetStateAsync: not available for {DataConnectorId}", LogTools.ObfuscateIfVerbose(Id));
            return state;
        }
        
        // With Force, waiting for the lock ignores cancellation, but the original token is still
        // passed to SetState, so the write itself can still be cancelled.
        var useToken = updateStrategy == UpdateStrategy.Force ? CancellationToken.None : token;
        await _providerLock.WaitAsync(useToken);
        try
        {
            return await GetMutableStateProvider().SetState(state, Id, null, OverwriteBehavior.Overwrite, token, updateStrategy);
        }
        finally
        {
            _providerLock.Release();
        }
    }

    /// <summary>
    /// Unlike the get and set methods, this runs even when UseMutableState is false, as long as a
    /// provider is available.
    /// </summary>
    public async Task DeleteStateAsync(CancellationToken token)
    {
        if (!IsMutableStateAvailable)
        {
            return;
        }

        await _providerLock.WaitAsync(token);
        try
        {
            await GetMutableStateProvider().DeleteStates(Id, token);
        }
        finally
        {
            _providerLock.Release();
        }
    }
    
    /// <summary>
    /// Reads from the provider's transient cache without taking _providerLock, keyed by this
    /// connector's Id plus the caller's key, so entries follow Id changes.
    /// </summary>
    public bool TryGetTransientState(string key, out object? value)
    {
        if (!GetMutableStateProvider().TransientCache.TryGet(MutableStateCompositeKey.ForMutableStateType<TransientMutableState>(Id, key), out var compositeValue))
        {
            Loggers.MutableState.Verbose("MutableState [T] GetTransientState: key '{Key}' was not found on {DataConnectorId}", LogTools.ObfuscateIfVerbose(key), LogTools.ObfuscateIfVerbose(Id));
            value = null;
            return false;
        }
        Loggers.MutableState.Verbose("MutableState [T] GetTransientState: key '{Key}' was found on {DataConnectorId}", LogTools.ObfuscateIfVerbose(key), LogTools.ObfuscateIfVerbose(Id));
        // Returns true whenever the key exists. Value is null when the cached object is not a
        // TransientMutableState or its payload is null.
        value = (compositeValue as TransientMutableState)?.Payload;
        
        return true;
    }
    
    /// <summary>
    /// Wraps the value in a TransientMutableState. A null expires is passed through to the cache as
    /// is.
    /// </summary>
    public void SetTransientState(string key, object? value, TimeSpan? expires = null)
    {
        var compositeValue = new TransientMutableState
        {
            Payload = value
        };
        Loggers.MutableState.Verbose("MutableState [T] SetTransientState: key '{Key}' was set on {DataConnectorId}", LogTools.ObfuscateIfVerbose(key), LogTools.ObfuscateIfVerbose(Id));
        GetMutableStateProvider().TransientCache.Set(MutableStateCompositeKey.ForMutableStateType<TransientMutableState>(Id, key), compositeValue, expires);
    }
    
    /// <summary>
    /// Invalidates the entry for this Id and key. The log line is written whether or not the key
    /// existed.
    /// </summary>
    public void RemoveTransientState(string key)
    {
        Loggers.MutableState.Verbose("MutableState [T] RemoveTransientState: key '{Key}' was deleted on {DataConnectorId}", LogTools.ObfuscateIfVerbose(key), LogTools.ObfuscateIfVerbose(Id));
        GetMutableStateProvider().TransientCache.Invalidate(MutableStateCompositeKey.ForMutableStateType<TransientMutableState>(Id, key));
    }
}
