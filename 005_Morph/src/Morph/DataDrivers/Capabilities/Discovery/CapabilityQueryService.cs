/*
 * Works out which actions, commands, data connectors, capabilities and systems go together. It
 * reflects once over the types in the assemblies that define ActionBase and DataConnectorBase and
 * then queries the resulting lookup tables. Three type lists and seven dictionaries sit in Lazy
 * fields, and each is built the first time it is read. Several builders read other Lazy values, so
 * one query can set off a chain of builds, and each table is computed once per service instance.
 * Queries combine these tables and pass the candidates through FilterByRules, which applies the
 * matching CapabilityRules entries. The snapshot section runs every action through the same
 * queries to produce a pipe-separated text matrix in a file, or CSV strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Morph.CSContracts.Actions;
using Morph.CSContracts.ActionSearch;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.Capabilities.Discovery
{
    public partial class CapabilityQueryService
    {
        // Caching - thread-safe lazy initialization
        private readonly Lazy<Dictionary<Type, ISet<ActionCapability>>> actionCapabilityCache;
        /// <summary>
        /// Holds the same kind of data as the action capability table above, keyed by command type:
        /// each value is the set of codes from ActionCapabilityAttribute on that command. Only
        /// commands with at least one code get an entry.
        /// </summary>
        private readonly Lazy<Dictionary<Type, ISet<ActionCapability>>> commandCapabilityCache;
        /// <summary>
        /// Maps an action type to the systems resolved from SystemAttribute on the action, its
        /// command types and its connector types taken together. Actions that resolve to no system
        /// have no entry.
        /// </summary>
        private readonly Lazy<Dictionary<Type, ISet<KnownSystem>>> actionSystemCache;
        /// <summary>
        /// Maps a connector type to the systems resolved from its own SystemAttribute list alone.
        /// </summary>
        private readonly Lazy<Dictionary<Type, ISet<KnownSystem>>> connectorSystemCache;
        /// <summary>
        /// Keyed by action type. Each value holds the concrete connector types accepted by the
        /// DataConnectorBase generic arguments of the action's ForAll* or IActionWithDataConnector
        /// interfaces.
        /// </summary>
        private readonly Lazy<Dictionary<Type, ISet<Type>>> systemToActionCache;
        /// <summary>
        /// Keyed by action type. Each value holds the command types that appear as types of the
        /// action's public properties.
        /// </summary>
        private readonly Lazy<Dictionary<Type, ISet<Type>>> systemToConnectorCache;
        /// <summary>
        /// Inverse of the action-to-commands table: maps a command type to a single owning action
        /// type.
        /// </summary>
        private readonly Lazy<Dictionary<Type, Type>> connectorActionCache;
        /// <summary>
        /// Keeps concrete ActionBase subclasses that are not hidden features and carry
        /// DisplayNameAttribute. An action without DisplayNameAttribute is invisible to every query
        /// and export here.
        /// </summary>
        private readonly Lazy<Type[]> allActionTypes = new(() => typeof(ActionBase).Assembly.GetTypes().Where(a => !a.IsAbstract && typeof(ActionBase).IsAssignableFrom(a) && !ContractsUtil.IsHiddenFeature(a) && a.GetCustomAttribute<DisplayNameAttribute>() != null).ToArray());
        /// <summary>
        /// Takes concrete IActionCommand implementations from the same assembly, without the hidden
        /// or display-name filter. It is a HashSet so that IsCommandProperty can test membership by
        /// exact type.
        /// </summary>
        private readonly Lazy<HashSet<Type>> allCommandTypes = new(() => typeof(ActionBase).Assembly.GetTypes().Where(a => !a.IsAbstract && typeof(IActionCommand).IsAssignableFrom(a)).ToHashSet());
        /// <summary>
        /// Uses the same filter as the action list, applied to concrete DataConnectorBase
        /// subclasses in the connector assembly.
        /// </summary>
        private readonly Lazy<Type[]> allDataConnectorsTypes = new(() => typeof(DataConnectorBase).Assembly.GetTypes().Where(a => !a.IsAbstract && typeof(DataConnectorBase).IsAssignableFrom(a) && !ContractsUtil.IsHiddenFeature(a) && a.GetCustomAttribute<DisplayNameAttribute>() != null).ToArray());

        /// <summary>
        /// The constructor only wires up factories; no reflection runs until a query first reads a
        /// Value. A Lazy built from a delegate defaults to ExecutionAndPublication. Concurrent
        /// first reads therefore build each table once, and an exception thrown by a builder, such
        /// as an unknown SystemAttribute mode, is cached and rethrown on every later read.
        /// </summary>
        public CapabilityQueryService()
        {
            // Initialize lazy caches
            actionCapabilityCache = new Lazy<Dictionary<Type, ISet<ActionCapability>>>(BuildActionCapabilityCache);
            // Assignment order does not matter, because the factories read the other fields only
            // when they run.
            commandCapabilityCache = new Lazy<Dictionary<Type, ISet<ActionCapability>>>(BuildCommandCapabilityCache);
            connectorSystemCache = new Lazy<Dictionary<Type, ISet<KnownSystem>>>(BuildConnectorSystemCache);
            // The SystemAttribute instances of the action, its commands and its connectors are
            // pooled into one list before they are resolved. A NotIn on any of them therefore
            // removes that system even when another source includes it. Example: action In(A,B)
            // plus connector NotIn(B) gives {A}.
            actionSystemCache = new Lazy<Dictionary<Type, ISet<KnownSystem>>>(() =>
            {
                var q = new Dictionary<Type, ISet<KnownSystem>>();
                var qs = allActionTypes.Value.Where(c => typeof(ActionBase).IsAssignableFrom(c));
                var k = new List<SystemAttribute>();
                foreach (var a in qs)
                {
                    // A fresh list per action keeps one action's attributes from carrying over
                    // into the next.
                    k = new List<SystemAttribute>();
                    var a1 = a.GetCustomAttributes<SystemAttribute>();
                    foreach (var a11 in a1)
                    {
                        k.Add(a11);
                    }

                    // Reads the command types taken from the action's properties, so building this
                    // table also builds systemToConnectorCache.
                    var abstractAction = GetAllConnectorsByAction(a);

                    foreach (var a11 in abstractAction)
                    {
                        var absAttr = a11.GetCustomAttributes<SystemAttribute>();
                        foreach (var a12 in absAttr)
                        {
                            k.Add(a12);
                        }
                    }

                    // Reads the connector types taken from the action's generic interfaces, so
                    // building this table also builds systemToActionCache.
                    var a2 = GetConnectorsByAction(a);
                    foreach (var a21 in a2)
                    {
                        var cAttr = a21.GetCustomAttributes<SystemAttribute>();
                        foreach (var ca in cAttr)
                        {
                            k.Add(ca);
                        }
                    }

                    // Resolution throws on an unknown mode, which fails the whole table build.
                    var systs = GetIntersectedSystems(k);
                    // An empty result stores no entry, so GetSystemsByAction returns nothing for
                    // that action and GetActionsBySystem never lists it.
                    if (systs.Any()) q[a] = systs.ToHashSet();
                }

                return q;
            });
            systemToActionCache = new Lazy<Dictionary<Type, ISet<Type>>>(BuildSystemToActionCache);
            systemToConnectorCache = new Lazy<Dictionary<Type, ISet<Type>>>(BuildSystemToConnectorCache);
            // Its builder reads systemToConnectorCache, so the first read here builds that table
            // too.
            connectorActionCache = new Lazy<Dictionary<Type, Type>>(BuildConnectorActionCache);
        }

        #region Query Methods

        /// <summary>
        /// Collects actions from two sources: actions that declare the capability themselves, and
        /// actions that own a command declaring it. The second source reads the attribute straight
        /// from the command type, not from commandCapabilityCache. Each command maps to one action
        /// through connectorActionCache, so a command shared by several actions contributes only
        /// one of them.
        /// </summary>
        public IEnumerable<Type> GetActionsByCapability(ActionCapability capability)
        {
            // Check cached actions directly
            var directActions = actionCapabilityCache.Value
                .Where(kvp => kvp.Value.Contains(capability))
                .Select(kvp => kvp.Key)
                .ToHashSet();

            // Check connector actions
            var connectorActions = connectorActionCache.Value
                .Where(kvp => kvp.Key.GetCustomAttributes<ActionCapabilityAttribute>()
                    .Any(attr => attr.CapabilityCode == capability))
                .Select(kvp => kvp.Value);

            // Distinct drops an action found by both routes.
            return directActions.Concat(connectorActions).Distinct();
        }

        public IEnumerable<Type> GetCommandsByCapability(ActionCapability capability)
        {
            // Returns every command of each matching action, including commands that do not
            // themselves declare the capability.
            return GetActionsByCapability(capability).SelectMany(GetAllConnectorsByAction).Distinct();
        }

        public IEnumerable<Type> GetActionsBySystem(KnownSystem system)
        {
            // A linear scan over the action-to-systems table. Dictionary keys are already unique,
            // so Distinct changes nothing here.
            return actionSystemCache.Value
                .Where(kvp => kvp.Value.Contains(system))
                .Select(kvp => kvp.Key)
                .Distinct();
        }
        
        public Type[] GetConnectorsBySystem(KnownSystem system)
        {
            // Connectors with no resolved system have no entry and so never match.
            return connectorSystemCache.Value
                .Where(kvp => kvp.Value.Contains(system))
                .Select(kvp => kvp.Key)
                .ToArray();
        }
        
        /// <summary>
        /// Returns the union of the action's own capabilities and those declared on each of its
        /// command types. An action type found in neither table yields an empty sequence.
        /// </summary>
        public IEnumerable<ActionCapability> GetCapabilitiesByAction(Type actionType)
        {
            var directCaps = actionCapabilityCache.Value.TryGetValue(actionType, out var caps)
                ? caps : Enumerable.Empty<ActionCapability>();

            // Commands with no declared capability add nothing, because
            // GetCapabilitiesByConnectorType returns an empty sequence for them.
            var connectorCaps = GetAllConnectorsByAction(actionType)
                .SelectMany(GetCapabilitiesByConnectorType);

            return directCaps.Concat(connectorCaps).Distinct();
        }

        public IEnumerable<KnownSystem> GetSystemsByAction(Type actionType)
        {
            // The cached systems already include connector-derived ones after In/NotIn resolution,
            // so only the cached systems are returned.
            var caps1 = actionSystemCache.Value.TryGetValue(actionType, out var caps)
                ? caps : Enumerable.Empty<KnownSystem>();

            // On a hit, the cached set itself is what gets enumerated.
            return caps1.Distinct();
        }

        private IEnumerable<Type> GetAllActionsByConnector(Type connectorType)
        {
            // Reverse lookup that scans every action entry for the exact connector type.
            return systemToActionCache.Value
                .Where(kvp => kvp.Value.Contains(connectorType))
                .Select(kvp => kvp.Key);
        }
        
        public IEnumerable<Type> GetConnectorsByAction(Type actionType)
        {
            // On a hit, the cached set itself is returned, not a copy.
            if (!systemToActionCache.Value.TryGetValue(actionType, out var caps))
                return Enumerable.Empty<Type>();
            return caps;
        }

        /// <summary>
        /// Applies three gates. If the action declares capabilities directly, they must include
        /// this one. Each command must declare the capability. When a system is given, the action's
        /// resolved systems must contain it. An action with no direct capability entry skips the
        /// first gate.
        /// </summary>
        public IEnumerable<Type> GetCompatibleCommandsForAction(Type actionType, ActionCapability capability, KnownSystem? system)
        {
            // Example: an action declaring only capability X, queried for Y, returns an empty
            // sequence before any command is examined.
            if (actionCapabilityCache.Value.TryGetValue(actionType, out var actionCaps) &&
                !actionCaps.Contains(capability))
                return Enumerable.Empty<Type>();
            return GetAllConnectorsByAction(actionType).Where(type =>
            {
                // A command missing from the cache is tested against a new empty set, so Contains
                // fails and the OR short-circuits before actionCaps1 is read. Builders store only
                // non-empty sets, so whenever the Any test is reached it holds.
                if (!(commandCapabilityCache.Value.TryGetValue(type, out var actionCaps1) ?
                          actionCaps1 : new HashSet<ActionCapability>()).Contains(capability) ||
                    !(actionCaps1.Any())) return false;
                // This check depends only on the action, so it gives the same answer for every
                // command.
                var systems = GetSystemsByAction(actionType);
                // A null system accepts every command that passed the capability test.
                return !system.HasValue || systems.Contains(system.Value);
            });
        }

        private IEnumerable<Type> GetAllConnectorsByAction(Type a)
        {
            // Holds the command types found on the action's properties. Actions with no command
            // property have no entry.
            if (!systemToConnectorCache.Value.TryGetValue(a, out var commands))
                return Enumerable.Empty<Type>();
            return commands;
        }
        
        private static bool InternalMatch(List<ActionSearchUtils.ExpandedWord> searchWords, IEnumerable<string> values, CancellationToken canceled)
        {
            // Returns true when some value, tokenized the same way as the search, matches all
            // search words in order, that is, when its in-order match count equals the number of
            // words. An empty values sequence gives false. The cancellation token is passed on to
            // the matcher.
            return values.Select(value => ActionSearchUtils.TokenizeExpandQuery(value, false))
                .Any(tokens => ActionSearchUtils.InorderMatchCount(searchWords, tokens, canceled) == searchWords.Count);
        }

        /// <summary>
        /// For each action with the capability, keeps those of its connectors that also serve the
        /// system, then applies the rules for this capability and system. Example: X uses C1 and
        /// C2, Y uses C2 and C3, and only C2 and C3 serve the system; the union before the rules is
        /// {C2, C3}.
        /// </summary>
        public List<Type> GetCompatibleConnectors(ActionCapability capability, KnownSystem system)
        {
            // Materialized once as an array because it is intersected once per action.
            var systemConnectors = GetConnectorsBySystem(system);

            var actions = GetActionsByCapability(capability);
            var compatibleConnectors = new HashSet<Type>();

            foreach (var action in actions)
            {
                var byAction = Enumerable.Intersect<Type>(GetConnectorsByAction(action), systemConnectors);
                // The HashSet drops connectors reached through more than one action.
                compatibleConnectors.UnionWith(byAction);
            }

            // The set holds connector types only, so FilterByRules applies each rule's connector
            // filter.
            return FilterByRules(compatibleConnectors, capability, system);
        }
        
        public List<Type> GetCompatibleActions(ActionCapability capability, KnownSystem system)
        {
            // Get base capability and system compatible actions
            var actionsByCapability = GetActionsByCapability(capability);
            // The intersection with the capability list is deferred until FilterByRules
            // materializes it.
            var actionsBySystem = GetActionsBySystem(system);
            var baseCompatible = actionsByCapability.Intersect(actionsBySystem);
            
            // Apply constraint rules
            return FilterByRules(baseCompatible, capability, system);
        }
        
        /// <summary>
        /// Rules apply in list order, each narrowing the previous result. The item kind is detected
        /// again before every rule. If any item is a DataConnectorBase type, the connector filter
        /// runs on all items; otherwise, if any item is an ActionBase type, the action filter runs;
        /// otherwise the rule does nothing. Once a rule empties the list, later rules find no
        /// items.
        /// </summary>
        private static List<Type> FilterByRules(IEnumerable<Type> items, ActionCapability capability, 
            KnownSystem system)
        {
            // Applying rules one by one: rule.ConnectorFilter when the list holds connectors,
            // otherwise rule.ActionFilter when it holds actions.
            var result = items.ToList();
            
            // Applicability depends only on capability and system, so it is decided once, before
            // any item is examined.
            var applicableRules = CapabilityRules.Rules.Where(rule => rule.IsApplicable(capability, system)).ToList();
            // With no applicable rule, the items come back unchanged as a new list.
            if (!applicableRules.Any()) return result;

            foreach (var rule in applicableRules)
            {
                if (result.Any(t => typeof(DataConnectorBase).IsAssignableFrom(t)))
                    result = result.Where(rule.ConnectorFilter).ToList();
                else if (result.Any(t => typeof(ActionBase).IsAssignableFrom(t)))
                    result = result.Where(rule.ActionFilter).ToList();
            }
            
            return result;
        }
        
        /// <summary>
        /// Candidate capabilities come from every action that uses this connector, covering their
        /// own capabilities and their commands'. A candidate survives if GetCompatibleConnectors
        /// returns this connector for at least one of the connector's systems. A connector with no
        /// resolved systems yields an empty set. Each check rebuilds the compatible list, so the
        /// cost grows with capabilities times systems.
        /// </summary>
        public IEnumerable<ActionCapability> GetCapabilitiesByConnector(Type connectorType)
        {
            // Инвертированный поиск: собираем capabilities действий, работающих со связкой,
            // и оставляем те, для которых правила признают эту связку совместимой.
            var capSet = new HashSet<ActionCapability>();
            var actions = GetAllActionsByConnector(connectorType);
            foreach (var action in actions)
            {
                var actionCaps = GetCapabilitiesByAction(action);
                capSet.UnionWith(actionCaps);
            }

            var result = new HashSet<ActionCapability>();
            // An array, so the systems are looked up once and reused for every capability.
            var systems = GetSystemsByConnector(connectorType).ToArray();
            foreach (var cap in capSet)
            {
                foreach (var system in systems)
                {
                    var connectors = GetCompatibleConnectors(cap, system);
                    if (!connectors.Contains(connectorType)) continue;
                    result.Add(cap);
                    // One compatible system is enough; break skips the remaining systems for this
                    // capability.
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// For each supported capability and each of the connector's systems, collects the
        /// rule-compatible actions that use this connector, plus every command type of those
        /// actions. The same actions recur across capability and system pairs, which the HashSets
        /// deduplicate. Connectors always holds just the queried type.
        /// </summary>
        public CapabilityResult GetConnectorCapabilities(Type connectorType)
        {
            var conn = connectorType;

            var result = new CapabilityResult();
            var temp = GetCapabilitiesByConnector(conn);
            var systems = GetSystemsByConnector(conn).ToArray();

            var actions = new HashSet<Type>();
            var commands = new HashSet<Type>();
            foreach (var cap in temp)
            {
                foreach (var system in systems)
                {
                    // GetCompatibleActions can return actions that reach the system through other
                    // connectors; the Where keeps only those that list this one.
                    var compatibleActions = GetCompatibleActions(cap, system)
                        .Where(a => GetConnectorsByAction(a).Contains(conn));

                    foreach (var act in compatibleActions)
                    {
                        actions.Add(act);
                        commands.UnionWith(GetAllConnectorsByAction(act));
                    }
                }
            }

            result.Actions = actions.ToArray();
            result.Commands = commands.ToArray();
            result.Connectors = new[] { conn };

            return result;
        }

        #endregion

        #region Public Utility Methods

        public static ActionCapability[] GetAllCapabilities()
        {
            // Distinct: a value the enum names more than once (an alias) is listed once
            return Enum.GetValues(typeof(ActionCapability)).Cast<ActionCapability>().Distinct().ToArray();
        }
        
        /// <summary>
        /// Same as GetAllCapabilities, applied to KnownSystem.
        /// </summary>
        public static KnownSystem[] GetAllSystems()
        {
            return Enum.GetValues(typeof(KnownSystem)).Cast<KnownSystem>().Distinct().ToArray();
        }
        
        /// <summary>
        /// Candidate systems come from the actions that have the capability. A candidate is kept
        /// when GetCompatibleActions for this capability and system is non-empty after the rules.
        /// That test asks whether any action survives, not whether the current action does. A
        /// rejected system is tested again whenever another action lists it.
        /// </summary>
        public KnownSystem[] GetSystemsByCapability(ActionCapability capability)
        {
            var systems = new HashSet<KnownSystem>();
            
            foreach (var action in GetActionsByCapability(capability))
            {
                foreach (var system in GetSystemsByAction(action))
                {
                    // Skip if we already have this system
                    if (systems.Contains(system)) continue;
                    
                    // Add if this action is compatible with capability-specific rules
                    if (GetCompatibleActions(capability, system).Any())
                    {
                        systems.Add(system);
                    }
                }
            }
            
            return systems.ToArray();
        }
        
        /// <summary>
        /// Mirror of GetSystemsByCapability. Candidate capabilities come from the system's actions,
        /// and each is kept when any action survives the rules for that capability and system.
        /// </summary>
        public ActionCapability[] GetCapabilitiesBySystem(KnownSystem system)
        {
            var capabilities = new HashSet<ActionCapability>();
            
            foreach (var action in GetActionsBySystem(system))
            {
                foreach (var capability in GetCapabilitiesByAction(action))
                {
                    if (capabilities.Contains(capability)) continue;
                    if (GetCompatibleActions(capability, system).Any())
                    {
                        capabilities.Add(capability);
                    }
                }
            }
            
            return capabilities.ToArray();
        }
        
        public IEnumerable<KnownSystem> GetSystemsByConnector(Type connectorType)
        {
            // On a hit, the cached set itself is returned.
            if (connectorSystemCache.Value.TryGetValue(connectorType, out var systems))
                return systems;
            return Enumerable.Empty<KnownSystem>();
        }
        #endregion

        #region Cache Building

        /// <summary>
        /// Reads ActionCapabilityAttribute from every command type. Repeated codes collapse in the
        /// HashSet. Commands without any code get no entry, so lookups miss rather than return an
        /// empty set.
        /// </summary>
        private Dictionary<Type, ISet<ActionCapability>> BuildCommandCapabilityCache()
        {
            var cache = new Dictionary<Type, ISet<ActionCapability>>();

            var actionTypes = allCommandTypes.Value;

            foreach (var actionType in actionTypes)
            {
                var attributes = actionType.GetCustomAttributes<ActionCapabilityAttribute>();
                var capabilities = new HashSet<ActionCapability>();

                foreach (var attr in attributes)
                {
                    capabilities.Add(attr.CapabilityCode);
                }

                if (capabilities.Any())
                {
                    cache[actionType] = capabilities;
                }
            }

            return cache;
        }

        /// <summary>
        /// Same procedure as the command table, over the action list. Every capability query builds
        /// this table first.
        /// </summary>
        private Dictionary<Type, ISet<ActionCapability>> BuildActionCapabilityCache()
        {
            var cache = new Dictionary<Type, ISet<ActionCapability>>();

            var actionTypes = allActionTypes.Value;

            foreach (var actionType in actionTypes)
            {
                var attributes = actionType.GetCustomAttributes<ActionCapabilityAttribute>();
                var capabilities = new HashSet<ActionCapability>();

                foreach (var attr in attributes)
                {
                    capabilities.Add(attr.CapabilityCode);
                }

                if (capabilities.Any())
                {
                    cache[actionType] = capabilities;
                }
            }

            return cache;
        }

        /// <summary>
        /// Each connector's attributes are resolved on their own, unlike the action table, which
        /// pools attributes from several types.
        /// </summary>
        private Dictionary<Type, ISet<KnownSystem>> BuildConnectorSystemCache()
        {
            var cache = new Dictionary<Type, ISet<KnownSystem>>();

            var connectorTypes = allDataConnectorsTypes.Value;

            foreach (var connType in connectorTypes)
            {
                var attributes = connType.GetCustomAttributes<SystemAttribute>();
                var systems = GetIntersectedSystems(attributes).ToHashSet();
                    
                if (systems.Any())
                {
                    cache[connType] = systems;
                }
            }

            return cache;
        }

        /// <summary>
        /// A generic argument can be a base connector type, and every registered connector
        /// assignable to it is added. Example: an action whose ForAll interface names an abstract
        /// base connector gets every concrete subclass of that base found in
        /// allDataConnectorsTypes. Arguments that are not DataConnectorBase types are skipped.
        /// </summary>
        private Dictionary<Type, ISet<Type>> BuildSystemToActionCache()
        {
            var cache = new Dictionary<Type, ISet<Type>>();

            var actionTypes = allActionTypes.Value.Where(a => typeof(ActionBase).IsAssignableFrom(a));

            foreach (var actionType in actionTypes)
            {
                var systems = new HashSet<Type>();

                // Check for generic ForAll* interface implementations
                var interfaces = actionType.GetInterfaces();
                // Matches on the name prefix of the generic definition, so any generic interface
                // whose name begins with ForAll is included.
                // The built contracts type an action's connectors with IActionWithDataConnector<T1, ...> (004
                // Actions/IActionWithDataConnectorOf.cs), the ForAll* interfaces of this version under another name.
                foreach (var iface in interfaces.Where(a => a.IsGenericType &&
                                                            (a.GetGenericTypeDefinition().Name.StartsWith("ForAll") ||
                                                             a.GetGenericTypeDefinition().Name.StartsWith("IActionWithDataConnector`"))))
                {
                    var genericArgs = iface.GetGenericArguments()
                        .Where(ga => typeof(DataConnectorBase).IsAssignableFrom(ga));

                    foreach (var connType in genericArgs)
                    {
                        // Hidden connectors and connectors without a display name are absent from
                        // this list, so they never appear even when their base type is named.
                        foreach (var implType in allDataConnectorsTypes.Value)
                        {
                            if (connType.IsAssignableFrom(implType) && !implType.IsAbstract)
                            {
                                systems.Add(implType);
                            }
                        }
                    }
                }

                if (systems.Any())
                {
                    cache[actionType] = systems;
                }
            }

            return cache;
        }

        /// <summary>
        /// A property counts only when its declared type is exactly one of the concrete command
        /// types. Properties typed as an interface or base class do not match. GetProperties
        /// without flags returns only public properties. Several properties of one type produce a
        /// single entry.
        /// </summary>
        private Dictionary<Type, ISet<Type>> BuildSystemToConnectorCache()
        {
            var cache = new Dictionary<Type, ISet<Type>>();

            var actionTypes = allActionTypes.Value.Where(a => typeof(ActionBase).IsAssignableFrom(a));

            foreach (var actionType in actionTypes)
            {
                var commands = new HashSet<Type>();

                foreach (var property in actionType.GetProperties().Where(IsCommandProperty))
                {
                    commands.Add(property.PropertyType);
                }

                if (commands.Any())
                {
                    cache[actionType] = commands;
                }
            }

            return cache;
        }

        /// <summary>
        /// Inverts the action-to-commands table. When several actions use the same command type,
        /// each occurrence overwrites the previous one, so only the action enumerated last remains.
        /// </summary>
        private Dictionary<Type, Type> BuildConnectorActionCache()
        {
            var cache = new Dictionary<Type, Type>();

            foreach (var entry in systemToConnectorCache.Value)
            {
                foreach (var connectorType in entry.Value)
                {
                    cache[connectorType] = entry.Key; // linking command with its action
                }
            }

            return cache;
        }

        /// <summary>
        /// Works in two passes: all inclusion attributes are unioned first, then each NotIn removes
        /// its systems, so exclusion wins whatever the attribute order. Example: In(A,B) with
        /// NotIn(B) gives {A}, and NotIn alone gives an empty array. Any mode outside the five
        /// handled ones throws.
        /// </summary>
        private static KnownSystem[] GetIntersectedSystems(IEnumerable<SystemAttribute> attrs)
        {
            var intersected = new HashSet<KnownSystem>();
            var inList = new List<SystemAttribute>();
            var exList = new List<SystemAttribute>();
            foreach (var attr in attrs)
            {
                switch (attr.Mode)
                {
                    case SystemAttributeMode.In:
                    case SystemAttributeMode.AllDB:
                    case SystemAttributeMode.AllEmail:
                    case SystemAttributeMode.NotInAll:
                        inList.Add(attr);
                        break;
                    case SystemAttributeMode.NotIn:
                        exList.Add(attr);
                        break;
                    default:
                        // The exception propagates into the Lazy factory that called this method,
                        // failing that cache.
                        throw new ArgumentOutOfRangeException(nameof(attr), $"Unknown mode: {attr.Mode}");
                }
            }
            
            foreach (var inAttr in inList)
            {
                switch (inAttr.Mode)
                {
                    case SystemAttributeMode.In:
                        foreach (var system in inAttr.Systems)
                            intersected.Add(system);
                        break;
                    // The list of systems on an AllDB attribute is not consulted.
                    case SystemAttributeMode.AllDB:
                    {
                        foreach (var system in KnownSystemRepository.DatabaseSystems)
                            intersected.Add(system);
                        break;
                    }
                    case SystemAttributeMode.NotInAll:
                    {
                        // Takes all database systems minus the attribute's own list, and these
                        // count as inclusions.
                        foreach (var system in KnownSystemRepository.DatabaseSystems.Except(inAttr.Systems))
                            intersected.Add(system);
                        break;
                    }
                    case SystemAttributeMode.AllEmail:
                    {
                        // AllEmail subtracts its listed systems from the email set, in the same
                        // way NotInAll does for databases.
                        foreach (var system in KnownSystemRepository.EmailSystems.Except(inAttr.Systems))
                            intersected.Add(system);
                        break;
                    }
                }
            }

            foreach (var exAttr in exList)
            {
                if (exAttr.Mode != SystemAttributeMode.NotIn)
                    throw new ArgumentOutOfRangeException(nameof(exAttr), $"Unknown mode: {exAttr.Mode}");
                foreach (var system in exAttr.Systems)
                    intersected.Remove(system);
            }
            
            return intersected.ToArray();
        }

        #endregion

        #region Capability Snapshot / Export
        
        /// <summary>
        /// Builds the whole text in memory and writes it in one call, replacing any existing file.
        /// Encoding.UTF8 emits a byte-order mark. The Generated line uses local time, so two
        /// exports of identical types differ on that line.
        /// </summary>
        public void ExportSnapshot(string filePath)
        {
            var sb = new StringBuilder("Action Capability Matrix");
            sb.AppendLine();
            sb.AppendLine("Format: Action | Command → Connector | System");
            sb.AppendLine("- Action: ActionType (HelpTopic) | Capabilities");
            sb.AppendLine("- Command → Connector: CommandType (HelpTopic) | Capabilities | Connector System [CapabilityCode: Description]");
            sb.AppendLine("- System: SystemTitle (Code)");
            sb.AppendLine();
            sb.AppendLine("Column layout: columns 4-6 repeat for multi-connector rows.");
            sb.AppendLine("First row per action carries Action/Capabilities/System and first connector.");
            sb.AppendLine("Connector Only rows set Action/Capabilities/System to empty and fill in only the connector columns.");
            sb.AppendLine();
            sb.AppendLine($"Generated: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            
            // The snapshot runs the regular queries, so this call builds most caches if they are
            // not built yet.
            var actions = BuildSnapshotActions();
            
            sb.AppendLine("Summary");
            sb.AppendLine($"Actions: {actions.Count}");
            // Counts command entries per action, so a command used by two actions is counted
            // twice.
            sb.AppendLine($"Commands: {actions.Sum(a => a.Connectors.Count)}");
            // Counts the union of the action-level lists and the per-command lists, deduplicated.
            sb.AppendLine($"Capabilities: {actions.SelectMany(a => a.AllCapabilities).Distinct().Count()}");
            sb.AppendLine($"Systems: {actions.SelectMany(a => a.DistinctSystems).Distinct().Count()}");
            sb.AppendLine();
            
            sb.AppendLine("Action Matrix");
            sb.AppendLine("Action | Capabilities | System | Command | Capabilities | Connector | Code | Description");
            sb.AppendLine("--|--|--|--|--|--|--|--");
            
            // Sorted by help topic. Actions with commands emit one block per command; actions
            // without commands emit a single block.
            foreach (var action in actions.OrderBy(a => a.ActionHT))
            {
                if (action.Connectors.Any())
                {
                    for (int i = 0; i < action.Connectors.Count; i++)
                    {
                        var conn = action.Connectors[i];
                        sb.AppendLine("--|--|--|--|--|--|--|--");
                        // Only the first command block carries the action header with its command
                        // count.
                        if (i == 0)
                        {
                            sb.AppendLine($"({action.Connectors.Count} connectors) | {EscapeMarkdown(action.ActionHT)} | {EscapeMarkdown(action.DisplayName)} | ");
                        }
                        sb.AppendLine($" |  |  | {EscapeMarkdown(conn.CommandHT)} | ");
                        
                        sb.AppendLine("Capabilities:");
                        if (conn.Capabilities.Any())
                        {
                            foreach (var cap in conn.Capabilities)
                            {
                                sb.AppendLine($" |  |  | {EscapeMarkdown(cap.ToString())} | | {EscapeMarkdown(Morph.CSContracts.Util.EnumUtil.GetEnumDescription(cap))}");
                            }
                        }
                        else
                        {
                            sb.AppendLine($" |  |  | none | ");
                        }

                        sb.AppendLine(" |  |  |  | ");
                        // Systems belong to the action, so they are listed under the first command
                        // block only.
                        if (i == 0)
                        {
                            sb.AppendLine("|  |  | Systems (" + action.Systems.Count.ToString() + ") | | ");
                            if (action.Systems.Any())
                            {
                                foreach (var sys in action.Systems)
                                {
                                    sb.AppendLine($" |  |  | {EscapeMarkdown(sys.ToString())} | | {EscapeMarkdown(Morph.CSContracts.Util.EnumUtil.GetEnumDescription(sys))}");
                                }
                            }
                            else
                            {
                                sb.AppendLine($" |  |  | none | ");
                            }
                            sb.AppendLine(" |  |  |  | ");
                        }
                        sb.AppendLine("--|--|--|--|--|--|--|--");
                    }
                }
                else
                {
                    sb.AppendLine("--|--|--|--|--|--|--|--");
                    sb.AppendLine($"{EscapeMarkdown(action.ActionHT)} | {EscapeMarkdown(action.DisplayName)} | --- | {EscapeMarkdown(action.ActionHT)} |  |  |  | ");
                    sb.AppendLine("Capabilities:");
                    if (action.CapabilitiesDirect.Any())
                    {
                        foreach (var cap in action.CapabilitiesDirect)
                        {
                            sb.AppendLine($" |  |  | {EscapeMarkdown(cap.ToString())} | | {EscapeMarkdown(Morph.CSContracts.Util.EnumUtil.GetEnumDescription(cap))}");
                        }
                    }
                    else
                    {
                        sb.AppendLine($" |  |  | none | ");
                    }
                    sb.AppendLine(" |  |  |  | ");
                    
                    sb.AppendLine("Capabilities:");
                    if (action.Systems.Any())
                    {
                        foreach (var sys in action.Systems)
                        {
                            sb.AppendLine($" |  |  | {EscapeMarkdown(sys.ToString())} | | {EscapeMarkdown(Morph.CSContracts.Util.EnumUtil.GetEnumDescription(sys))}");
                        }
                    }
                    else
                    {
                        sb.AppendLine($" |  |  | none | ");
                    }
                    sb.AppendLine(" |  |  |  | ");
                    sb.AppendLine("--|--|--|--|--|--|--|--");
                }
            }
            
            sb.AppendLine("--|--|--|--|--|--|--|--");
            sb.AppendLine();
            sb.AppendLine("End of Action Capability Matrix");
            
            // Any I/O failure surfaces from here, after all the text has been built.
            System.IO.File.WriteAllText(filePath, sb.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// Produces one entry per registered action, in reflection order. Commands keep one entry
        /// per command type, with no grouping, unlike the CSV builder.
        /// </summary>
        private List<SnapshotAction> BuildSnapshotActions()
        {
            var actionsData = new List<SnapshotAction>();

            foreach (var actionType in allActionTypes.Value)
            {
                var action = new SnapshotAction();
                var helpTopicAttr = actionType.GetCustomAttribute<HelpTopicAttribute>();
                // Falls back to the type name when no help topic is set; this value is also the
                // export's sort key.
                action.ActionHT = helpTopicAttr?.HelpTopic ?? actionType.Name;
                action.DisplayName = ContractsUtil.GetDisplayName(actionType);

                // GetCapabilitiesByAction already merges in command capabilities, so this list is
                // not limited to the action's own attribute.
                action.CapabilitiesDirect.AddRange(GetCapabilitiesByAction(actionType));
                action.Systems.AddRange(GetSystemsByAction(actionType));

                foreach (var commCon in GetAllConnectorsByAction(actionType))
                {
                    var commandGroup = new SnapshotCommand();
                    var helpTopicAttr1 = commCon.GetCustomAttribute<HelpTopicAttribute>();
                    // Falls back to "Command." plus the type name when the command has no help
                    // topic.
                    commandGroup.CommandHT = helpTopicAttr1?.HelpTopic ?? "Command." + commCon.Name;

                    // Commands without declared capabilities keep an empty list and print "none".
                    if (commandCapabilityCache.Value.TryGetValue(commCon, out var commandCaps))
                    {
                        commandGroup.Capabilities.AddRange(commandCaps);
                    }

                    action.Connectors.Add(commandGroup);
                }

                actionsData.Add(action);
            }

            return actionsData;
        }

        private static string EscapeMarkdown(string? value)
        {
            // Backslashes are doubled first, so backslashes added by the later replacements are
            // not doubled again. Example: a, pipe, b, CR, LF, c becomes a, backslash, pipe, b,
            // space, c. The pipe is escaped so it cannot split a column, CR is dropped and LF
            // becomes a space.
            if (string.IsNullOrEmpty(value)) return string.Empty;
            return value.Replace("\\", "\\\\").Replace("|", "\\|").Replace("\r", "").Replace("\"", "\\\"").Replace("\n", " ");
        }

        // Groups commands by help topic and narrows the systems of the action and of each command
        // to those for which the compatibility rules accept the action.
        private List<SnapshotAction> BuildCsvSnapshotActions()
        {
            // Unlike the text builder, every system list produced here is sorted by enum
            // description.
            var actionsData = new List<SnapshotAction>();

            foreach (var actionType in allActionTypes.Value)
            {
                var action = new SnapshotAction();
                var helpTopicAttr = actionType.GetCustomAttribute<HelpTopicAttribute>();
                action.ActionHT = helpTopicAttr?.HelpTopic ?? actionType.Name;
                action.DisplayName = ContractsUtil.GetDisplayName(actionType);
                
                // Actions whose help topic equals one of these three group names are left out of
                // the CSV.
                if (action.ActionHT == "Morph.CSContracts.Actions") continue;
                if (action.ActionHT == "DataConnectors") continue;
                if (action.ActionHT == "Abstract connectors") continue;

                action.CapabilitiesDirect.AddRange(GetCapabilitiesByAction(actionType));
                var actionSystems = GetSystemsByAction(actionType).Distinct().ToList();
                var commConns = GetAllConnectorsByAction(actionType);
                // Keys ignore case, so command types whose help topics differ only in case share
                // one group.
                var commandsByName = new Dictionary<string, SnapshotCommand>(StringComparer.OrdinalIgnoreCase);

                foreach (var commCon in commConns)
                {
                    var commandName = commCon.GetCustomAttribute<HelpTopicAttribute>()?.HelpTopic ?? "Command." + commCon.Name;
                    // The first command with a given name creates the group and fixes its position
                    // in the output.
                    if (!commandsByName.TryGetValue(commandName, out var commandGroup))
                    {
                        commandGroup = new SnapshotCommand();
                        commandGroup.CommandHT = commandName;
                        commandsByName[commandName] = commandGroup;
                        action.Connectors.Add(commandGroup);
                    }

                    if (commandCapabilityCache.Value.TryGetValue(commCon, out var commandCaps))
                    {
                        commandGroup.Capabilities.AddRange(commandCaps);
                    }
                }

                foreach (var commandGroup in action.Connectors)
                {
                    // Merged groups can repeat capabilities, so they are deduplicated once before
                    // the system checks below.
                    commandGroup.Capabilities = commandGroup.Capabilities.Distinct().ToList();
                }

                // Combines the action's capabilities with every group's capabilities and
                // deduplicates them; these are the candidates for deciding the action's systems.
                var actionCaps = action.CapabilitiesDirect
                    .Concat(action.Connectors.SelectMany(c => c.Capabilities))
                    .Distinct()
                    .ToList();

                // Memo of GetCompatibleActions per capability and system pair, local to this
                // action, so each pair runs the rule filtering at most once per action.
                var commandCommTypes = new Dictionary<ValueTuple<ActionCapability, KnownSystem>, List<Type>>();
                bool InCommands(ActionCapability cap, KnownSystem sys)
                {
                    var key = (cap, sys);
                    if (!commandCommTypes.TryGetValue(key, out var compatConns))
                    {
                        compatConns = GetCompatibleActions(cap, sys);
                        commandCommTypes[key] = compatConns;
                    }

                    // Passes only when this action survives the rules itself, not merely when some
                    // action does.
                    return compatConns.Contains(actionType);
                }

                var supportedSystems = new HashSet<KnownSystem>();
                foreach (var system in actionSystems)
                {
                    // A system is supported when at least one capability makes this action
                    // compatible there. With no capabilities, no system qualifies.
                    if (actionCaps.Any() && actionCaps.Any(cap => InCommands(cap, system)))
                    {
                        supportedSystems.Add(system);
                    }
                }

                // When no system qualifies, all resolved systems are kept so the row is not left
                // blank. Example: the rules reject the action for both A and B, yet A and B are
                // still listed. If the action has no resolved systems, the list stays empty.
                if (!supportedSystems.Any())
                {
                    supportedSystems.UnionWith(actionSystems);
                }

                action.Systems.AddRange(supportedSystems.OrderBy(a => EnumUtil.GetEnumDescription(a)));

                foreach (var commandGroup in action.Connectors)
                {
                    var commandCaps = commandGroup.Capabilities.Distinct().ToList();
                    // A command group without capabilities inherits the action's final system
                    // list.
                    if (!commandCaps.Any())
                    {
                        commandGroup.ConnectorSystems = action.Systems.ToList();
                    }
                    else
                    {
                        var connectorSystems = new HashSet<KnownSystem>();
                        // Only systems already supported for the action are tested, this time with
                        // the group's own capabilities.
                        foreach (var system in supportedSystems)
                        {
                            if (commandCaps.Any(cap => InCommands(cap, system)))
                            {
                                connectorSystems.Add(system);
                            }
                        }

                        // Falls back to the action's systems, mirroring the action-level fallback.
                        if (!connectorSystems.Any())
                        {
                            connectorSystems.UnionWith(action.Systems);
                        }

                        commandGroup.ConnectorSystems = connectorSystems.OrderBy(a => EnumUtil.GetEnumDescription(a)).ToList();
                    }
                }

                actionsData.Add(action);
            }

            return actionsData;
        }
        
        /// <summary>
        /// Returns the CSV text without writing a file. A header row comes first, then actions
        /// sorted by help topic. An action with commands gets one row per command group, and only
        /// its first row names the action. An action without commands gets one row with an empty
        /// Command field. Several capabilities or systems share one field, joined with semicolons.
        /// </summary>
        public string CopySnapshotCsv()
        {
            var snapshotActions = BuildCsvSnapshotActions();

            var csv = new StringBuilder();
            AppendCsvRow(csv, ["Action", "Command", "Capability", "Systems"]);
            
            foreach (var action in snapshotActions.OrderBy(a => a.ActionHT)) 
            {
                if (action.Connectors.Any())
                {
                    bool first = true;
                    foreach (var conn in action.Connectors)
                    {
                        var capsStr = conn.Capabilities.Any() ? string.Join("; ", conn.Capabilities.Distinct().Select(GetCapabilityDescription)) : string.Empty;
                        // An empty command system list falls back to the action's systems.
                        var systems = conn.ConnectorSystems.Any() ? conn.ConnectorSystems : action.Systems;
                        var systemsStr = systems.Any() ? string.Join("; ", systems.Distinct().Select(GetSystemName)) : string.Empty;
                        // The null-coalescing guards cover the nullable help-topic properties.
                        AppendCsvRow(csv, [(first ? action.ActionHT : string.Empty) ?? string.Empty, conn.CommandHT ?? string.Empty, capsStr, systemsStr]);
                        first = false;
                    }
                }
                else
                {
                    var capsStr = action.CapabilitiesDirect.Any()
                        ? string.Join("; ", action.CapabilitiesDirect.Distinct().Select(GetCapabilityDescription))
                        : string.Empty;
                    var systemsStr = action.Systems.Any()
                        ? string.Join("; ", action.Systems.Distinct().Select(GetSystemName))
                        : string.Empty;
                    AppendCsvRow(csv, [action.ActionHT ?? string.Empty, string.Empty, capsStr, systemsStr]);
                }
            }
            
            return csv.ToString();
        }

        // Matrix 'System Keywords' → one row per KnownSystem: description and joined keyword list.
        public string CopySystemKeywordMapCsv()
        {
            // Rows are sorted by system description. A null keyword array becomes an empty field,
            // and TrimEnd drops trailing whitespace left by the last keyword.
            var csv = new StringBuilder();
            AppendCsvRow(csv, ["System", "Keywords"]);
            foreach (var kvp in SystemCapabilityKeywords.SystemKeywordMap.OrderBy(a => EnumUtil.GetEnumDescription(a.Key)))
            {
                var sys = EnumUtil.GetEnumDescription(kvp.Key);
                var keywords = kvp.Value ?? Array.Empty<string>();
                var kwStr = string.Join("; ", keywords);
                kwStr = kwStr.TrimEnd();
                AppendCsvRow(csv, [sys, kwStr]);
            }
            return csv.ToString();
        }


        // Matrix 'Capability Keywords' → one row per ActionCapability: description and joined keyword list.
        public string CopyCapabilityKeywordMapCsv()
        {
            // Same layout as the system keyword export, keyed by capability description.
            var csv = new StringBuilder();
            AppendCsvRow(csv, ["Capability", "Keywords"]);
            foreach (var kvp in SystemCapabilityKeywords.CapabilityKeywordMap.OrderBy(kvp => EnumUtil.GetEnumDescription(kvp.Key)))
            {
                var cap = EnumUtil.GetEnumDescription(kvp.Key);
                var keywords = kvp.Value ?? Array.Empty<string>();
                var kwStr = string.Join("; ", keywords);
                kwStr = kwStr.TrimEnd();
                AppendCsvRow(csv, [cap, kwStr]);
            }
            return csv.ToString();
        }

        private static void AppendCsvRow(StringBuilder sb, string[] cols)
        {
            // Fields are escaped one by one and joined with commas. AppendLine ends each row with
            // Environment.NewLine, so the row separator depends on the platform.
            sb.AppendLine(string.Join(",", cols.Select(EscapeCsvField)));
        }

        // Wrap in double quotes if the field contains comma, quote, CR or LF, or starts or ends with a space,
        // and double any embedded quote characters.
        private static string EscapeCsvField(string? value)
        {
            // Null or empty becomes an empty, unquoted field. Example: say "hi" contains a quote,
            // so it becomes "say ""hi""" inside outer quotes.
            if (string.IsNullOrEmpty(value)) return string.Empty;
            bool needsQuoting = value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0
                || value.StartsWith(' ') || value.EndsWith(' ');
            string escaped = value.Replace("\"", "\"\"");
            return needsQuoting ? $"\"{escaped}\"" : escaped;
        }

        private IEnumerable<ActionCapability> GetCapabilitiesByConnectorType(Type t)
        {
            // Returns the cached set on a hit; commands without declared capabilities have no
            // entry.
            if (commandCapabilityCache.Value.TryGetValue(t, out var caps))
                return caps;
            return Enumerable.Empty<ActionCapability>();
        }

        private bool IsCommandProperty(PropertyInfo a)
        {
            // Exact type match, so properties typed as a base type or interface are not treated as
            // commands.
            return allCommandTypes.Value.Contains(a.PropertyType);
        }
 
        internal static string GetCapabilityDescription(ActionCapability a)
        {
            // The enum description text, used both as the CSV label and as the sort key for system
            // lists.
            return EnumUtil.GetEnumDescription(a);
        }
        
        internal static string GetSystemName(KnownSystem a)
        {
            // Same description lookup for KnownSystem, used when system names are joined into CSV
            // fields.
            return Morph.CSContracts.Util.EnumUtil.GetEnumDescription(a);
        }
        #endregion
        #region Snapshot Model
        
        /// <summary>
        /// Row model shared by the text and CSV exports.
        /// </summary>
        private sealed class SnapshotAction
        {
            /// <summary>
            /// Help topic or type name; both exports sort by it.
            /// </summary>
            public string? ActionHT { get; set; }

            public string? DisplayName { get; set; }

            /// <summary>
            /// Despite the name, it is filled from GetCapabilitiesByAction, so it also holds
            /// command capabilities.
            /// </summary>
            public List<ActionCapability> CapabilitiesDirect { get; set; } = [];
            public List<KnownSystem> Systems { get; set; } = [];
            /// <summary>
            /// Holds one entry per command type in the text export, and one per help-topic group in
            /// the CSV.
            /// </summary>
            public List<SnapshotCommand> Connectors { get; set; } = [];

            /// <summary>
            /// Feeds the distinct capability count in the text export's summary.
            /// </summary>
            public IEnumerable<ActionCapability> AllCapabilities => CapabilitiesDirect.Concat(Connectors.SelectMany(c => c.Capabilities)).Distinct();

            public IEnumerable<KnownSystem> DistinctSystems => Systems.Distinct();
        }

        /// <summary>
        /// ConnectorSystems is filled only by the CSV builder; the text export leaves it empty.
        /// </summary>
        private sealed class SnapshotCommand
        {
            public string? CommandHT { get; set; }
            public List<ActionCapability> Capabilities { get; set; } = [];
            public List<KnownSystem> ConnectorSystems { get; set; } = [];
        }

        #endregion
    }
}
