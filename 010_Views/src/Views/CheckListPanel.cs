/*
 * Shows a list of check boxes in a two-column WPF grid, with an optional icon on the left and a
 * label on the right. Each box keeps its item text in Tag and its position in the checkboxs list,
 * which is in insertion order, so callers can read or set the selection by text or by index.
 * Checking or unchecking a box raises one selection-changed event, but CheckAll and UncheckAll set
 * bIsIgnoringCheckChanged so a bulk change raises at most one event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Morph.CSContracts.Util;
namespace Views
{
     internal class CheckListPanel : UserControl
     {
          Boolean bIsRequired;
          /// <summary>
          /// Null gives auto-sized rows; otherwise this pixel height is read as each row is added,
          /// so changing it affects only rows added later.
          /// </summary>
          Nullable<Int32> iRowHeight;
          Grid grid;
          /// <summary>
          /// While true, the per-box Checked and Unchecked handlers stay silent so that a bulk
          /// operation can raise a single event itself.
          /// </summary>
          Boolean bIsIgnoringCheckChanged;
          /// <summary>
          /// Holds the boxes in insertion order, so index i is the i-th item added since the last
          /// ClearItems.
          /// </summary>
          List<FolderCreateCheckBox> checkboxs = new List<FolderCreateCheckBox>();
          public CheckListPanel()
          {
               grid = new Grid();
               // Column 0 is sized to fit the optional icon and column 1 takes the remaining width
               // for the check box.
               WpfUtil.AddGridColumns(grid, GridLength.Auto,
                                                    new GridLength(1, GridUnitType.Star));
               Content = grid;
          }
          public Boolean IsSelectionRequired { get => bIsRequired; set => bIsRequired = value; }
          public Nullable<Int32> FixedRowHeight { get => iRowHeight; set => iRowHeight = value; }
          public void AddItem(String text,
                                     Boolean bIsChecked, String descrip, ImageSource img)
          {
               RowDefinitionCollection rowDefs = grid.RowDefinitions;
               rowDefs.Add(new RowDefinition { Height = FixedRowHeight == null ? GridLength.Auto : new GridLength((Int32)FixedRowHeight) });
               TextBlock textBlock = new TextBlock
               {
                    Text = text + (String.IsNullOrWhiteSpace(descrip) ? String.Empty : " - " + descrip),
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(3),
                    TextTrimming = TextTrimming.CharacterEllipsis
               };
               FolderCreateCheckBox fancyCheckBox = new FolderCreateCheckBox { Content = textBlock, IsChecked = bIsChecked, Padding = new Thickness(5, 0, 0, 0), Tag = text };
               fancyCheckBox.Checked += new RoutedEventHandler(HandleChecked);
               fancyCheckBox.Unchecked += new RoutedEventHandler(HandleUnchecked);
               checkboxs.Add(fancyCheckBox);
               // RowDefinitions.Count - 1 is the row just added above, so the box and its icon
               // share that row.
               WpfUtil.AddToGrid(fancyCheckBox, grid, 1, grid.RowDefinitions.Count - 1, 1, 1);
               if (img != null)
               {
                    // The icon is sized from the source's own Width and Height rather than from
                    // the row height.
                    WpfUtil.AddToGrid(new System.Windows.Controls.Image
                    {
                         Source = img,
                         Margin = new Thickness(0, 0, 3, 0),
                         Width = img.Width,
                         Height = img.Height,
                    }, grid, 0, grid.RowDefinitions.Count - 1, 1, 1);
               }
          }
          public void AddItems(IEnumerable<String> strs)
          {
               foreach (String str in strs)
               {
                    AddItem(str, false, null, null);
               }
          }
          /// <summary>
          /// Raises the selection event for each single check unless a bulk operation is running.
          /// </summary>
          void HandleChecked(Object sender, RoutedEventArgs args)
          {
               if (!bIsIgnoringCheckChanged)
                    OnSelectionChanged(EventArgs.Empty);
          }
          void HandleUnchecked(Object sender, RoutedEventArgs args)
          {
               if (!bIsIgnoringCheckChanged)
                    OnSelectionChanged(EventArgs.Empty);
          }
          /// <summary>
          /// Clears rows and children together and starts a new list, so later indexes start again
          /// at 0.
          /// </summary>
          public void ClearItems()
          {
               grid.Children.Clear();
               grid.RowDefinitions.Clear();
               checkboxs = new List<FolderCreateCheckBox>();
          }
          public void CheckAll()
          {
               // The flag must be set before any box changes, or each box would raise its own
               // event.
               bIsIgnoringCheckChanged = true;
               // Avoid multiple calls to OnSelectionChanged.
               Boolean bDoCheckedChanged = checkboxs.Any(e => !e.IsChecked.Value);
               // Computed before the loop: an empty list, or a list that is already all checked,
               // raises no event.
               checkboxs.ForEach(e => e.IsChecked = true);
               if (bDoCheckedChanged)
                    OnSelectionChanged(EventArgs.Empty);
               // Cleared afterwards so that later single clicks raise events again.
               bIsIgnoringCheckChanged = false;
          }
          public void UncheckAll()
          {
               bIsIgnoringCheckChanged = true;
               // Avoid multiple calls to OnSelectionChanged.
               Boolean bDoCheckedChanged = checkboxs.Any(e => e.IsChecked.Value);
               checkboxs.ForEach(e => e.IsChecked = false);
               if (bDoCheckedChanged)
                    OnSelectionChanged(EventArgs.Empty);
               bIsIgnoringCheckChanged = false;
          }
          /// <summary>
          /// Comparing the nullable IsChecked with true leaves out unchecked and indeterminate
          /// boxes; results follow insertion order, and two items with the same text both appear.
          /// </summary>
          public List<String> GetCheckedTags()
          {
               const Boolean toFind = true;
               List<String> checkedItemStrs = new List<String>();
               foreach (FolderCreateCheckBox item in this.checkboxs)
               {
                    if (item.IsChecked == toFind)
                    {
                         checkedItemStrs.Add((String)item.Tag);
                    }
               }
               return checkedItemStrs;
          }
          /// <summary>
          /// Every box is set: boxes whose tag is in the list are checked and all others are
          /// unchecked, and because the flag is not set, each change raises its own selection
          /// event.
          /// </summary>
          public void SetCheckedTags(List<String> checkedTags)
          {
               foreach (FolderCreateCheckBox @checkbox in this.checkboxs)
               {
                    String text = @checkbox.Tag.ToString();
                    @checkbox.IsChecked = checkedTags.Contains(text);
               }
          }
          public List<Int32> GetCheckedIndexes()
          {
               const Boolean toFind = true;
               List<Int32> checkedIndices = new List<Int32>();
               for (Int32 index = 0; index < this.checkboxs.Count; index++)
               {
                    if (this.checkboxs[index].IsChecked == toFind)
                         checkedIndices.Add(index);
               }
               return (checkedIndices);
          }
          /// <summary>
          /// Only checks the listed positions; boxes not listed keep their current state, and
          /// indexes outside 0..Count-1 are ignored.
          /// </summary>
          public void SetCheckedIndexes(List<Int32> checkedIndices)
          {
               for (Int32 index = 0; index < this.checkboxs.Count; index++)
                    if (checkedIndices.Contains(index))
                         this.checkboxs[index].IsChecked = true;
          }
          public Boolean Validate(String reason)
          {
               Boolean valid = true;
               // Fails only when a selection is required and no box is checked, including when the
               // panel has no items.
               if (IsSelectionRequired && CollectionUtil.IsListNullOrEmpty(GetCheckedTags()))
               {
                    FocusFirstItem();
                    // The caller's reason is inserted into the message, so "folders" gives
                    // "Required selection: folders".
                    DialogService.ShowMessage(String.Format("Required selection: {0}", reason), null);
                    valid = false;
               }
               return valid;
          }
          public void FocusFirstItem()
          {
               // With no items, focus goes to the panel itself.
               if (HasItems())
                    checkboxs.First().Focus();
               else this.Focus();
          }
          public Boolean HasItems()
          {
               return !CollectionUtil.IsListNullOrEmpty(checkboxs);
          }
          /// <summary>
          /// Kept private and exposed only through the two methods below.
          /// </summary>
          event EventHandler CheckedChanged;
          public void AddSelectionChanged(EventHandler handler)
          {
               // Lock-free add: combine the handler with the current delegate and store it only if
               // the field still holds the value read; if another thread changed it meanwhile,
               // CompareExchange returns that newer value and the loop retries with it.
               EventHandler backup = CheckedChanged;
               EventHandler assumed;
               do
               {
                    assumed = backup;
                    EventHandler desired = (EventHandler)Delegate.Combine(assumed, handler);
                    backup = System.Threading.Interlocked.CompareExchange(ref CheckedChanged, desired, assumed);
               } while (backup != assumed);
          }
          public void RemoveSelectionChanged(EventHandler handler)
          {
               // Same retry loop as AddSelectionChanged, using Delegate.Remove; removing a handler
               // that was never added leaves the delegate unchanged.
               EventHandler backup = CheckedChanged;
               EventHandler assumed;
               do
               {
                    assumed = backup;
                    EventHandler desired = (EventHandler)Delegate.Remove(assumed, handler);
                    backup = System.Threading.Interlocked.CompareExchange(ref CheckedChanged, desired, assumed);
               } while (backup != assumed);
          }
          protected virtual void OnSelectionChanged(EventArgs e)
          {
               // The field is null when no handler is attached.
               if (CheckedChanged != null)
               {
                    CheckedChanged(this, e);
               }
          }
     }
}
