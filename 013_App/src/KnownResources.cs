/// <summary>
/// Resource keys of the item toggle button look (ItemToggleButton): each key is the name of its member.
/// </summary>
internal static class KnownResources
{
    public const string ItemToggleButton_TemplateKey = "ItemToggleButton_TemplateKey";
    public const string ItemToggleButton_FocusVisualStyleKey = "ItemToggleButton_FocusVisualStyleKey";
    public const string ItemToggleButton_ArrowFillKey = "ItemToggleButton_ArrowFillKey";
    public const string ItemToggleButton_Text_TextBrushKey = "ItemToggleButton_Text_TextBrushKey";
    public const string ItemToggleButton_Text_TextDisabledBrushKey = "ItemToggleButton_Text_TextDisabledBrushKey";
}
