/*
 * WPF code-behind for a three-tab editor view that remembers the last selected tab in a static
 * field and restores it when a new instance is built. UpdatePages reloads the first page and, only
 * when the model has a selection, gives the other two pages that selection's tab, the model and
 * the owner. Commit, close and enable checks consult only the first page, and only while its tab
 * is selected. A mouse-down on a tab header tries a commit without asking the user and uses the
 * three-valued result to allow or block the switch.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Views
{
  /// <summary>
  /// Interaction logic for ObjectEditorView.xaml
  /// </summary>
  internal sealed partial class ObjectEditorView : EditorBase
  {
    /// <summary>
    /// Shared by every instance, so a recreated view opens on the same tab; starts at 0, the first
    /// tab.
    /// </summary>
    private static int lastSelectedIndex;

    #region Construcor
    public ObjectEditorView()
    {
      InitializeComponent();

      this.MainTabs.SelectedIndex = ObjectEditorView.GetLastSelectedIndex();
    }
    #endregion

    //- Static methods -------------------------------------------------------------------------

    #region Static
    public static int GetLastSelectedIndex()
    {
      return ObjectEditorView.lastSelectedIndex;
    }

    public static void SetLastSelectedIndex(int index)
    {
      ObjectEditorView.lastSelectedIndex = index;
    }
    #endregion

    //- Overriden Methodss -------------------------------------------------------------------------

    #region Overriden Methods
    public override void UpdatePages()
    {
      this.PageOneContent.LoadData();

      // The cast to object makes this a plain reference null check that skips any overloaded ==
      // operator.
      if ((object)this.GetModel().GetSelection() != null)
      {
        this.PageTwoContent.SetTab(this.GetModel().GetSelection().GetTab());
        this.PageTwoContent.SetModel(this.GetModel());
        this.PageTwoContent.SetOwner(this.GetOwner());
        this.PageTwoContent.UpdatePages();

        this.PageThreeContent.SetTab(this.GetModel().GetSelection().GetTab());
        this.PageThreeContent.SetModel(this.GetModel());
        this.PageThreeContent.SetOwner(this.GetOwner());
        this.PageThreeContent.RefreshButtons();
      }
    }

    public void SelectPageTwoTab()
    {
      this.MainTabs.SelectedItem = this.PageTwoTab;
    }

    public bool IsPageOneTabSelected()
    {
      return this.MainTabs.SelectedItem == this.PageOneTab;
    }

    public bool IsPageTwoTabSelected()
    {
      return this.MainTabs.SelectedItem == this.PageTwoTab;
    }

    public bool IsPageThreeTabSelected()
    {
      return this.MainTabs.SelectedItem == this.PageThreeTab;
    }

    public override bool? TryCommit(bool askUser)
    {
      if (this.IsPageOneTabSelected() == true && this.PageOneContent.IsModified() == true)
      {
        return UnsavedChangesPrompt.Confirm(this, askUser);
      }

      // Null means nothing needed committing, so callers can tell it apart from a commit result.
      return null;
    }

    public override bool CanClose()
    {
      if (this.IsPageOneTabSelected() == true && this.PageOneContent.CanClose() == false)
      {
        return false;
      }

      return true;
    }

    public override void SetContentEnabled(bool enabled = true)
    {
      if (this.IsPageOneTabSelected() == true)
      {
        this.PageOneContent.SetContentEnabled(enabled);
      }
    }
    #endregion

    //- Event Handlers -------------------------------------------------------------------------

    #region Event Handlers
    private void MainTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      ObjectEditorView.SetLastSelectedIndex(this.MainTabs.SelectedIndex);
    }

    private void OnTabPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      var result = this.TryCommit(false);

      // Null or true lets the clicked tab become selected, while false keeps the current one.
      if (result != false)
      {
        this.MainTabs.SelectedItem = sender as System.Windows.Controls.TabItem;
      }

      // When a commit was attempted, marking the event handled stops the default mouse handling.
      if (result != null)
      {
        e.Handled = true;
      }
    }
    #endregion
  }
}
