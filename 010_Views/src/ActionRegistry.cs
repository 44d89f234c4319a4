/*
 * Builds a registry of every concrete ActionBase subclass exported by the assembly that defines
 * ActionBase, and answers lookups on it. LoadActions fills two dictionaries, keyed by type and by
 * type name, with one ActionInfo per action. Each entry carries an editor control type, an image,
 * localized help and category text, and flags copied from ContractsUtil. It then builds three
 * sorted lists (file imports, cloud imports, lists and sequences) from the type dictionary, so
 * those lists are null until LoadActions has run. The other lookups read the dictionaries that
 * LoadActions filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Global = Morph.Global;

internal static class ActionRegistry
{
    /// <summary>
    /// Cached results of the Build* methods, set only at the end of LoadActions and returned as
    /// they are by the public getters.
    /// </summary>
    private static List<ActionInfo> g_FileImportActions;
    private static List<ActionInfo> g_CloudImportActions;
    private static List<ActionInfo> g_ListAndSequenceActions;

    /// <summary>
    /// Primary store; every query and list builder below reads from this dictionary, so its
    /// contents decide what each of them returns.
    /// </summary>
    private static readonly Dictionary<Type, ActionInfo> s_actionTypeToActionDict = new Dictionary<Type, ActionInfo>();
    private static readonly Dictionary<string, ActionInfo> s_nameToActionDict = new Dictionary<string, ActionInfo>();

    /// <summary>
    /// Types whose ActionInfo has the pinned flag set, which LoadActions takes from
    /// ContractsUtil.IsUnavailableInFreeVersion; IsFlaggedAction checks membership here.
    /// </summary>
    private static readonly HashSet<Type> s_flaggedActionTypes = new HashSet<Type>();

    public static List<ActionInfo> GetFileImportActions() => g_FileImportActions;

    public static List<ActionInfo> GetCloudImportActions() => g_CloudImportActions;

    public static List<ActionInfo> GetListAndSequenceActions() => g_ListAndSequenceActions;

    private static void SetFileImportActions(List<ActionInfo> value) => g_FileImportActions = value;

    private static void SetCloudImportActions(List<ActionInfo> value) => g_CloudImportActions = value;

    private static void SetListAndSequenceActions(List<ActionInfo> value) => g_ListAndSequenceActions = value;

    public static void LoadActions()
    {
        s_actionTypeToActionDict.Clear();
        // Only non-abstract types that derive from ActionBase and are public in ActionBase's
        // assembly are registered.
        var actionTypes = typeof(ActionBase).Assembly.GetExportedTypes().Where(type => type.IsSubclassOf(typeof(ActionBase)) && !type.IsAbstract);
        var executingTypes = Assembly.GetExecutingAssembly().GetTypes();
        // These are declared outside the loop and passed by ref, so whatever one
        // GetCategoryNameAndTags call leaves in them is the starting value for the next action's
        // call.
        string category = null;
        string[] tags = null;
        foreach (var actionType in actionTypes)
        {
            // The editor is a type in this assembly that derives from ActionEditorBase and is
            // named after the action plus a fixed resolved suffix. SingleOrDefault throws if two
            // types match, and with no match ParameterlessActionControl is used.
            var controlType = executingTypes.SingleOrDefault(type => typeof(Views.ActionEditorBase).IsAssignableFrom(type) && type.Name == actionType.Name + ResourceStrings.ResolveString(548612944)) ?? typeof(Morph.Actions.ParameterlessActionControl);
            // AssetAction never looks up an image under its own name; it and any action without a
            // named image fall through to the shared default below.
            var actionImage = actionType != typeof(AssetAction) ? Global.GetActionImageSource(actionType.Name) : null;
            if (actionImage == null)
            {
                actionImage = Global.GetActionImageSource(ResourceStrings.ResolveString(548612930));
            }
            ContractsUtil.GetCategoryNameAndTags(actionType, ref category, ref tags);
            var actionInfo = new ActionInfo();
            actionInfo.SetItemType(actionType);
            actionInfo.SetHelperType(controlType);
            actionInfo.Image = actionImage;
            actionInfo.DisplayName = ContractsUtil.GetDisplayName(actionType);
            actionInfo.SetCategory(ContractsUtil.GetHelpTopic(actionType));
            actionInfo.MiniHelp = Localizer.Localize(ContractsUtil.GetMiniHelp(actionType));
            actionInfo.SetShortcut(Localizer.Localize(category));
            actionInfo.SetParameterNames(Localizer.Localize(tags));
            // The ActionInfo flag names differ from their sources: enabled comes from
            // IsStartAction, visible from IsHiddenFeature, pinned from IsUnavailableInFreeVersion
            // and help-only from ActionCanChangeImage. The readers below rely on exactly this
            // mapping.
            actionInfo.SetIsEnabled(ContractsUtil.IsStartAction(actionType));
            actionInfo.SetIsVisible(ContractsUtil.IsHiddenFeature(actionType));
            actionInfo.SetIsPinned(ContractsUtil.IsUnavailableInFreeVersion(actionType));
            actionInfo.SetIsHelpOnly(ContractsUtil.ActionCanChangeImage(actionType));
            // Dictionary.Add throws on a key that is already present.
            s_actionTypeToActionDict.Add(actionType, actionInfo);
            s_nameToActionDict.Add(actionType.Name, actionInfo);
            if (actionInfo.GetIsPinned())
            {
                s_flaggedActionTypes.Add(actionType);
            }
        }

        // Must run after the loop, because each builder filters the finished type dictionary.
        SetFileImportActions(BuildFileImportActions());
        SetCloudImportActions(BuildCloudImportActions());
        SetListAndSequenceActions(BuildListAndSequenceActions());
    }

    public static bool IsActionEnabled(ActionBase action) => s_actionTypeToActionDict[action.GetType()]?.GetIsHelpOnly() == true;

    public static ActionInfo GetActionByName(string name) => s_nameToActionDict.TryGetValue(name, out var result) ? result : null;

    public static ActionInfo GetActionByType(Type type) => s_actionTypeToActionDict.TryGetValue(type, out var result) ? result : null;

    /// <summary>
    /// Precedence is: the image named by type name plus ImageNameSuffix, then ImageName through
    /// ResourceLoader, then the image cached at load time.
    /// </summary>
    public static System.Windows.Media.ImageSource GetActionImage(ActionBase action)
    {
        var type = action.GetType();

        if (!string.IsNullOrEmpty(action.ImageNameSuffix))
        {
            return Global.GetActionImageSource(type.Name + action.ImageNameSuffix);
        }

        var imageName = action.ImageName;
        if (!string.IsNullOrEmpty(imageName))
        {
            return ResourceLoader.GetImage(imageName);
        }

        return GetActionImageByType(type);
    }

    /// <summary>
    /// These ByType lookups index the dictionary directly, so unlike GetActionByType they throw for
    /// an unregistered type rather than return null.
    /// </summary>
    public static System.Windows.Media.ImageSource GetActionImageByType(Type type) => s_actionTypeToActionDict[type]?.Image;

    public static string GetActionCategory(ActionBase action) => GetActionCategoryByType(action.GetType());

    public static string GetActionCategoryByType(Type type) => s_actionTypeToActionDict[type]?.GetCategory();

    public static string GetActionMiniHelp(ActionBase action) => GetActionMiniHelpByType(action.GetType());

    public static string GetActionMiniHelpByType(Type type) => s_actionTypeToActionDict[type]?.MiniHelp;

    public static Type GetActionControlType(Type type) => s_actionTypeToActionDict[type]?.GetHelperType();

    /// <summary>
    /// The shortcut holds the localized category, so this compares that category with three
    /// resolved names.
    /// </summary>
    public static bool IsInSpecialGroup(ActionInfo action) => HelperUtil.IsOneOf(action.GetShortcut(), ResourceStrings.ResolveString(548612981), ResourceStrings.ResolveString(548612968), ResourceStrings.ResolveString(548612891));

    /// <summary>
    /// Keeps entries whose IsVisible flag is false, which excludes the actions marked as hidden
    /// features, and sorts them by display name.
    /// </summary>
    public static List<ActionInfo> GetVisibleActions() =>
        s_actionTypeToActionDict.Where(e => !e.Value.GetIsVisible())
            .Select(r => r.Value).OrderBy(e => e.DisplayName).ToList();

    /// <summary>
    /// Matches on the shortcut, which holds the localized category, so the group passed in must be
    /// in that same form.
    /// </summary>
    public static List<ActionInfo> GetActionsByGroup(string group)
    {
        var category = group;
        return s_actionTypeToActionDict.Where(e => e.Value.GetShortcut() == category && !e.Value.GetIsVisible())
            .Select(r => r.Value).OrderBy(e => e.DisplayName).ToList();
    }

    /// <summary>
    /// Each builder applies one of the type tests below, drops hidden-feature actions and sorts by
    /// display name.
    /// </summary>
    private static List<ActionInfo> BuildFileImportActions() =>
        s_actionTypeToActionDict.Where(b => IsFileImportType(b.Value.GetItemType()) && !b.Value.GetIsVisible())
            .Select(r => r.Value).OrderBy(e => e.DisplayName).ToList();

    private static List<ActionInfo> BuildCloudImportActions() =>
        s_actionTypeToActionDict.Where(b => IsCloudImportType(b.Value.GetItemType()) && !b.Value.GetIsVisible())
            .Select(r => r.Value).OrderBy(e => e.DisplayName).ToList();

    private static List<ActionInfo> BuildListAndSequenceActions() =>
        s_actionTypeToActionDict.Where(b => IsListOrSequenceType(b.Value.GetItemType()) && !b.Value.GetIsVisible())
            .Select(r => r.Value).OrderBy(e => e.DisplayName).ToList();

    /// <summary>
    /// Fixed membership tests on exact type; a subclass of a listed type does not match.
    /// </summary>
    public static bool IsFileImportType(Type actionType) =>
        actionType == typeof(ImportApacheParquetAction) ||
        actionType == typeof(ImportDatasetAction) ||
        actionType == typeof(ImportDelimitedTextAction) ||
        actionType == typeof(ImportExcelAction) ||
        actionType == typeof(ImportFixedWidthTextAction) ||
        actionType == typeof(ImportJsonAction) ||
        actionType == typeof(ImportPlainTextAction) ||
        actionType == typeof(ImportQlikViewAction) ||
        actionType == typeof(ImportSasAction) ||
        actionType == typeof(ImportSpssAction) ||
        actionType == typeof(ImportXmlAction);

    public static bool IsCloudImportType(Type actionType) =>
        actionType == typeof(ImportAirtableAction) ||
        actionType == typeof(ImportGoogleAnalyticsAction) ||
        actionType == typeof(ImportGoogleSearchConsoleAction) ||
        actionType == typeof(ImportJiraAction) ||
        actionType == typeof(ImportMicrosoftDataverseAction) ||
        actionType == typeof(ImportODataAction) ||
        actionType == typeof(ImportPipedriveAction) ||
        actionType == typeof(ImportPowerBiAction) ||
        actionType == typeof(ImportSalesforceAction) ||
        actionType == typeof(ImportZendeskAction) ||
        actionType == typeof(ImportGoogleSheetsAction) ||
        actionType == typeof(ImportSharePointListAction) ||
        actionType == typeof(ImportServiceNowAction);

    public static bool IsListOrSequenceType(Type actionType) =>
        actionType == typeof(SequenceAction) ||
        actionType == typeof(CalendarAction) ||
        actionType == typeof(CreateListAction) ||
        actionType == typeof(FileListAction) ||
        actionType == typeof(FolderListAction) ||
        actionType == typeof(TestAction);

    /// <summary>
    /// Keeps actionNames in their order, then appends each parameter name from the group's actions
    /// (taken in display-name order) that is not already present. For example, ["A","B"] plus group
    /// names ["B","C"] gives ["A","B","C"]. Duplicates already inside actionNames are kept.
    /// </summary>
    public static List<string> MergeGroupItems(string[] actionNames, string category)
    {
        var combined = actionNames.ToList();
        foreach (var action in GetActionsByGroup(category))
        {
            var parameterNames = action.GetParameterNames();
            if (!CollectionUtil.IsListNullOrEmpty(parameterNames))
            {
                foreach (var name in parameterNames)
                {
                    if (!combined.Contains(name))
                    {
                        combined.Add(name);
                    }
                }
            }
        }

        return combined;
    }

    /// <summary>
    /// Compares the exact runtime type, so a subclass of a flagged type is not flagged unless it
    /// was registered and pinned itself.
    /// </summary>
    public static bool IsFlaggedAction(ActionBase action) => s_flaggedActionTypes.Contains(action.GetType());
}
