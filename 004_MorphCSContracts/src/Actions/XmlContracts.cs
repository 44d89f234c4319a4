namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// XML attribute (Attr) and element (Element_) names of StatusAction, SubfieldAction, SubtotalAction, SystemInformationAction: Save writes and ReadOverride reads each under the same constant.
    /// </summary>
    public static class XmlContracts
    {
        public const string AttrColumnName = "ColumnName";
        public const string AttrExpression = "Expression";
        public const string AttrIgnoreQuoting = "IgnoreQuoting";
        public const string AttrMode = "Mode";
        public const string AttrNewColumnName = "NewColumnName";
        public const string AttrNotification = "Notification";
        public const string AttrSubtotalInsideGroups = "SubtotalInsideGroups";
        public const string AttrTargetColumnName = "TargetColumnName";
        public const string AttrText = "Text";
        public const string Element_GroupColumns = "GroupColumns";
        public const string Element_Items = "Items";
        public const string Element_RowNumber = "RowNumber";
        public const string Element_Separator = "Separator";
    }
}
