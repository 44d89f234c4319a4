namespace Views
{
    /// <summary>
    /// Names of the images the chart series list shows on its add and remove buttons (ResourceLoader.GetImage); a
    /// resource class the tree does not hold, so each name is the one its constant spells (a missing image gives a
    /// blank placeholder).
    /// </summary>
    internal static class IconResources
    {
        public const string ITEM_ADD = "ItemAdd";
        public const string ITEM_REMOVE = "ItemRemove";
    }
}
