using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.FindActions;

#region Types
/// <summary>
/// Static class containing the list of <see cref="ActionSearchConditionBase"/> types that exist, together with their editors.
/// </summary>
internal static class ActionSearchConditions
{
    #region Fields
    private static List<FieldMapping> m_items;
    #endregion
    #region Constructors
    /// <summary>
    /// Initializes the <see cref="ActionSearchConditions"/> class.
    /// </summary>
    static ActionSearchConditions()
    {
        // Registration order sets the order of GetRegistry, which callers may show as-is.
        m_items = new List<FieldMapping>();
        Add(
            ResourceStrings.ResolveString(548448971),
            typeof(ActionSearchConditionCreatesUsesColumn),
            typeof(CreatesUsesColumnEditor),
            useFirst: true
        );
        Add(
            ResourceStrings.ResolveString(548449006),
            typeof(ActionSearchConditionUsesParameter),
            typeof(UsesParameterConditionEditor),
            useFirst: true
        );
        Add(
            ResourceStrings.ResolveString(548448921),
            typeof(ActionSearchConditionUsesDataConnector),
            typeof(DataConnectorSearchEditor),
            useFirst: true
        );
        Add(
            ResourceStrings.ResolveString(548448900),
            typeof(ActionSearchConditionIsDisabled),
            typeof(IsDisabledConditionEditor),
            useFirst: false
        );
        Add(
            ResourceStrings.ResolveString(548448946),
            typeof(ActionSearchConditionIsFilter),
            typeof(FilterActionSearchCondition),
            useFirst: false
        );
        Add(
            ResourceStrings.ResolveString(548448928),
            typeof(ActionSearchConditionCreatedModified),
            typeof(ActionSearchConditionCreatedModifiedControl),
            useFirst: true
        );
        Add(
            ResourceStrings.ResolveString(548646644),
            typeof(ActionSearchConditionAnnotationContains),
            typeof(AnnotationConditionRow),
            useFirst: true
        );
        Add(
            ResourceStrings.ResolveString(548448879),
            typeof(ActionSearchConditionCategory),
            typeof(CategorySearchConditionEditor),
            useFirst: true
        );
        Add(
            ResourceStrings.ResolveString(548448782),
            typeof(ActionSearchConditionRunsLongerThan),
            typeof(PeriodConditionEditor),
            useFirst: true
        );
        Add(
            ResourceStrings.ResolveString(548448823),
            typeof(ActionSearchConditionCallsIterates),
            typeof(CallsIteratesConditionControl),
            useFirst: true
        );
        Add(
            ResourceStrings.ResolveString(548448709),
            typeof(ActionSearchConditionIsOfType),
            typeof(ActionSearchConditionIsOfTypeControl),
            useFirst: true
        );
    }
    #endregion
    #region Methods
    /// <summary>
    /// Gets the available search condition items.
    /// </summary>
    public static List<FieldMapping> GetRegistry() => m_items;

    private static void Add(string title, Type conditionType, Type conditionEditorType, bool useFirst)
    {
        // Titles are never checked for duplicates here, but FindByName uses SingleOrDefault, so
        // registering a title twice makes lookups throw.
        GetRegistry().Add(new FieldMapping(title, conditionType, conditionEditorType, useFirst));
    }

    /// <summary>
    /// Gets the type item for a given title, if any.
    /// </summary>
    /// <param name="title">The title of the type item to find.</param>
    /// <returns>The type item whose title matches the specified title</returns>
    public static FieldMapping? FindByName(string title)
    {
        // Lookup is by exact, case-sensitive string equality on the resolved title.
        return GetRegistry().SingleOrDefault(b => b.Name == title);
    }

    /// <summary>
    /// Gets the type item for a given condition type, if any.
    /// </summary>
    public static FieldMapping? FindByType(Type condition)
    {
        // FindByType also uses SingleOrDefault, so each condition type must be registered only
        // once.
        return GetRegistry().SingleOrDefault(b => b.GetSourceType() == condition);
    }

    /// <summary>
    /// Gets a new instance of the action search condition registered under the given title.
    /// </summary>
    /// <param name="title">The title of the condition.</param>
    /// <returns>The new condition; or <c>null</c> if none is registered.</returns>
    public static ActionSearchConditionBase? CreateCondition(string title)
    {
        var type = GetConditionType(title);
        // The condition type must have a public parameterless constructor, or Activator throws.
        return (type is null) ? null : (ActionSearchConditionBase)Activator.CreateInstance(type)!;
    }

    /// <summary>
    /// Gets the type of the action search condition registered under the given title.
    /// </summary>
    /// <param name="title">The title of the condition.</param>
    /// <returns>The condition type; or <c>null</c> if none is registered.</returns>
    public static Type? GetConditionType(string title)
    {
        return FindByName(title)?.GetSourceType();
    }

    /// <summary>
    /// Creates the editor registered for the given condition.
    /// </summary>
    /// <param name="aCondition">The condition to edit.</param>
    /// <returns>The editor; or <c>null</c> if none is registered.</returns>
    public static SearchConditionRowBase? CreateEditor(ActionSearchConditionBase aCondition)
    {
        // The editor is found through the condition's Name, so that name must match a registered
        // title.
        var anItem = FindByName(aCondition.Name);
        // The editor type needs a public constructor that takes the condition as its only
        // argument.
        return (anItem is null || anItem.GetTargetType() is null) ? null : (SearchConditionRowBase)Activator.CreateInstance(anItem.GetTargetType(), aCondition)!;
    }
    #endregion
}
#endregion
