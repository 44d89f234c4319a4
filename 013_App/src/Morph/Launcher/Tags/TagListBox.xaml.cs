/*
 * List box of TagListItem entries whose selection is read and set as a list of tag strings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace Morph.Launcher.Tags
{
    /// <summary>
    /// Interaction logic for TagListBox.xaml
    /// </summary>
    partial class TagListBox : ListBox
    {
        public TagListBox()
            : base()
        {
            InitializeComponent();
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // A hit on the ScrollViewer means the click landed on empty space rather than an item,
            // so the selection is cleared.
            var tmpHitTest = InputHitTest(e.GetPosition(this));
            if (tmpHitTest is ScrollViewer == true)
                this.UnselectAll();
            base.OnMouseDown(e);
        }

        public List<string> SelectedTags
        {
            get { return SelectedItems.Cast<TagListItem>().Select(obj => obj.Tag).ToList(); }
            set
            {
                var allItems = Items.Cast<TagListItem>().ToList();
                // Adds to the current selection without clearing it; tags with no matching item
                // are ignored, and SingleOrDefault throws if two items carry the same tag.
                foreach (string tag in value)
                {
                    TagListItem item = allItems.SingleOrDefault(obj => obj.Tag == tag);
                    if (item != null)
                        SelectedItems.Add(item);
                }
            }
        }
    }
}
