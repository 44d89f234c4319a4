/*
 * Shows an IList<T> as a vertical stack of items that can be reordered with move buttons or by
 * dragging. For each source item, SetItems builds a LabeledCountItem label and a
 * SelectableListItem control; the labels are kept in myPIUlist in source order and mapped to their
 * controls in myPiuIndex. RefreshPanel puts those controls into the stack panel. Each move changes
 * myPIUlist and the source list in step. A single adorner marks the drop position during a drag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Views;

/// <summary>
/// List control whose items can be reordered with move buttons or by drag and drop.
/// </summary>
internal sealed partial class SortableListBox<T> : ScrollHost
{
    public SortableListBox()
    {
        Focusable = false; // To prevent it taking the focus.

        mySp = ControlFactory.CreateStackPanel(
               Orientation.Vertical,
               null,
               (Brush)FindResource(ResourceStrings.ResolveString(548603395)),
               HorizontalAlignment.Stretch,
               VerticalAlignment.Stretch);

        Content = mySp;

        CanContentScroll = false; //forces the scroll viewer "whole control" scroll mode instead of item based scroll mode.

        VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto;
        HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Disabled;

        InitialiseDragAndDropManipulations();
        myPropertyGetter = new FastPropertyGetter(typeof(T));
    } //end of constructor

    #region Fields

    /// <summary>
    /// The display path and the selectors are read only when SetItems builds the labels, so
    /// changing them later has no effect until items are set again.
    /// </summary>
    private string myEmptyItemText = ResourceStrings.ResolveString(548420423);
    private string myDisplayMemberPath = ResourceStrings.ResolveString(548613903);

    private Func<T, ImageSource> myImageSelector;
    private Func<T, string> myToolTipSelector;
    private bool myIsModified;

    /// <summary>
    /// Index i here must match index i of the source list, because RefreshPanel and the move
    /// methods use one index for both.
    /// </summary>
    readonly List<LabeledCountItem> myPIUlist = new List<LabeledCountItem>();

    readonly Dictionary<LabeledCountItem, SelectableListItem> myPiuIndex
      = new Dictionary<LabeledCountItem, SelectableListItem>();

    private readonly StackPanel mySp;
    private IList<T> mySource;

    /// <summary>
    /// Holds the label of the last clicked item, which RefreshPanel uses to restore the selection
    /// after rebuilding the panel.
    /// </summary>
    private LabeledCountItem myCurrentSelection;

    private readonly FastPropertyGetter myPropertyGetter;

    /// <summary>
    /// Set by an item's DragEnter and cleared in DragLeave, so the deferred check there can tell
    /// whether the drag has moved on to another item.
    /// </summary>
    private bool isDropping;
    private ResizeGuideAdorner myDragAdorner; // Overlays the data being dropped.

    private event ErrorEventHandler ErrorRaised;

    #endregion //Fields

    #region Properties

    public string GetEmptyItemText()
    {
        return myEmptyItemText;
    }

    public void SetEmptyItemText(string value)
    {
        myEmptyItemText = value;
    }

    public string GetDisplayMemberPath()
    {
        return myDisplayMemberPath;
    }

    public void SetDisplayMemberPath(string value)
    {
        myDisplayMemberPath = value;
    }

    public Func<T, ImageSource> GetImageSelector()
    {
        return myImageSelector;
    }

    public void SetImageSelector(Func<T, ImageSource> value)
    {
        myImageSelector = value;
    }

    public Func<T, string> GetToolTipSelector()
    {
        return myToolTipSelector;
    }

    public void SetToolTipSelector(Func<T, string> value)
    {
        myToolTipSelector = value;
    }

    public bool GetIsModified()
    {
        return myIsModified;
    }

    public void SetIsModified(bool value)
    {
        myIsModified = value;
    }

    public IList<T> GetItems()
    {
        return mySource;
    }

    public void SetItems(IList<T> value)
    {
        // The value must not be null, because UpdatePositionNotation enumerates it without a
        // check. The panel itself changes only on the next RefreshPanel.
        mySource = value;
        UpdatePositionNotation();
        SetIsModified(false);
    }

    #endregion //Properties

    #region Methods

    void UpdatePositionNotation()
    {
        // Both collections are rebuilt from scratch, so labels and controls from a previous list
        // are discarded.
        myPIUlist.Clear();
        myPiuIndex.Clear();
        LabeledCountItem piu;
        int ordinal = 0;
        foreach (var t in GetItems())
        {
            // With an empty path the item itself is displayed; otherwise the named property is
            // read through myPropertyGetter.
            object o = string.IsNullOrEmpty(GetDisplayMemberPath()) ? t : myPropertyGetter.Get(t, GetDisplayMemberPath());
            // A null or blank value gets the empty-item text with an ordinal that counts only such
            // items. For example, the second blank item gets 2, whatever its position in the list.
            if (o == null || string.IsNullOrWhiteSpace(o.ToString()))
            {
                piu = new LabeledCountItem(++ordinal, GetEmptyItemText());
            }
            else
            {
                piu = new LabeledCountItem(o.ToString());
            }
            if (GetImageSelector() != null)
            {
                piu.Image = GetImageSelector()(t);
            }
            if (GetToolTipSelector() != null)
            {
                piu.ImageToolTip = GetToolTipSelector()(t);
            }
            myPIUlist.Add(piu);
            SelectableListItem lbi = new SelectableListItem()
            {
                Tag = piu,
                Text = piu.DisplayText,
                Image = piu.Image,
                ImageToolTip = piu.ImageToolTip
            };
            // Labels that carry a count are drawn in italics with a brush from the resources.
            if (piu.GetCount().HasValue)
            {
                lbi.SetTextForeground((Brush)FindResource(ResourceStrings.ResolveString(548637001)));
                lbi.SetTextFontStyle(FontStyles.Italic);
            }

            // The drag-started and value-changed events both start a drag, and the selection event
            // records the selection. The button event moves the item up, and the value-changing
            // event moves it down.
            lbi.AddDragStartedHandler(bei_PreviewMouseMove);
            lbi.AddSelectionChangedHandler(bei_MouseLeftButtonDown);
            lbi.AddButtonPressedHandler(bei_MoveUpPressed);
            lbi.AddValueChangingHandler(bei_MoveDownPressed);
            lbi.AddValueChangedHandler(bei_PreviewMouseMove);

            lbi.DragEnter += bei_DragEnter;  // first in sequence of events
            lbi.DragLeave += bei_DragLeave;  // second
            lbi.DragOver += bei_DragOver;
            lbi.Drop += bei_Drop; // last in sequence of events
            // Dictionary.Add throws if an equal label is already a key.
            myPiuIndex.Add(piu, lbi);
        }
    }

    public void RefreshPanel()
    {
        mySp.Children.Clear();
        if (CollectionUtil.IsListNullOrEmpty((IList)GetItems()))
        {
            return;
        }

        // Controls are added in myPIUlist order, and only the first one gets a top margin of 5.
        for (int i = 0; i <= (GetItems().Count - 1); i++)
        {
            LabeledCountItem piu = myPIUlist[i];
            double topmargin = (mySp.Children.Count == 0) ? 5 : 0;
            SelectableListItem bei = myPiuIndex[piu];
            bei.Margin = new Thickness(5, topmargin, 5, 4); /* Prevent row's content running together */
            // Selection is reapplied by comparing each label with myCurrentSelection using Equals.
            bei.IsSelected = piu.Equals(myCurrentSelection);
            mySp.Children.Add(bei);
        }
        PlaceBordersOnTop();
    }

    void bei_PreviewMouseMove(object sender, EventArgs e)
    {
        SelectableListItem bei = (SelectableListItem)sender;
        // Starts a move drag carrying the item's label, which is the data type that
        // OnPreviewDragOver and DragLeave check for. DoDragDrop blocks until the drag ends.
        DragDrop.DoDragDrop(bei, bei.Tag, DragDropEffects.Move);
    }

    void bei_MouseLeftButtonDown(object sender, EventArgs e)
    {
        SelectableListItem bei = (SelectableListItem)sender;
        // The clicked control keeps its own IsSelected state; only the other controls are cleared.
        myCurrentSelection = (LabeledCountItem)bei.Tag;
        // Everything other than the current item is not selected.
        //
        mySp.Children.OfType<SelectableListItem>().ToList().Except(new[] { bei }).ToList()
          .ForEach(b => { b.IsSelected = false; });
    }

    void bei_MoveUpPressed(object sender, EventArgs e)
    {
        try
        {
            SelectableListItem bei = (SelectableListItem)sender;
            LabeledCountItem piu = (LabeledCountItem)bei.Tag;
            // After a move, the panel is rebuilt, and the moved control is found again by its
            // label so it can be scrolled into view.
            if (MoveUp(piu))
            {
                RefreshPanel();
                bei = FindListItem(piu);
                if (bei != null)
                {
                    bei.BringIntoView();
                    bei.ShowDivider();
                }
                SetIsModified(true);
            }
        }
        catch (Exception ex)
        {
            // The exception goes to ErrorRaised instead of leaving the event handler; with no
            // subscriber, it is not reported anywhere.
            OnErrorRaised(ex, null);
        }
    }

    void bei_MoveDownPressed(object sender, EventArgs e)
    {
        try
        {
            SelectableListItem bei = (SelectableListItem)sender;
            LabeledCountItem piu = (LabeledCountItem)bei.Tag;
            if (MoveDown(piu))
            {
                RefreshPanel();
                bei = FindListItem(piu);
                if (bei != null)
                {
                    bei.BringIntoView();
                    bei.HideDivider();
                }
                SetIsModified(true);
            }
        }
        catch (Exception ex)
        {
            OnErrorRaised(ex, null);
        }
    }

    bool MoveUp(LabeledCountItem piu)
    {
        int ix = myPIUlist.IndexOf(piu);
        if (ix <= 0) // can't find or first already
        {
            return false;
        }
        // Example: with A, B, C and B at index 1, both lists become B, A, C.
        myPIUlist.RemoveAt(ix);
        myPIUlist.Insert(ix - 1, piu);
        var o = GetItems()[ix];
        GetItems().RemoveAt(ix);
        GetItems().Insert(ix - 1, o);
        return true;
    }

    bool MoveDown(LabeledCountItem piu)
    {
        int ix = myPIUlist.IndexOf(piu);
        if ((ix == -1) || (ix == (myPIUlist.Count - 1))) // can't find or last already
        {
            return false;
        }

        myPIUlist.RemoveAt(ix);
        myPIUlist.Insert(ix + 1, piu);
        var o = GetItems()[ix];
        GetItems().RemoveAt(ix);
        GetItems().Insert(ix + 1, o);
        return true;
    }

    public bool MoveItemTo(LabeledCountItem piu, int ix)
    {
        int n = myPIUlist.IndexOf(piu);
        // Example: moving the label at index 0 to index 2 in A, B, C first gives B, C and then B,
        // C, A. A target above the last index returns false and changes nothing.
        if ((n == -1) || (ix > (GetItems().Count - 1)))
        {
            return false;
        }

        myPIUlist.RemoveAt(n);
        myPIUlist.Insert(ix, piu);
        var o = GetItems()[n];
        GetItems().RemoveAt(n);
        GetItems().Insert(ix, o);
        return true;
    }

    private void PlaceBordersOnTop()
    {
        foreach (SelectableListItem item in mySp.Children.OfType<SelectableListItem>())
        {
            bool isFirst = item == mySp.Children[0];
            bool isLast = item == mySp.Children[mySp.Children.Count - 1];
            bool isOnly = mySp.Children.Count == 1;
            // With several items, the first gets (true, false), the last (false, true) and the
            // others (true, true). A lone item gets (false, false).
            item.ConfigureDivider(!isLast && !isOnly, !isFirst && !isOnly);
        }
    }

    private SelectableListItem FindListItem(LabeledCountItem piu)
    {
        // SingleOrDefault throws if two controls carry the same label and returns null if none
        // does, which the move handlers check for.
        return mySp.Children.OfType<SelectableListItem>().SingleOrDefault(item => ReferenceEquals(item.Tag, piu));
    }

    #endregion //Methods

    #region Technicalities // pertaining to graphic user behaviours in drag and drop.

    void bei_DragEnter(object sender, DragEventArgs e)
    {
        isDropping = true;
    }

    void bei_DragLeave(object sender, DragEventArgs e) // Response to mouse moving out of the item
    {
        ClearDropIndicators();

        if (e.Data.GetDataPresent(typeof(LabeledCountItem)))
        {
            SelectableListItem source = (SelectableListItem)sender;
            // Cleared here so that the deferred check below sees true only if another item's
            // DragEnter has run before the callback.
            isDropping = false;

            // Only remove the insert indicator when the drag has not entered another item meanwhile.
            //
            source.Dispatcher.BeginInvoke(() =>
            {
                if (!isDropping)
                {
                    HideDropIndicator();
                }
            }, Array.Empty<object>());
            e.Handled = true;
        }
    }

    public void ShowDropIndicator(SelectableListItem bei, bool above)
    {
        // Only one adorner exists at a time, and a call while one is shown is ignored, so the old
        // one must be hidden before another position can be marked.
        if (myDragAdorner == null)
        {
            myDragAdorner = new ResizeGuideAdorner(bei, above, 0d, above ? 2 : -2, null);
            bei.BringIntoView();
            AdornerLayer aLayer = AdornerLayer.GetAdornerLayer(this);
            aLayer.Add(myDragAdorner);
        }
    }

    public void HideDropIndicator()
    {
        AdornerLayer aLayer = AdornerLayer.GetAdornerLayer(this);
        // Does nothing when no adorner is shown. Resetting the field lets the next
        // ShowDropIndicator create a new adorner.
        if (myDragAdorner != null)
        {
            aLayer.Remove(myDragAdorner);
            myDragAdorner = null;
        }
    }

    protected override void OnDragEnter(DragEventArgs e)
    {
        ToggleDropInsidicators();
        base.OnDragEnter(e);
    }

    protected override void OnDragLeave(DragEventArgs e)
    {
        ClearDropIndicators();
        base.OnDragLeave(e);
    }

    protected override void OnPreviewDragOver(DragEventArgs e)
    {
        // Drag data of any other type returns here, so Calculate and the base handling run only
        // for list labels.
        if (!e.Data.GetDataPresent(typeof(LabeledCountItem)))
        {
            return;
        }
        Calculate(e);
        base.OnPreviewDragOver(e);
    }

    #endregion //Technicalities

    #region Errors

    public void AddErrorRaised(ErrorEventHandler handler)
    {
        ErrorRaised += handler;
    }

    public void RemoveErrorRaised(ErrorEventHandler handler)
    {
        ErrorRaised -= handler;
    }

    protected void OnErrorRaised(ExceptionEventArgs2 e)
    {
        ErrorRaised?.Invoke(this, e);
    }

    protected void OnErrorRaised(Exception exception, string message)
    {
        OnErrorRaised(new ExceptionEventArgs2(exception, message));
    }

    #endregion //Errors
}
