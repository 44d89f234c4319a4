using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Network;
using Morph.CSContracts.Util;
using Morph.Workflow;
using Morph.Workflow.Workspace;
using Morph.Wpf.Common.Utils;
using Views;

/// <summary>
/// Grid listing items of which some may be missing; missing items are marked with a problem icon and a tooltip.
/// </summary>
internal sealed class MissableItemSelector : GridHost
{
    private MissableItem m_previouslySelectedItemForRedrawingReasons;
    private MissableItemComparer m_morphStringComparer;
    private bool m_isInSizeChanged;
    private SelectionChangedEventHandler m_selectionChangedHandler;

    public MissableItemSelector()
    {
        SetItemType(typeof(MissableItem));
        HasGridLines = false;
        SetBindingPath(ResourceStrings.ResolveString(548573399));
        SetHorizontalScrollVisible(false);
        SetSortOrder(ListSelectionMode.Extended);
        SetGroupingEnabled(true);
        SetFilterBarVisible(false);
        HeaderRowCount = 16;
        SetDefaultWidth(5);
        RowHeight = 2;
        ColumnSpacing = 2;
        ScrollStep = 22;
        Func<int, ImageSource[]> e = GetRowImageSources;
        SetCellImages(e);
        Func<int, int, string> e1 = GetCellToolTipMessage;
        SetCellTextFormatter(e1);
        var columnList = new List<ColumnSpec> { new ColumnSpec() };
        SetColumns(columnList);
        SizeChanged += ColumnSelectorSizeChanged;
    }

