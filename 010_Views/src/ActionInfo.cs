using System;
using System.Collections.Generic;
using System.Windows.Media;

/// <summary>
/// One entry of the ActionRegistry catalogue: an action type with its editor type, image, names and flags.
/// The values are stored as ActionRegistry.LoadActions sets them; each getter returns what its paired setter stored.
/// </summary>
internal sealed class ActionInfo
{
    private Type mItemType;
    private Type mHelperType;
    private string mCategory;
    private string mShortcut;
    private IList<string> mParameterNames;
    private bool mIsEnabled;
    private bool mIsVisible;
    private bool mIsPinned;
    private bool mIsHelpOnly;

    public ImageSource Image { get; set; }

    public string DisplayName { get; set; }

    public string MiniHelp { get; set; }

    /// <summary>The action type.</summary>
    public Type GetItemType() => mItemType;

    public void SetItemType(Type value) => mItemType = value;

    /// <summary>The action type, as the panels that create an action from the entry read it.</summary>
    public Type gms() => mItemType;

    /// <summary>The name of the action type (the key of the registry's name map).</summary>
    public string GetTypeName() => mItemType?.Name;

    /// <summary>The editor control type.</summary>
    public Type GetHelperType() => mHelperType;

    public void SetHelperType(Type value) => mHelperType = value;

    /// <summary>The help topic of the action.</summary>
    public string GetCategory() => mCategory;

    public void SetCategory(string value) => mCategory = value;

    /// <summary>The localized category name.</summary>
    public string GetShortcut() => mShortcut;

    public void SetShortcut(string value) => mShortcut = value;

    /// <summary>The localized category name, as the action type lists show it beside the display name.</summary>
    public string GetLabelWithArguments() => mShortcut;

    /// <summary>The localized tags.</summary>
    public IList<string> GetParameterNames() => mParameterNames;

    public void SetParameterNames(IList<string> value) => mParameterNames = value;

    public bool GetIsEnabled() => mIsEnabled;

    public void SetIsEnabled(bool value) => mIsEnabled = value;

    public bool GetIsVisible() => mIsVisible;

    public void SetIsVisible(bool value) => mIsVisible = value;

    public bool GetIsPinned() => mIsPinned;

    public void SetIsPinned(bool value) => mIsPinned = value;

    public bool GetIsHelpOnly() => mIsHelpOnly;

    public void SetIsHelpOnly(bool value) => mIsHelpOnly = value;
}
