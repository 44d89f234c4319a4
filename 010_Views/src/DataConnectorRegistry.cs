/*
 * Builds a static catalogue of data connectors by reflection. Initialize takes the concrete
 * DataConnectorBase subclasses exported by the assembly defining ActionBase. It pairs each one
 * with editor types from the executing assembly, found by name and by TypeBindingAttribute, and
 * stores one ConnectorDefinition per connector in _lookup. It also fills the case-insensitive
 * lookup-name table read by FindTypeByName. Three lists are then cached from _lookup. Until
 * Initialize has run, the list getters return null and the lookups find nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;

internal static class DataConnectorRegistry
{
    private static List<ConnectorDefinition> _connectors;

    private static List<ConnectorDefinition> _editableConnectors;

    private static List<string> _categoryNames;

    /// <summary>
    /// Holds one entry per concrete connector type. GetConnector, GetConnectorsByCategory and all
    /// three cached lists read from it.
    /// </summary>
    private static readonly Dictionary<Type, ConnectorDefinition> _lookup = new Dictionary<Type, ConnectorDefinition>();

    // Lookup name -> editor type
    private static readonly Dictionary<string, Type> _parameterTypeByName = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

    public static List<ConnectorDefinition> GetConnectors()
    {
        return _connectors;
    }

    private static void SetConnectors(List<ConnectorDefinition> value)
    {
        _connectors = value;
    }

    public static List<ConnectorDefinition> GetEditableConnectors()
    {
        return _editableConnectors;
    }

    private static void SetEditableConnectors(List<ConnectorDefinition> value)
    {
        _editableConnectors = value;
    }

    public static List<string> GetCategoryNames()
    {
        return _categoryNames;
    }

    private static void SetCategoryNames(List<string> value)
    {
        _categoryNames = value;
    }

    public static void Initialize()
    {
        // Clearing first lets a repeated Initialize rebuild the table instead of throwing on
        // duplicate keys in _lookup.Add.
        _lookup.Clear();
        _parameterTypeByName.Clear();

        // Connector types come from the contracts assembly, while editors are searched only in the
        // assembly running this code.
        Assembly actionsAssembly = typeof(ActionBase).Assembly;
        Assembly telvoTraServicesAssembly = Assembly.GetExecutingAssembly();

        // Collect all concrete data connector types from the contracts assembly
        var dataConnectorTypes = actionsAssembly
            .GetExportedTypes()
            .Where(b => b.IsSubclassOf(typeof(DataConnectorBase)) && !b.IsAbstract);

        // Find all editor type bindings, grouped by the bound connector type
        Dictionary<Type, List<ColumnTypeInfo>> connectorBindings = telvoTraServicesAssembly
            .GetTypes()
            .Where(b => typeof(DataConnectorEditor).IsAssignableFrom(b))
            .SelectMany(b => b.GetCustomAttributes<TypeBindingAttribute>(false).Select(att => new Pair<Type, TypeBindingAttribute>(b, att)))
            .GroupBy(x => x.GetSecond().GetBoundType())
            .ToDictionary(
                g => g.Key,
                g => g.Select(att =>
                {
                    // Each binding becomes a ColumnTypeInfo with the attribute's label and the
                    // editor class carrying it as value type. For example, two editors bound to
                    // one connector give that connector a two-item list.
                    ColumnTypeInfo columnTypeInfo = new ColumnTypeInfo();
                    columnTypeInfo.SetLabel(att.GetSecond().GetLabel());
                    columnTypeInfo.SetValueType(att.GetFirst());
                    return columnTypeInfo;
                }).ToList()
            );
        // A duplicate lookup name throws here and aborts Initialize. At that point _lookup is
        // already cleared and the cached lists still hold their previous values.
        RegisterTypeNames(telvoTraServicesAssembly);

        foreach (Type dataConnectorBase in dataConnectorTypes)
        {
            // SingleOrDefault yields null when no editor's name equals the connector name plus the
            // resolved suffix, and throws when several do.
            Type dataConnectorType = telvoTraServicesAssembly.GetTypes().SingleOrDefault(b => typeof(DataConnectorEditor).IsAssignableFrom(b) && b.Name == dataConnectorBase.Name + ResourceStrings.ResolveString(548612944));

            // displayName comes from the connector name via StringUtil.RemoveIfEndsWith. Plus
            // another resolved suffix, it must match a DataConnectorEditorBase type name, with the
            // same null-or-throw behaviour.
            string displayName = StringUtil.RemoveIfEndsWith(dataConnectorBase.Name, ResourceStrings.ResolveString(548661541));
            Type list = telvoTraServicesAssembly.GetTypes().SingleOrDefault(f =>
                typeof(DataConnectorEditorBase).IsAssignableFrom(f) && f.Name == displayName + ResourceStrings.ResolveString(548589402)
            );
            // Get display metadata from the connector
            DataConnectorClassAttribute info = ContractsUtil.GetDataConnectorClass(dataConnectorBase);

            // The false flag ignores inherited attributes, so only connectors declaring
            // CapsuleCapableConnectorAttribute themselves become read-only.
            bool hasCapsule = dataConnectorBase.GetCustomAttribute<CapsuleCapableConnectorAttribute>(false) != null;

            ConnectorDefinition dataConnectorInfo = new ConnectorDefinition();
            dataConnectorInfo.DisplayName = ContractsUtil.GetDisplayName(dataConnectorBase);
            dataConnectorInfo.SetTypeName(info.Class);
            // The description falls back to the class name. For example, an empty CategoryName
            // makes the description equal to Class.
            dataConnectorInfo.SetDescription(string.IsNullOrEmpty(info.CategoryName)
                ? info.Class
                : info.CategoryName);
            dataConnectorInfo.IsEditable = info.IsEditable;
            dataConnectorInfo.DataConnectorType = dataConnectorBase;
            dataConnectorInfo.SetSourceType(dataConnectorType);
            dataConnectorInfo.SetTargetType(list);
            dataConnectorInfo.SetIsRequired(ContractsUtil.HasTopmostAttribute(dataConnectorBase));
            dataConnectorInfo.SetIsHidden(ContractsUtil.IsHiddenFeature(dataConnectorBase));
            dataConnectorInfo.SetIsReadOnly(hasCapsule);
            // Connectors with no TypeBindingAttribute editor get no bindings added.
            if (connectorBindings.TryGetValue(dataConnectorBase, out List<ColumnTypeInfo> bindings))
            {
                // Copy the bindings into the data connector's own list
                dataConnectorInfo.GetValueItems().AddRange(bindings);
            }

            // Exported types are distinct, so each connector type is added once per Initialize.
            _lookup.Add(dataConnectorBase, dataConnectorInfo);
        }

        // The cached lists are computed only after every connector is in _lookup, since each one
        // queries the whole table.
        SetConnectors(GetUniqueListOfDataConnectorInfos());
        SetEditableConnectors(GetUniqueListOfDataConnectorInfosExceptHidden());
        SetCategoryNames(GetListOfConnectorStringsToSkip());
    }

    /// <summary>
    /// Scans the assembly for editor types (implementations of <see cref="DataConnectorEditor"/>) decorated
    /// with <see cref="LookupNameAttribute"/> and populates <see cref="_parameterTypeByName"/>.
    /// </summary>
    internal static void RegisterTypeNames(Assembly assembly)
    {
        // Clearing first means calling this for another assembly replaces the table instead of
        // merging into it.
        _parameterTypeByName.Clear();

        foreach (Pair<Type, string> att in assembly.GetTypes()
            .Where(x => typeof(DataConnectorEditor).IsAssignableFrom(x))
            .SelectMany(y =>
            {
                Type t = y;
                return t.GetCustomAttributes<LookupNameAttribute>(false)
                        .Select(e => new Pair<Type, string>(t, e.GetLookupName()));
            }))
        {
            // Duplicate lookup names are not allowed
            if (_parameterTypeByName.TryGetValue(att.GetSecond(), out Type existingType))
            {
                // The table ignores case, so "Text" and "text" also collide. The first
                // registration stays and the exception ends the scan.
                throw new InvalidOperationException(
                    $"Duplicate {nameof(LookupNameAttribute)} value \"{att.GetSecond()}\" detected: " +
                    $"{existingType.Name} and {att.GetFirst().Name} both claim this type name."
                );
            }

            _parameterTypeByName.Add(att.GetSecond(), att.GetFirst());
        }
    }

    /// <summary>
    /// Returns the <see cref="Type"/> registered for the given lookup name,
    /// or <c>null</c> if no type with that name exists.
    /// </summary>
    internal static Type FindTypeByName(string behavioralParameterTypeName)
    {
        // Null and empty names return early, because a dictionary lookup with a null key throws.
        if (string.IsNullOrEmpty(behavioralParameterTypeName))
        {
            return null;
        }
        // Matching ignores case, and an unknown name yields null.
        return _parameterTypeByName.GetValueOrDefault(behavioralParameterTypeName);
    }

    public static ConnectorDefinition GetConnector(Type dataConnectorType)
    {
        // Returns null for any unregistered type, which includes every type before Initialize has
        // run.
        if (_lookup.ContainsKey(dataConnectorType))
        {
            return _lookup[dataConnectorType];
        }

        return null;
    }

    public static List<ConnectorDefinition> GetConnectorsByCategory(string categoryName)
    {
        // Compares type names with case-sensitive ordinal ==, drops hidden connectors and sorts by
        // DisplayName. An unknown category gives an empty list.
        return _lookup.Where(b => b.Value.GetTypeName() == categoryName && !b.Value.GetIsHidden())
            .Select(b => b.Value)
            .OrderBy(b => b.DisplayName)
            .ToList();
    }

    private static List<ConnectorDefinition> GetUniqueListOfDataConnectorInfos()
    {
        // This list holds only the visible connectors of one resolved category, not every
        // connector.
        return GetConnectorsByCategory(ResourceStrings.ResolveString(548605450));
    }

    private static List<ConnectorDefinition> GetUniqueListOfDataConnectorInfosExceptHidden()
    {
        // Category plays no part here: any connector flagged editable and not hidden is included,
        // sorted by DisplayName.
        return _lookup.Where(
                b => b.Value.IsEditable
                && !b.Value.GetIsHidden()
            )
            .Select(b => b.Value)
            .OrderBy(b => b.DisplayName)
            .ToList();
    }

    private static List<string> GetListOfConnectorStringsToSkip()
    {
        // The result is the distinct type names of visible connectors in sorted order. A name used
        // only by hidden connectors is left out.
        return _lookup.Where(b => !b.Value.GetIsHidden()).Select(b => b.Value.GetTypeName()).Distinct().OrderBy(b => b).ToList();
    }
}