    /// <summary>
    /// The column is resized only while the updating flag is set. At other times size changes leave
    /// the column width as it is.
    /// </summary>
    private void ColumnSelectorSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (GetIsUpdating())
        {
            AlignContentWidth();
        }
    }

    /// <summary>
    /// An item is flagged missing only when missingValues is non-null and does not contain it. A
    /// null missingValues flags nothing, and a null value produces an empty list.
    /// </summary>
    public void SetItems(IEnumerable<string>? value, IEnumerable<string>? missingValues, bool ignoreCase)
    {
        var list = new List<MissableItem>();
        bool hasMissingValues;

        // Membership is tested ordinally, ignoring case only when ignoreCase is true.
        IEqualityComparer<string> comparer = ignoreCase == true ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;
        hasMissingValues = false;
        if (value is not null)
        {
            foreach (var item in value)
            {
                var displayItem = new MissableItem(item, false);
                list.Add(displayItem);
                displayItem.IsMissing = missingValues is not null && !missingValues.Contains(item, comparer);
                if (displayItem.IsMissing)
                {
                    hasMissingValues = true;
                }
            }
        }
        // The comparer kept here is used later by SelectItem. It ignores case with
        // invariant-culture rules, which can match differently from the ordinal test above.
        m_morphStringComparer = ignoreCase ? new MissableItemComparer(StringComparer.InvariantCultureIgnoreCase) : new MissableItemComparer();
        // The first column is frozen only when at least one item is flagged.
        FrozenColumnCount = hasMissingValues ? 1 : 0;
        SetItemsSource(list);
    }

    /// <summary>
    /// The predicate's result for each object is passed to MissableItem as its second argument.
    /// This method does not replace the comparer set by an earlier SetItems.
    /// </summary>
    public void SetItemsByPredicate(IEnumerable value, Func<object?, bool> func)
    {
        var list = new List<MissableItem>();
        bool hasMissingValues = false;
        if (value is not null)
        {
            foreach (object o in value)
            {
                var displayItem = new MissableItem(o, func(o));
                list.Add(displayItem);
                if (displayItem.IsMissing)
                {
                    hasMissingValues = true;
                }
            }
        }

        FrozenColumnCount = hasMissingValues ? 1 : 0;
        SetItemsSource(list);
    }

    /// <summary>
    /// Always returns a one-element array. The element is null for rows that are out of range or
    /// not missing, so only missing rows show the problem icon.
    /// </summary>
    private ImageSource[] GetRowImageSources(int rowIndex)
    {
        ImageSource? assignIcon = null;
        // The range check is inclusive at both ends, covering indices 0 to Count - 1.
        if (!CollectionUtil.IsListNullOrEmpty(GetItems()) && NumberUtil.IsBetween(rowIndex, 0, GetItems().Count - 1, true, true) && GetItems()[rowIndex].IsMissing)
        {
            assignIcon = ResourceLoader.GetImage("problem.ico");
        }

        return new ImageSource[] { assignIcon };
    }

    /// <summary>
    /// The column index does not affect the result. Every cell of a missing row gets the same
    /// tooltip.
    /// </summary>
    private string GetCellToolTipMessage(int rowIndex, int columnIndex)
    {
        if (!CollectionUtil.IsListNullOrEmpty(GetItems()) && NumberUtil.IsBetween(rowIndex, 0, GetItems().Count - 1, true, true) && GetItems()[rowIndex].IsMissing)
        {
            return Localizer.Localize("Missing value");
        }

        return string.Empty;
    }

    public bool HasItems()
    {
        return CollectionUtil.IsListNullOrEmpty(GetItems()) == false;
    }

    public List<MissableItem> GetItems()
    {
        return GetItemsSource() as List<MissableItem>;
    }

    public MissableItem GetSelectedItem2()
    {
        return GetSelectedItem() as MissableItem;
    }

    /// <summary>
    /// A null argument clears the selection. Otherwise the matching item from the current list is
    /// selected, or nothing if there is no match.
    /// </summary>
    public void SelectItem(MissableItem toSelect)
    {
        if (toSelect is null)
        {
            SetSelectedItem(null);
        }
        else
        {
            MissableItem item = null;
            if (toSelect is not null)
            {
                // Falls back to the item's own Equals when SetItems has never supplied a comparer.
                item = m_morphStringComparer is not null ? GetItems().FirstOrDefault(compareItem => m_morphStringComparer.Equals(compareItem, toSelect)) : GetItems().FirstOrDefault(compareItem => compareItem.Equals(toSelect));
            }
            SetSelectedItem(item);
        }

        // The listeners get SelectionChangedEventArgs only when the selected reference actually
        // changes, so selecting the same item twice raises it once.
        if (!ReferenceEquals(m_previouslySelectedItemForRedrawingReasons, GetSelectedItem()))
        {
            var args = new SelectionChangedEventArgs(System.Windows.Controls.Primitives.Selector.SelectionChangedEvent,
                new ArrayList { m_previouslySelectedItemForRedrawingReasons },
                new ArrayList { GetSelectedItem() });
            // This field is updated before the handlers run, so a handler that calls SelectItem
            // again compares against the new selection.
            m_previouslySelectedItemForRedrawingReasons = GetSelectedItem() as MissableItem;
            OnSelectionChanged(args);
        }
    }

    public void ClearSelection()
    {
        SetAutoScrollEnabled(false);
    }

    public bool ContainsValue(string value)
    {
        // Compares the ToString of each value ordinally and case-sensitively, whatever ignoreCase
        // was. Items with a null value never match.
        return System.Linq.Enumerable.Any(GetItems(), displayItem => displayItem.Value != null && displayItem.Value.ToString() == value);
    }

    public bool GetIsUpdating()
    {
        return m_isInSizeChanged;
    }

    public void SetIsUpdating(bool value)
    {
        m_isInSizeChanged = value;
    }

    private void AlignContentWidth()
    {
        double scrollWidth = GetItems() is not null && GetItems().Count > ActualHeight ? GetScrollBarWidth() : 0;
        Columns[0].Width = ActualWidth - scrollWidth;
    }

    public void AddSelectionChangedHandler(SelectionChangedEventHandler handler)
    {
        m_selectionChangedHandler += handler;
    }

    public void RemoveSelectionChangedHandler(SelectionChangedEventHandler handler)
    {
        m_selectionChangedHandler -= handler;
    }

    /// <summary>
    /// Only handlers added through AddSelectionChangedHandler are invoked. When none are
    /// registered, nothing happens.
    /// </summary>
    protected void OnSelectionChanged(SelectionChangedEventArgs args)
    {
        m_selectionChangedHandler?.Invoke(this, args);
    }
}
