/*
 * Builds a map from data-connector types to their capsule router instances once, at construction,
 * and answers lookups from it. The public constructor scans the assembly that defines
 * DataConnectorBase for exported, non-abstract DataConnectorBase subclasses, while the internal
 * one accepts any list of types. Each type that carries CapsuleCapableConnectorAttribute directly
 * has its router created and checked by RegisterOne, and any failed check throws, so construction
 * either registers every attributed type or fails. After that, TryGet only reads the concurrent
 * dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Morph.CSContracts;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.Capsules;

namespace Morph.Server.BusinessLogic.Capsules;

public sealed class CapsuleRouterRegistry : ICapsuleRouterRegistry
{
    private readonly ConcurrentDictionary<Type, IDataConnectorCapsuleRouter> _byConnectorType;

    public CapsuleRouterRegistry()
        : this(EnumerateConnectorTypes(GetDataConnectorAssemblies()))
    {
    }

    internal CapsuleRouterRegistry(IEnumerable<Type> connectorTypes)
    {
        _byConnectorType = new ConcurrentDictionary<Type, IDataConnectorCapsuleRouter>();
        foreach (var type in connectorTypes)
        {
            if (type is null)
                continue;
            // With inherit set to false, a subclass of an attributed connector is skipped unless
            // it declares the attribute itself.
            var attr = type.GetCustomAttribute<CapsuleCapableConnectorAttribute>(inherit: false);
            if (attr is null)
                continue;
            RegisterOne(type, attr);
        }

        Morph.CSContracts.Logging.Loggers.WebConsole.Information("CapsuleRouterRegistry discovered {count} router(s)", _byConnectorType.Count);
    }

    private static IEnumerable<Type> EnumerateConnectorTypes(IEnumerable<Assembly> assemblies)
    {
        foreach (var asm in assemblies)
        {
            Type[] exported;
            try
            {
                exported = asm.GetExportedTypes();
            }
            catch (ReflectionTypeLoadException rtle)
            {
                // If some types fail to load, the ones that did load are still scanned instead of
                // dropping the whole assembly.
                exported = rtle.Types.Where(t => t != null).ToArray()!;
            }
            foreach (var type in exported)
            {
                if (type is null) continue;
                if (type.IsAbstract) continue;
                if (!typeof(DataConnectorBase).IsAssignableFrom(type)) continue;
                yield return type;
            }
        }
    }

    private void RegisterOne(Type connectorType, CapsuleCapableConnectorAttribute attr)
    {
        if (attr.RouterType is null)
        {
            throw new InvalidOperationException(
                $"[CapsuleCapableConnector] on {connectorType.FullName} must name a router type");
        }
        if (!typeof(IDataConnectorCapsuleRouter).IsAssignableFrom(attr.RouterType))
        {
            throw new InvalidOperationException(
                $"Router {attr.RouterType.FullName} on {connectorType.FullName} does not implement {nameof(IDataConnectorCapsuleRouter)}");
        }

        IDataConnectorCapsuleRouter instance;
        try
        {
            // A missing or throwing parameterless constructor is rethrown with the router and
            // connector names attached.
            instance = (IDataConnectorCapsuleRouter)Activator.CreateInstance(attr.RouterType)!;
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException(
                $"Router {attr.RouterType.FullName} for {connectorType.FullName} cannot be instantiated with a parameterless constructor", ex);
        }
        if (instance is null)
        {
            throw new InvalidOperationException(
                $"Router {attr.RouterType.FullName} for {connectorType.FullName} was not instantiated successfully");
        }
        // This is exact type equality, so a router whose ConnectorType is a base or derived type
        // of the attributed class is rejected.
        if (instance.ConnectorType != connectorType)
        {
            throw new InvalidOperationException(
                $"Router {attr.RouterType.FullName} declares ConnectorType {instance.ConnectorType.FullName}," +
                $" but is registered on {connectorType.FullName}");
        }
        if (instance.CapsuleType is null)
        {
            throw new InvalidOperationException(
                $"Router {attr.RouterType.FullName} must expose a non-null CapsuleType");
        }
        if (string.IsNullOrWhiteSpace(instance.CapsuleSchemaVersion))
        {
            throw new InvalidOperationException(
                $"Router {attr.RouterType.FullName} must declare a non-empty CapsuleSchemaVersion");
        }

        // Requires a public parameterless connector constructor; the results of the three calls
        // are discarded, so their only effect is that a router throwing on these members fails
        // registration here, during construction.
        var sampleConnector = (DataConnectorBase)Activator.CreateInstance(connectorType)!;
        instance.GetUiProfileKey(sampleConnector);
        instance.ComputeAuthShapeFingerprint(sampleConnector);
        instance.CreateEmptyCapsule();

        // This fails only when the same connector type appears twice in the input sequence.
        if (!_byConnectorType.TryAdd(connectorType, instance))
        {
            throw new InvalidOperationException(
                $"Duplicate capsule router registration for {connectorType.FullName}");
        }
        Morph.CSContracts.Logging.Loggers.WebConsole.Information("Registered capsule router {router} for connector {connector} (profile={profile}, schema={schema})",
            attr.RouterType.Name, connectorType.Name, instance.GetUiProfileKey(sampleConnector), instance.CapsuleSchemaVersion);
    }

    /// <summary>
    /// A null type returns false instead of reaching the dictionary, which would throw on a null
    /// key.
    /// </summary>
    public bool TryGet(Type connectorType, out IDataConnectorCapsuleRouter? router)
    {
        if (connectorType is null)
        {
            router = null;
            return false;
        }
        return _byConnectorType.TryGetValue(connectorType, out router);
    }

    private static IEnumerable<Assembly> GetDataConnectorAssemblies()
    {
        // Connector types are discovered in the assembly that defines
        // DataConnectorBase.
        yield return typeof(DataConnectorBase).Assembly;
    }
}
