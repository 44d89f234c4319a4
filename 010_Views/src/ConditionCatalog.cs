/*
 * Keeps a static registry of condition kinds, built once in the static constructor. Each entry
 * pairs a resolved display name with its condition type and an optional editor control type.
 * Callers filter the display names by column type, then turn a chosen name back into a condition
 * instance or an editor through Activator. Every lookup goes by display name, so the resource IDs
 * passed to AddCondition and those listed in GetAllowedConditionNames must resolve to matching
 * strings.
 */
using Morph.Conditions;
using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Linq;

internal static class ConditionCatalog
{
    /// <summary>
    /// Insertion order is the order names come back in, filtered or not, because filtering walks
    /// this list rather than allowedNames.
    /// </summary>
    private static List<DisplayTypeInfo> _conditions;

    static ConditionCatalog()
    {
        _conditions = new List<DisplayTypeInfo>();

        AddCondition(ResourceStrings.ResolveString(548548942), typeof(ConditionEquals), typeof(ConditionEqualsEditor));
        AddCondition(ResourceStrings.ResolveString(548578983), typeof(ConditionIn), typeof(ConditionInControl));
        // Greater and less share one editor type.
        AddCondition(ResourceStrings.ResolveString(548578905), typeof(ConditionGreater), typeof(CompareConditionEditor));
        AddCondition(ResourceStrings.ResolveString(548578886), typeof(ConditionLess), typeof(CompareConditionEditor));
        AddCondition(ResourceStrings.ResolveString(548578934), typeof(ConditionBetween), typeof(ConditionBetweenEditor));
        // These three conditions get no editor type, so CreateConditionEditor returns null for
        // them.
        AddCondition(ResourceStrings.ResolveString(548578920), typeof(ConditionTrue), null);
        AddCondition(ResourceStrings.ResolveString(548578842), typeof(ConditionFalse), null);
        AddCondition(ResourceStrings.ResolveString(548578827), typeof(ConditionNull), null);
        AddCondition(ResourceStrings.ResolveString(548660201), typeof(ConditionContains), typeof(SubstringConditionEditor));
        AddCondition(ResourceStrings.ResolveString(548548893), typeof(ConditionStartsWith), typeof(SubstringConditionEditor));
        AddCondition(ResourceStrings.ResolveString(548578877), typeof(ConditionEndsWith), typeof(SubstringConditionEditor));
        AddCondition(ResourceStrings.ResolveString(548578861), typeof(ConditionLike), typeof(SubstringConditionEditor));
        AddCondition(ResourceStrings.ResolveString(548578783), typeof(ConditionCustom), typeof(ConditionCustomControl));
    }

    public static List<DisplayTypeInfo> GetConditions()
    {
        // Returns the live list, so any caller that adds or removes entries changes the registry
        // for every other caller.
        return _conditions;
    }

    private static void AddCondition(string displayName, Type conditionType, Type? editorType)
    {
        GetConditions().Add(new DisplayTypeInfo(displayName, conditionType, editorType));
    }

    public static List<string> GetAllowedConditionNames(DbColumnType columnType)
    {
        // Column types other than Boolean, Number, DateTime, UUID and Text leave this null and get
        // every condition, including ConditionCustom, which no filtered list offers.
        List<string>? allowedNames = null;

        if (columnType == DbColumnType.Boolean)
        {
            allowedNames = new List<string>
            {
                ResourceStrings.ResolveString(548578920),
                ResourceStrings.ResolveString(548578842),
                ResourceStrings.ResolveString(548578827)
            };
        }
        else if (HelperUtil.IsOneOf(columnType, DbColumnType.Number, DbColumnType.DateTime))
        {
            allowedNames = new List<string>
            {
                ResourceStrings.ResolveString(548548942),
                ResourceStrings.ResolveString(548578983),
                ResourceStrings.ResolveString(548578905),
                ResourceStrings.ResolveString(548578886),
                ResourceStrings.ResolveString(548578934),
                ResourceStrings.ResolveString(548578827)
            };
        }

        // A separate if rather than else-if; Boolean and numeric types never match UUID or Text,
        // so the earlier choice stands.
        if (columnType == DbColumnType.UUID)
        {
            allowedNames = new List<string>
            {
                ResourceStrings.ResolveString(548548942),
                ResourceStrings.ResolveString(548578983),
                ResourceStrings.ResolveString(548578827)
            };
        }
        else if (columnType == DbColumnType.Text)
        {
            allowedNames = new List<string>
            {
                ResourceStrings.ResolveString(548548942),
                ResourceStrings.ResolveString(548578983),
                ResourceStrings.ResolveString(548660201),
                ResourceStrings.ResolveString(548548893),
                ResourceStrings.ResolveString(548578877),
                ResourceStrings.ResolveString(548578861),
                ResourceStrings.ResolveString(548578827)
            };
        }

        if (CollectionUtil.IsListNullOrEmpty(allowedNames))
            return GetConditions().Select(ds => ds.DisplayName).ToList();

        // For a Text column this yields the names of ConditionEquals, ConditionIn,
        // ConditionContains, ConditionStartsWith, ConditionEndsWith, ConditionLike and
        // ConditionNull, in that registry order.
        return GetConditions().Where(x => allowedNames.Contains(x.DisplayName)).Select(ds => ds.DisplayName).ToList();
    }

    public static DisplayTypeInfo? FindConditionByName(string displayName)
    {
        // An unknown name gives null; SingleOrDefault throws if two entries share the same
        // resolved display name.
        return GetConditions().SingleOrDefault(x => x.DisplayName == displayName);
    }

    public static DisplayTypeInfo? FindConditionByType(Type type)
    {
        // Returns null when no entry matches and throws when more than one does.
        return GetConditions().SingleOrDefault(x => x.GetValueType() == type);
    }

    public static ConditionBase? CreateCondition(string displayName)
    {
        Type? type = GetConditionType(displayName);

        if (type == null)
            return null;

        // Activator needs a public parameterless constructor on the condition type and throws
        // without one.
        return (ConditionBase?)Activator.CreateInstance(type);
    }

    public static Type? GetConditionType(string displayName)
    {
        DisplayTypeInfo? condition = FindConditionByName(displayName);

        if (condition == null)
            return null;

        return condition.GetValueType();
    }

    public static ConditionEditorBase? CreateConditionEditor(string displayName, ConditionItemControl owner)
    {
        DisplayTypeInfo? condition = FindConditionByName(displayName);

        if (condition != null && condition.GetItemType() != null)
            return (ConditionEditorBase?)Activator.CreateInstance(condition.GetItemType(), owner);

        return null;
    }
}
