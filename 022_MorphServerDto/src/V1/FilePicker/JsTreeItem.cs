using System.Collections.Generic;

namespace Morph.Server.Dto.V1.FilePicker
{
    /// <summary>
    /// Represents an item of a JsTree.
    /// </summary>
    public abstract class JsTreeItemBase
    {
        /// <summary>
        /// These lowercase names are the wire names; renaming a property changes the JSON the tree
        /// widget reads.
        /// </summary>
        public string id { get; set; }

        public string text { get; set; }

        public string type { get; set; }

        /// <summary>
        /// Typed as object so derived items can expose either a flag or a list under the same name.
        /// </summary>
        public object children { get; set; }

        public string data { get; set; }

        public string errorText { get; set; }

        public bool isHidden { get; set; }
    }

    /// <summary>
    /// Item whose children are not included in the payload.
    /// </summary>
    public class JsTreeItemLazy : JsTreeItemBase
    {
        /// <summary>
        /// Hides the base children with a bool. Code that holds the item as JsTreeItemBase still
        /// reads and writes the base object property, not this one.
        /// </summary>
        public new bool children { get; set; }
    }

    public class JsTreeItem : JsTreeItemBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JsTreeItem" /> class.
        /// </summary>
        public JsTreeItem()
        {
            // Sets the derived list. The base children property stays null unless it is set
            // separately.
            children = new List<JsTreeItemBase>();
        }

        public new List<JsTreeItemBase> children { get; set; }
    }
}
