namespace App.Views {
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Interaction logic for ItemSelectionDialog.xaml
/// </summary>
internal sealed partial class ItemSelectionDialog : DialogWindowBase 
{
    public ItemSelectionDialog() 
    {
        // Runs before InitializeComponent and only sets a field.
        this.SetPromptText(this.LocalizeText("IDS_WORKSHEETSELECTION_DEFAULT_{0}"));
        this.InitializeComponent();
    }

	/// <summary>
	/// backing field
	/// </summary>
	private string itemsText = string.Empty;

    public string GetItemsText()
    {
        return this.itemsText;
    }

    public void SetItemsText(string value)
    {
        this.itemsText = value;
    }


	/// <summary>
	/// backing field
	/// </summary>
	private int selectedIndex;

    public int GetSelectedIndex()
    {
        return this.selectedIndex;
    }

    public void SetSelectedIndex(int value)
    {
        this.selectedIndex = value;
    }


	/// <summary>
	/// backing field
	/// </summary>
	private string promptText = null;

    public string GetPromptText()
    {
        return this.promptText;
    }

    public void SetPromptText(string value)
    {
        this.promptText = value;
    }

    private void OnLoaded(object sender, System.Windows.RoutedEventArgs e) 
    {
        Morph.CSContracts.Util.WpfUtil.RemoveWindowMaximizeButton(this);
        Morph.CSContracts.Util.WpfUtil.RemoveWindowMinimizeButton(this);
        // Items reach the list only on Loaded, so SetItemsText must be called before ShowDialog.
        this.ShowItems();
    }

    private void ShowItems() 
    {
        this.ItemList.ItemsText = this.GetItemsText();
        this.ItemList.SelectedIndex = this.GetSelectedIndex();
    }

    private void OnOkClick(object sender, System.Windows.RoutedEventArgs e) 
    {
        this.Accept();
    }

    /// <summary>
    /// Perform actions and close the window.
    /// </summary>
    private void Accept() 
    {
        // The index is read from the list only on OK. Cancel sets no result, so ShowDialog returns
        // false.
        this.SetSelectedIndex(this.ItemList.SelectedIndex);
        this.DialogResult = true;
    }

    /// <summary>
    /// Utility function that calls the dialog and returns the result of the
    /// selection made by the user.
    /// </summary>
    /// <param name="message">Text of the items shown in the list.</param>
    /// <param name="selected">Default selection; receives the selected index when confirmed.</param>
    /// <param name="title">Dialog title; the product name is used when empty.</param>
    /// <param name="owner">Owner window, may be null.</param>
    /// <returns>True, if the user has confirmed the selection.</returns>
    public static bool ShowItemSelection(string message, ref int selected, string title, System.Windows.Window owner) 
    {
        ItemSelectionDialog Window = new ItemSelectionDialog();
        if ((owner != null)) 
        {
            Window.Owner = owner;
        }
        Window.SetItemsText(message);
        Window.SetSelectedIndex(selected);
        if (!string.IsNullOrEmpty(title))
        {
            Window.Title = title;
        }
        else 
        {
            Window.Title = Morph.CSContracts.Util.WpfUtil.GetApplicationProductName();
        }
        // After a modal dialog closes, ShowDialog returns a value, so Value does not throw here.
        bool dialogResult = Window.ShowDialog().Value;
        // On cancel the caller's selected value is left untouched.
        if (dialogResult)
        {
            selected = Window.GetSelectedIndex();
        }
        return dialogResult;
    }
}

}
