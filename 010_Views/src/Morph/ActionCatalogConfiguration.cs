using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph
{
    /// <summary>
    /// The action catalog's part of the desktop configuration (Global.Configuration.ActionCatalog): whether the add
    /// action panel shows the descriptions and the help-me-choose panel, and the action types the user marked as
    /// favorite or hid (by type name, as ActionInfo.GetTypeName gives it). Saved under one ActionCatalog element.
    /// </summary>
    internal sealed partial class ActionCatalogConfiguration
    {
        private const string ElementName = "ActionCatalog";

        public bool AreDescriptionsVisible { get; set; }

        public bool IsHelpMeChooseVisible { get; set; }

        public List<string> FavoriteActions { get; } = new List<string>();

        public List<string> HiddenActions { get; } = new List<string>();

        public bool IsFavoriteType(string typeName) => FavoriteActions.Contains(typeName);

        public bool IsHiddenType(string typeName) => HiddenActions.Contains(typeName);

        public void AddFavoriteTypeName(string typeName)
        {
            if (!IsFavoriteType(typeName))
                FavoriteActions.Add(typeName);
        }

        public void RemoveFavoriteTypeName(string typeName) => FavoriteActions.Remove(typeName);

        public void AddHiddenTypeName(string typeName)
        {
            if (!IsHiddenType(typeName))
                HiddenActions.Add(typeName);
        }

        /// <summary>
        /// The favorite action types in their saved order, as the favorites palette lists them (ActionCatalogPanel).
        /// </summary>
        public List<NamedStyle> GetItems() => FavoriteActions.Select(b => new NamedStyle(b, CategoryInfo.Favorite)).ToList();

        /// <summary>
        /// The settings the favorites palette stores its order in: this configuration (SetOrder).
        /// </summary>
        public ActionCatalogConfiguration GetSettings() => this;

        /// <summary>
        /// Stores the order of the favorites after the user moved one in the palette.
        /// </summary>
        public void SetOrder(List<ActionInfo> order)
        {
            FavoriteActions.Clear();
            FavoriteActions.AddRange(order.Select(b => b.GetTypeName()));
        }

        /// <summary>
        /// Shows a hidden action type in the catalog again.
        /// </summary>
        public void RestoreMapping(string typeName) => HiddenActions.Remove(typeName);

        public void Read(XElement config)
        {
            XElement element = config.Element(ElementName);
            if (element == null)
                return;
            AreDescriptionsVisible = XmlUtil.GetXElementBoolValue(element, "AreDescriptionsVisible");
            IsHelpMeChooseVisible = XmlUtil.GetXElementBoolValue(element, "IsHelpMeChooseVisible");
            FavoriteActions.Clear();
            FavoriteActions.AddRange(element.Elements("Favorite").Select(b => b.Value));
            HiddenActions.Clear();
            HiddenActions.AddRange(element.Elements("Hidden").Select(b => b.Value));
        }

        public void Save(XElement config)
        {
            config.Add(new XElement(ElementName,
                new XElement("AreDescriptionsVisible", AreDescriptionsVisible),
                new XElement("IsHelpMeChooseVisible", IsHelpMeChooseVisible),
                FavoriteActions.Select(b => new XElement("Favorite", b)),
                HiddenActions.Select(b => new XElement("Hidden", b))));
        }
    }
}
