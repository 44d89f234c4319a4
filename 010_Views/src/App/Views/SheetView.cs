/*
 * Presents a two-column label/value sheet: a bold header row over a scrollable ScrollList that
 * spans both columns. Almost every public member forwards straight to the list. These members read
 * or replace the callbacks the list uses for row count, header, cell and tooltip text, enabled
 * state, and change and selection notifications, each taking a row index. Any size change turns
 * word wrap off again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;

namespace App.Views
{
  internal sealed class SheetView : UserControl
  {
    /// <summary>
    /// Holds the rows and all callbacks. It is created once in the constructor and never replaced.
    /// </summary>
    private ScrollList _list;
    private CollapsiblePanel _scrollHost;

    public SheetView()
    {
      IsTabStop = false;

      Grid grid = new Grid();
      // Two equal star columns split the width in half. The header row sizes to its content and
      // the list row takes the remaining height.
      WpfUtil.AddGridColumns(grid, new GridLength(0.5, GridUnitType.Star), new GridLength(0.5, GridUnitType.Star));
      WpfUtil.AddGridRows(grid, GridLength.Auto, new GridLength(1, GridUnitType.Star));

      Border labelBorder = GetHeaderFor(Localize("IdeTreeColumn_Label"));
      WpfUtil.AddToGrid(labelBorder, grid, 0, 0, 1, 1);

      Border valueBorder = GetHeaderFor(Localize("IdeTreeColumn_Value"));
      WpfUtil.AddToGrid(valueBorder, grid, 1, 0, 1, 1);

      _list = new ScrollList();
      _list.Margin = new Thickness(0, 2, 0, 0);
      // The host wraps the list, and the list's ScrollOwner points back at the host, so each
      // references the other.
      _scrollHost = ScrollHostFactory.CreateScrollHost(_list, true, null, ScrollBarVisibility.Auto, ScrollBarVisibility.Auto);
      _list.ScrollOwner = _scrollHost;
      // Placed in row 1 spanning both columns, under the two headers.
      WpfUtil.AddToGrid(_scrollHost, grid, 0, 1, 2, 1);

      Content = grid;

      SizeChanged += Parameters_SizeChanged;

      // The brush is looked up by resource key at construction; FindResource throws when the key
      // is not found.
      Background = (Brush)FindResource(StringResources.Get(1620361212));
    }

    public void SetWordWrap(bool b)
    {
      _list.SetWordWrap(b);
    }
    public void Reset()
    {
      _list.Reset();
    }
    /// <summary>
    /// Offset 0 is the top of the list.
    /// </summary>
    public void ScrollToTop()
    {
      _list.SetVerticalOffset(0);
    }

    public int GetRowCount()
    {
      return _list.GetRowCount();
    }

    public void SetRowCount(int count)
    {
      _list.SetRowCount(count);
    }

    public bool GetCanEdit()
    {
      return _list.GetCanEdit();
    }

    public void SetCanEdit(bool b)
    {
      _list.SetCanEdit(b);
    }

    public Func<int, string> GetHeaderText()
    {
      return _list.GetHeaderText();
    }

    public void SetHeaderText(Func<int, string> func)
    {
      _list.SetHeaderText(func);
    }

    public Func<int, string> GetCellText()
    {
      return _list.GetCellText();
    }

    public void SetCellText(Func<int, string> func)
    {
      _list.SetCellText(func);
    }

    public Func<int, string> GetTooltipText()
    {
      return _list.GetTooltipText();
    }

    public void SetTooltipText(Func<int, string> func)
    {
      _list.SetTooltipText(func);
    }

    public Func<int, bool> GetEnabledPredicate()
    {
      return _list.GetEnabledPredicate();
    }

    public void SetEnabledPredicate(Func<int, bool> c)
    {
      _list.SetEnabledPredicate(c);
    }

    public Action<int, bool> GetRowChanged()
    {
      return _list.GetRowChanged();
    }

    public void SetRowChanged(Action<int, bool> c)
    {
      _list.SetRowChanged(c);
    }

    public Action<int, string> GetValueChanged()
    {
      return _list.GetValueChanged();
    }

    public void SetValueChanged(Action<int, string> func)
    {
      _list.SetValueChanged(func);
    }

    public Action<int> GetRowSelected()
    {
      return _list.GetRowSelected();
    }

    public void SetRowSelected(Action<int> func)
    {
      _list.SetRowSelected(func);
    }

    private Border GetHeaderFor(string text)
    {
      // Each header is bold text with a 5-unit margin, inside a border that draws only a 1-unit
      // bottom edge.
      TextBlock tb = ScrollHostFactory.CreateTextBlock(text, new Thickness(5), HorizontalAlignment.Left, VerticalAlignment.Center, false, false, false, null);
      tb.FontWeight = FontWeights.Bold;
      return ScrollHostFactory.CreateBorder(tb, Localize(StringResources.Get(1620375705)), StringResources.Get(1620361172), new Thickness(0, 0, 0, 1), null, null, null);
    }

    protected string Localize(string key)
    {
      // A missing translation becomes an empty string, so headers never receive null text.
      return Localizer.Localize(this, key) ?? string.Empty;
    }

    private void Parameters_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // Any earlier SetWordWrap(true) is undone on each resize.
      _list.SetWordWrap(false);
    }
  }
}
