/*
 * Shows a row of toggle buttons in a wrap panel inside a rounded border and keeps a single
 * selected item, acting as a one-of-many chooser. Items are added as text or image buttons, and
 * each gets Checked and Click handlers. The panel's children are the only store of items and are
 * read again through GetItems on every access. A click forces its button checked; the Checked
 * event sets SelectedIndex, whose setter unchecks the other buttons with their handlers detached
 * and then raises SelectionChanged. Each item style property stores a value used for items added
 * later and also pushes it to existing items.
 */
namespace Views
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Controls.Primitives;
   using System.Windows.Input;
   using System.Windows.Media;
   using Morph.Wpf.Common.Utils;
   using Key = System.Windows.Input.Key;
   internal sealed class ToggleButtonGroup : UserControl
   {
      /// <summary>
      /// Null means new items keep their default font size.
      /// </summary>
      private double? itemFontSize;
      private Brush itemBackground;
      private readonly Border border = new Border { CornerRadius = new CornerRadius(3) };
      private readonly WrapPanel panel = new WrapPanel { Orientation = Orientation.Horizontal };
      /// <summary>
      /// -1 means no item is selected.
      /// </summary>
      private int selectedIndex = -1;
      /// <summary>
      /// Both keys are resolved with FindResource on each item add, which throws if a key is not
      /// found.
      /// </summary>
      private string itemTemplateKey = ResourceStrings.hzz(-1197651245), itemFocusStyleKey = ResourceStrings.hzz(-1197685939);
      private FontWeight itemFontWeight = FontWeights.Normal;
      private Thickness itemMargin = new Thickness(2), itemPadding = new Thickness(5);

      public ToggleButtonGroup()
      {
         Background = Brushes.Transparent;
         Content = border;
         border.Child = panel;
      }

      public void AddItems(string[] items)
      {
         foreach (string s in items) AddItem(s, null, null, null, null);
      }

      /// <summary>
      /// With no content, a TextBlock showing the text is used. The text is always the tooltip, and
      /// only the optional values that are non-null override the defaults.
      /// </summary>
      public void AddItem(string text, object content, double? width, double? height, object tag)
      {
         if (content == null) content = new TextBlock { Text = text };
         ToggleButton tb = new ToggleButton
         {
            Content = content, ToolTip = text, Padding = itemPadding, Margin = itemMargin, FontWeight = itemFontWeight,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Left,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center,
            Template = (ControlTemplate)FindResource(itemTemplateKey),
            Tag = tag, FocusVisualStyle = (Style)FindResource(itemFocusStyleKey)
         };
         if (itemBackground != null) tb.Background = itemBackground;
         if (itemFontSize != null) tb.FontSize = (double)itemFontSize;
         if (width != null) tb.Width = (double)width;
         if (height != null) tb.Height = (double)height;

         tb.Checked += OnItemChecked;
         tb.Click += OnItemClick;

         panel.Children.Add(tb);
      }

      /// <summary>
      /// The image size comes from the first non-null of checkedImage, image and hoverImage; with
      /// checkedImage null and a 16x16 image, the button gets 16x16. showText puts the text on the
      /// button, otherwise it becomes the tooltip.
      /// </summary>
      public void AddImageItem(string text, ImageSource image, ImageSource checkedImage, ImageSource hoverImage, double? width, double? height, bool showText, Orientation orientation, object tag)
      {
         ImageToggleButton button = new ImageToggleButton { UncheckedImage = image };
         button.SetCheckedImage(checkedImage);
         button.SetHoverImage(hoverImage);
         button.Padding = itemPadding;
         button.Margin = itemMargin;
         button.FontWeight = itemFontWeight;
         button.VerticalAlignment = VerticalAlignment.Center;
         button.HorizontalAlignment = HorizontalAlignment.Left;
         button.LayoutOrientation = orientation;
         button.Template = (ControlTemplate)FindResource(itemTemplateKey);
         button.Tag = tag;
         button.FocusVisualStyle = (Style)FindResource(itemFocusStyleKey);

         if (checkedImage != null)
         {
            button.ImageWidth = checkedImage.Width;
            button.ImageHeight = checkedImage.Height;
         }
         else if (image != null)
         {
            button.ImageWidth = image.Width;
            button.ImageHeight = image.Height;
         }
         else if (hoverImage != null)
         {
            button.ImageWidth = hoverImage.Width;
            button.ImageHeight = hoverImage.Height;
         }

         if (itemBackground != null) button.Background = itemBackground;
         if (itemFontSize != null) button.TextFontSize = (double)itemFontSize;
         if (width != null) button.Width = (double)width;
         if (height != null) button.Height = (double)height;
         if (showText) button.Text = text;
         else button.ToolTip = text;

         button.Checked += OnItemChecked;
         button.Click += OnItemClick;

         panel.Children.Add(button);
      }
      /// <summary>
      /// Uses the same image for the unchecked and checked states, with no hover image.
      /// </summary>
      public void AddImageItem(string text, ImageSource image, double? width, double? height, bool showText, Orientation orientation, object tag)
      {
         AddImageItem(text, image, image, null, width, height, showText, orientation, tag);
      }

      /// <summary>
      /// Handlers are detached before the children are cleared, so removed buttons no longer call
      /// back into the group. The index is reset without raising SelectionChanged.
      /// </summary>
      public void RemoveAll()
      {
         GetItems().ForEach(DetachItem);

         panel.Children.Clear();
         selectedIndex = -1;
      }
      public int GetItemCount()
      {
         return panel.Children.Count;
      }

      /// <summary>
      /// Setting IsChecked to false raises Unchecked rather than Checked, so no handler runs, and
      /// the index resets without raising SelectionChanged.
      /// </summary>
      public void UncheckAll()
      {
         GetItems().ForEach(b => b.IsChecked = false);
         selectedIndex = -1;
      }

      private void OnItemChecked(object sender, RoutedEventArgs e)
      {
         // The index counts only ToggleButton children, matching the positions GetItems returns.
         int i = GetItems().IndexOf((ToggleButton)sender);

         SelectedIndex = i;
      }

      /// <summary>
      /// ToggleButton toggles before raising Click, so clicking a checked item would uncheck it.
      /// Setting it back to true keeps an item from being deselected by clicking.
      /// </summary>
      private void OnItemClick(object sender, RoutedEventArgs e)
      {
         ((ToggleButton)sender).IsChecked = true;
      }

      /// <summary>
      /// Builds a new list on every call, containing only ToggleButton children in panel order.
      /// </summary>
      public List<ToggleButton> GetItems()
      {
         return panel.Children.OfType<ToggleButton>().ToList();
      }
      public Orientation GetOrientation()
      {
         return panel.Orientation;
      }
      public void SetOrientation(Orientation orientation)
      {
         panel.Orientation = orientation;
      }

      /// <summary>
      /// Focuses the selected item. With no selection it focuses the first item when the dne check
      /// on the items passes.
      /// </summary>
      public void FocusSelected()
      {
         if (SelectedIndex > -1)
            GetItems()[SelectedIndex].Focus();
         else if (CollectionHelper.dne(GetItems())) GetItems()[0].Focus();
      }
      public int SelectedIndex
      {
         get { return selectedIndex; }
         set
         {
            // Returns early when the value is unchanged or the dne check on the items fails.
            // Otherwise the value indexes the list, so an out-of-range value throws.
            if (selectedIndex == value || !CollectionHelper.dne(GetItems())) return;

            ToggleButton currBtn = GetItems()[value];

            if (currBtn != null)
            {
               // Checked is detached around each IsChecked change so OnItemChecked does not call
               // back into this setter. Example: with item 0 selected, clicking item 2 fires its
               // Checked event. OnItemChecked sets 2, items 0 and 1 are unchecked, item 2 stays
               // checked, selectedIndex becomes 2, and SelectionChanged is raised once.
               GetItems().Except(new[] { currBtn }).ToList().ForEach(b =>
               {
                  b.Checked -= OnItemChecked;
                  b.IsChecked = false;
                  b.Checked += OnItemChecked;
               });

               currBtn.Checked -= OnItemChecked;
               currBtn.IsChecked = true;
               currBtn.Checked += OnItemChecked;
            }
            selectedIndex = value;

            OnSelectionChanged(EventArgs.Empty);
         }
      }

      public object GetSelectedTag()
      {
         if (SelectedIndex != -1)
            return GetItems()[SelectedIndex].Tag;
         return null;
      }
      /// <summary>
      /// SingleOrDefault throws if more than one item has an equal tag, and an unknown tag does
      /// nothing. Checking an unchecked match fires its Checked event, which goes through
      /// SelectedIndex and raises SelectionChanged; an already checked match raises nothing.
      /// </summary>
      public void SelectByTag(object tag)
      {
         ToggleButton s = GetItems().SingleOrDefault(z => z.Tag != null && z.Tag.Equals(tag));
         if (s != null)
         {
            GetItems().Except(new[] { s }).ToList().ForEach(b => b.IsChecked = false);
            s.IsChecked = true;
         }
      }

      /// <summary>
      /// Tags are compared with Equals, and items with null tags never match.
      /// </summary>
      public bool ContainsTag(object tag)
      {
         return GetItems().Any(z => z.Tag != null && z.Tag.Equals(tag));
      }

      private void DetachItem(ToggleButton b)
      {
         b.Checked -= OnItemChecked;
         b.Click -= OnItemClick;
      }
      private void ApplyBackground(ToggleButton b)
      {
         b.Background = itemBackground;
      }

      /// <summary>
      /// The cast throws on null, so this runs only from the ItemFontSize setter after it checks
      /// for a value.
      /// </summary>
      private void ApplyFontSize(ToggleButton b)
      {
         b.FontSize = (double)itemFontSize;
      }

      private void ApplyFontWeight(ToggleButton b)
      {
         b.FontWeight = itemFontWeight;
      }

      /// <summary>
      /// Set-only: true gives a 1-pixel border and padding, false gives zero for both.
      /// </summary>
      public bool ShowBorder
      {
         set
         {
            border.BorderThickness = value ? new Thickness(1) : new Thickness(0);
            border.Padding = value ? new Thickness(1) : new Thickness(0);
         }
      }
      /// <summary>
      /// Hides the inherited BorderBrush and applies the brush to the inner rounded border instead.
      /// </summary>
      public new Brush BorderBrush
      {
         set { border.BorderBrush = value; }
      }
      public Brush BorderBackground
      {
         set { border.Background = value; }
      }
      public Brush ItemBackground
      {
         get { return itemBackground; }
         set
         {
            itemBackground = value;
            GetItems().ForEach(ApplyBackground);
         }
      }
      /// <summary>
      /// The new key is resolved once, and that one template is assigned to every existing item;
      /// later items look the key up again.
      /// </summary>
      public string ItemTemplateKey
      {
         get { return itemTemplateKey; }
         set
         {
            itemTemplateKey = value;
            ControlTemplate template = (ControlTemplate)FindResource(itemTemplateKey);
            GetItems().ForEach(b => b.Template = template);
         }
      }
      public string ItemFocusStyleKey
      {
         get { return itemFocusStyleKey; }
         set
         {
            itemFocusStyleKey = value;
            Style style = (Style)FindResource(itemFocusStyleKey);
            GetItems().ForEach(b => b.FocusVisualStyle = style);
         }
      }
      public double? ItemFontSize
      {
         get { return itemFontSize; }
         // Setting null only clears the stored value; existing items keep their current size.
         set
         {
            itemFontSize = value;
            if (itemFontSize != null) GetItems().ForEach(ApplyFontSize);
         }
      }

      public FontWeight ItemFontWeight
      {
         get { return itemFontWeight; }
         set
         {
            itemFontWeight = value;
            GetItems().ForEach(ApplyFontWeight);
         }
      }

      public Thickness ItemMargin
      {
         get { return itemMargin; }
         set
         {
            itemMargin = value;
            GetItems().ForEach(b => b.Margin = itemMargin);
         }
      }
      public Thickness ItemPadding
      {
         get { return itemPadding; }
         set
         {
            itemPadding = value;
            GetItems().ForEach(b => b.Padding = itemPadding);
         }
      }

      public string ItemsText
      {
         set
         {
            if (WpfUtil.IsDesignMode()) return;

            // Children are cleared without detaching their handlers, and SelectedIndex is reset
            // to -1.
            panel.Children.Clear();
            selectedIndex = -1;

            if (!string.IsNullOrEmpty(value))
            {
               // Items are separated by semicolons: "A;B;C" gives three items, and "A;;B" gives an
               // empty item in the middle. A null or empty value leaves the group empty.
               string[] itms = value.Split(new[] { ';' });
               foreach (string itm in itms) AddItem(itm, null, null, null, null);
            }
         }
      }
      /// <summary>
      /// Replaces the item's content with the plain string. An index outside the item list throws.
      /// </summary>
      public void SetItemContent(int index, string content)
      {
         GetItems()[index].Content = content;
      }

      public void SetItemEnabled(int index, bool enabled)
      {
         ToggleButton tgb = GetItems()[index];
         WpfUtil.EnableControls(enabled, tgb);
      }

      /// <summary>
      /// A null tag is ignored. As in SelectByTag, duplicate matching tags make SingleOrDefault
      /// throw, and a tag with no match changes nothing.
      /// </summary>
      public void SetForegroundByTag(object tag, Brush foreground)
      {
         if (tag == null) return;

         ToggleButton s = GetItems().SingleOrDefault(z => z.Tag != null && z.Tag.Equals(tag));
         if (s != null) s.Foreground = foreground;
      }

      /// <summary>
      /// Raised by the SelectedIndex setter; RemoveAll, UncheckAll and ItemsText reset the index
      /// without raising it.
      /// </summary>
      public event EventHandler SelectionChanged;

      protected void OnSelectionChanged(EventArgs e)
      {
         SelectionChanged?.Invoke(this, e);
      }
   }
}
