/*
 * Modal dialog that shows one option list and returns the index the user chose.
 * ShowSelectOptionDialog stores the option text and the starting index. The Loaded handler pushes
 * both into the option box. On Open, the box's selected index is stored and the dialog result
 * becomes true. Only then is the caller's ref index overwritten.
 */
using System.Windows;
using Morph.CSContracts;

namespace Views
{
  /// <summary>
  /// Interaction logic for SelectOptionDialog.xaml
  /// </summary>

  internal sealed partial class SelectOptionDialog
  {
    private string mEnumeratedTypeAsString = string.Empty;
    private int mItemIndex;
    private string mPrompt = string.Empty;

    public string GetInputValue()
    {
      return mEnumeratedTypeAsString;
    }

    public void SetInputValue(string pString)
    {
      mEnumeratedTypeAsString = pString;
    }

    public int GetResultIndex()
    {
      return mItemIndex;
    }

    public void SetResultIndex(int pIndex)
    {
      mItemIndex = pIndex;
    }

    public string GetPrompt()
    {
      return mPrompt;
    }

    public void SetPrompt(string pText)
    {
      mPrompt = pText;
    }

    public SelectOptionDialog()
    {
      // The prompt is set before InitializeComponent, so it is already present while the XAML
      // initializes.
      SetPrompt(LocalizeText(StringTable.ResolveString(548572632)));
      InitializeComponent();
    }

    private void SelectOptionDialog_Loaded(object pSender, RoutedEventArgs pE)
    {
      LoadOptions();
    }

    private void LoadOptions()
    {
      // The whole option list comes from a single string assigned to ItemsText.
      optionBox.ItemsText = GetInputValue();
      // The starting selection is applied after the items, so the index refers to the loaded list.
      optionBox.SelectedIndex = GetResultIndex();
    }

    private void OpenButton_Click(object pSender, RoutedEventArgs pE)
    {
      AcceptSelection();
    }

    private void AcceptSelection()
    {
      // Captured before DialogResult is set, since setting it closes the dialog.
      SetResultIndex(optionBox.SelectedIndex);
      DialogResult = true;
    }

    public static bool ShowSelectOptionDialog(string pEnumeratedType, ref int pItemIndex, string pTitle, Window pOwner)
    {
      var lDialog = new SelectOptionDialog
                      { Owner = pOwner };
      lDialog.SetInputValue(pEnumeratedType);
      lDialog.SetResultIndex(pItemIndex);
      // An empty or null title falls back to the application product name.
      lDialog.Title = !string.IsNullOrEmpty(pTitle) ? pTitle : AppUtil.GetApplicationProductName(null);
      var lDialogResult = lDialog.ShowDialog();
      // Null, meaning the dialog was closed without Open, counts as false.
      var lReturn = lDialogResult.GetValueOrDefault();
      if (lReturn)
      {
        // pItemIndex is changed only on acceptance; a cancelled dialog leaves it at the value
        // passed in.
        pItemIndex = lDialog.GetResultIndex();
      }

      return lReturn;
    }
  }
}
