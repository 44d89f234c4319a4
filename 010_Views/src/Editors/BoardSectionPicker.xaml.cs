using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Boards;
using Morph.CSContracts.Util;

namespace Editors
{
  /// <summary>Shows and picks a board section.</summary>
  internal sealed partial class BoardSectionPicker : UserControl
  {  
    /// <summary>View model of this control</summary>
    private BoardSectionViewModel viewModel;

    /// <summary>Toggles the 'edit mode' GUI</summary>
    private bool canChange;
    
    /// <summary>
    /// This leaves the view model null, and UpdateView reads it. Call SetViewModel before
    /// SetCanChange or UpdateView.
    /// </summary>
    public BoardSectionPicker()
    {
      InitializeComponent();
    }

    ///<param name="model">Board section view model</param>
    public BoardSectionPicker(BoardSectionViewModel model) : this()
    {
      SetViewModel(model);
      DataContext = model;
      UpdateView();
    }

    /// <summary>Getter of <see cref="viewModel"/> field. </summary>
    public BoardSectionViewModel GetViewModel() { return viewModel; }

    /// <summary>Setter of <see cref="viewModel"/> field.</summary>
    public void SetViewModel(BoardSectionViewModel model) { viewModel = model; }

    /// <summary>Updates the GUI based on its current state.</summary>
    private void UpdateView()
    {
      // Editable empty slot shows the clear link. Filled slot without a section shows the hint. A
      // section shows the change link. The buttons appear only when editable and the slot is not
      // empty.
      WpfUtil.SetVisibility(CanChange() && GetViewModel().IsEmptySlot(), clearBorder);
      WpfUtil.SetVisibility(!GetViewModel().IsEmptySlot() && !GetViewModel().HasSection(), hintBorder);
      WpfUtil.SetVisibility(GetViewModel().HasSection(), changeBorder);
      WpfUtil.SetVisibility(CanChange() && !GetViewModel().IsEmptySlot(), selectionPanel);

      // Without a section the label keeps its old text, but changeBorder is hidden then.
      if (GetViewModel().HasSection()){ sectionLabel.Text = GetViewModel().GetSectionTitle(); }
    }

    // Event handlers

    private void OnChangeClick(object sender, RoutedEventArgs e)
    {
      // The current section is passed in as the dialog's starting selection.
      PickSection(GetViewModel().GetSection());
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
      RaiseCloseRequested(EventArgs.Empty);
    }

    private void OnHintMouseEnter(object sender, MouseEventArgs e)
    {
      // The full hint is visible only while the pointer is over the hint border.
      WpfUtil.SetVisibility(true, hintText);
    }

    private void OnHintMouseLeave(object sender, MouseEventArgs e)
    {
      WpfUtil.SetVisibility(false, hintText);
    }

    private void OnClearMouseDown(object sender, MouseButtonEventArgs e)
    {
      // Null only means no preselection. The section is never cleared to null, because a null
      // result is ignored.
      PickSection(null);
    }

    private void OnChangeMouseDown(object sender, MouseButtonEventArgs e)
    {
      PickSection(GetViewModel().GetSection());
    }

    /// <summary>Shows the section dialog and assigns the picked section.</summary>
    private void PickSection(BoardSectionItem section)
    {
      // When the control is not editable, every pick path is ignored.
      if(!CanChange()) return;
      section = BoardSectionDialog.Show(section, Window.GetWindow(this));
      // The previous section is captured before SetSection, so the event carries (old, new). It
      // fires even if the same section was picked again.
      if(section!=null)
        { BoardSectionItem previous = GetViewModel().GetSection(); GetViewModel().SetSection(section); RaiseSectionChanged(previous, section); }
    }

    /// <summary>Gets whether this control is editable</summary>
    public bool CanChange()        { return  canChange; }

    /// <summary>Setter of <see cref="canChange"/></summary>
    ///<param name="value"></param>
    public void SetCanChange(bool value) { canChange = value; UpdateView(); }

    // Events

    private event ObjectEventHandler<Tuple<BoardSectionItem, BoardSectionItem>> SectionChanged;

    /// <summary>Adds a handler of <see cref="SectionChanged"/>.</summary>
    public void AddSectionChangedHandler(ObjectEventHandler<Tuple<BoardSectionItem, BoardSectionItem>> h) { SectionChanged += h; }

    /// <summary>Removes a handler of <see cref="SectionChanged"/>.</summary>
    public void RemoveSectionChangedHandler(ObjectEventHandler<Tuple<BoardSectionItem, BoardSectionItem>> h) { SectionChanged -= h; }

    /// <summary>
    /// The events are private, so listeners subscribe through the Add/Remove methods.
    /// </summary>
    private event EventHandler CloseRequested;
    
    /// <summary>Adds a handler of <see cref="CloseRequested"/>.</summary>
    public void AddCloseRequestedHandler(EventHandler h) { CloseRequested += h; }

    /// <summary>Removes a handler of <see cref="CloseRequested"/>.</summary>
    public void RemoveCloseRequestedHandler(EventHandler h) { CloseRequested -= h; }

    /// <summary>Raises <see cref="SectionChanged"/> event.</summary>
    protected void RaiseSectionChanged(BoardSectionItem arg0, BoardSectionItem arg1) { if (SectionChanged!=null) { SectionChanged(this, new ObjectEventArgs<Tuple<BoardSectionItem, BoardSectionItem>>(new Tuple<BoardSectionItem, BoardSectionItem>(arg0, arg1))); } }

    /// <summary>Raises <see cref="CloseRequested"/> event.</summary>
    protected void RaiseCloseRequested(EventArgs e) { if (CloseRequested!=null) { CloseRequested(this, e); } }
  }
}
