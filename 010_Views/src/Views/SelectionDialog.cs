using System;
using System.Collections.Generic;
using System.Windows;

using Morph.CSContracts.Util;

namespace Views
{
  /// <summary>
  /// Dialog to select from multiple choices
  /// </summary>
  internal sealed partial class SelectionDialog : Window
  {
    /// <summary>
    /// Selection dialog constructor
    /// </summary>
    public SelectionDialog()
    {
      InitializeComponent();
      Icon = Morph.Global.Icon;
      // Default prompt. PromptSelection replaces it only when given a non-empty text.
      SetPrompt(StringResources.TFEMCW_Title_1);
    }

    /// <summary>
    /// The descriptions of the choices that need to be made
    /// </summary>
    private List<string> multipleChoices;

    /// <summary>
    /// Gets the choices that need to be made
    /// </summary>
    /// <returns>The choices to be made</returns>
    public List<string> GetAvailableItems()
    {
      return multipleChoices;
    }

    /// <summary>
    /// Sets the choices that need to be made
    /// </summary>
    /// <param name="choices">The choices to be made</param>
    public void SetAvailableItems(List<string> choices)
    {
      multipleChoices = choices;
    }

    /// <summary>
    /// The choices that have been selected
    /// </summary>
    private List<string> SelectedMultipleChoices;

    /// <summary>
    /// Gets the selected multiple choices
    /// </summary>
    /// <returns>The list of the multiple choices that have been selected</returns>
    public List<string> GetSelectedItems()
    {
      return SelectedMultipleChoices;
    }

    /// <summary>
    /// Sets the selected multiple choices
    /// </summary>
    /// <param name="choices">The list of the multiple choices that have been selected</param>
    public void SetSelectedItems(List<string> choices)
    {
      SelectedMultipleChoices = choices;
    }

    /// <summary>
    /// Prompt used when validating the selection
    /// </summary>
    private string prompt;

    /// <summary>
    /// Gets the prompt used when validating the selection
    /// </summary>
    /// <returns>The prompt</returns>
    public string GetPrompt()
    {
      return prompt;
    }

    /// <summary>
    /// Sets the prompt used when validating the selection
    /// </summary>
    /// <param name="text">The prompt</param>
    public void SetPrompt(string text)
    {
      prompt = text;
    }

    /// <summary>
    /// Updates the values on the window to reflect current state
    /// </summary>
    private void UpdateWindowValues()
    {
      // Both the available and the selected lists must be set before the window loads. Each entry
      // is looked up in the selected list, so entries preselected by the caller appear ticked.
      foreach (var multipleChoice in GetAvailableItems())
      {
        // Entries that appear twice in the available list are added twice, and both copies are
        // ticked if either is selected.
        presenter.AddItem(
          multipleChoice,
          GetSelectedItems().Contains(multipleChoice),
          null,
          null);
      }
    }

    /// <summary>
    /// Handles loaded event for the window
    /// </summary>
    /// <param name="sender">Object calling this method</param>
    /// <param name="e">Event arguments for this routed event</param>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      WpfUtil.RemoveWindowMaximizeButton(this);
      WpfUtil.RemoveWindowMinimizeButton(this);
      UpdateWindowValues();
    }

    /// <summary>
    /// Handles the click event to check all choices
    /// </summary>
    /// <param name="sender">Object calling this method</param>
    /// <param name="e">Event arguments for this routed event</param>
    private void CheckAllButton_Click(object sender, RoutedEventArgs e)
    {
      presenter.CheckAll();
    }

    /// <summary>
    /// Handles the click event to uncheck all choices
    /// </summary>
    /// <param name="sender">Object calling this method</param>
    /// <param name="e">Event arguments for this routed event</param>
    private void UncheckAllButton_Click(object sender, RoutedEventArgs e)
    {
      presenter.UncheckAll();
    }

    /// <summary>
    /// Handles the click event to perform the selection of the multiple choices
    /// </summary>
    /// <param name="sender">Object calling this method</param>
    /// <param name="e">Event arguments for this routed event</param>
    private void GeneratedAttachFilesSelectButton_Click(object sender, RoutedEventArgs e)
    {
      // When validation fails, the dialog stays open and the earlier selection is kept.
      if (!presenter.Validate(GetPrompt()))
      {
        return;
      }
      // The checked entries replace the selection only after validation passes. Setting
      // DialogResult then closes the modal window.
      SetSelectedItems(presenter.GetCheckedTags());
      DialogResult = true;
    }

    /// <summary>
    /// Shows the dialog with the window options values for output
    /// </summary>
    /// <param name="choices">Source parameter with the multiple choices</param>
    /// <param name="pickedChoices">Source and destination parameter with the multiple choices picked</param>
    /// <param name="promptText">Source parameter with the prompt used when validating the selection</param>
    /// <param name="windowTitle">Source parameter with the title for the window</param>
    /// <param name="parent">The parent window requesting the operation</param>
    /// <returns>False if the user cancelled, true if the operation was completed</returns>
    public static bool PromptSelection(List<string> choices, ref List<string> pickedChoices, string promptText, string windowTitle, Window parent)
    {
      // A new window is created on each call, because a window that has been closed cannot be
      // shown again.
      var window = new SelectionDialog();
      if (parent != null)
      {
        window.Owner = parent;
      }
      window.SetAvailableItems(choices);
      // The caller's list seeds the initial ticks. It is replaced on OK only, never modified in
      // place.
      window.SetSelectedItems(pickedChoices);
      if (!string.IsNullOrEmpty(promptText))
      {
        window.SetPrompt(promptText);
      }
      if (!string.IsNullOrEmpty(windowTitle))
      {
        window.Title = windowTitle;
      }
      else
      {
        window.Title = WpfUtil.GetApplicationProductName();
      }
      // Cancel, Escape or the close box leaves DialogResult false, so Value does not throw here.
      var dialogResult = window.ShowDialog().Value;
      if (dialogResult == true)
      {
        // On cancel, pickedChoices keeps the caller's original list.
        pickedChoices = window.GetSelectedItems();
      }
      return dialogResult;
    }
  }
}
