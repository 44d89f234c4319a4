/*
 * Modal dialog that lets the user pick names from a checkbox selector. ShowNameSelector creates
 * it, fills in the available and preselected names, the title, and the header and value texts,
 * then shows it. The title falls back to the application product name when it is empty. When the
 * dialog loads, it styles its buttons, hides an empty header or value, and initializes the
 * selector. OK copies the selector's items into selectedNames and sets DialogResult.
 * ShowNameSelector then returns that result and, on true, hands the selection back through the ref
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.Wpf.Common.Utils;

namespace Views;

/// <summary>
/// Dialog for selecting a subset of names, shows checkboxes.
/// </summary>
internal partial class NameSelectorDialog : DialogWindowBase
{
   private IEnumerable<string> availableNames;
   private List<string> selectedNames;

   public NameSelectorDialog()
   {
      InitializeComponent();
   }

   public IEnumerable<string> GetAvailableNames()
   {
      return availableNames;
   }

   protected void SetAvailableNames(IEnumerable<string> value)
   {
      availableNames = value;
   }

   public List<string> GetSelectedNames()
   {
      return selectedNames;
   }

   protected void SetSelectedNames(List<string> value)
   {
      selectedNames = value;
   }

   /// <summary>
   /// After the base initialization, content-driven sizing is turned off and a resize grip is
   /// shown, so the user can resize the window.
   /// </summary>
   protected override void OnInitialized(EventArgs e)
   {
      base.OnInitialized(e);
      SizeToContent = SizeToContent.Manual;
      ResizeMode = ResizeMode.CanResizeWithGrip;
   }

   /// <summary>
   /// Visibility is decided from the current texts, so they must be set before the window loads, as
   /// ShowNameSelector does before ShowDialog.
   /// </summary>
   private void dje_z6PHPTE8FC3ETRDA_ejd(object sender, RoutedEventArgs e)
   {
      this.ApplyStyles<Button>(ResourceStrings.ResolveString(548643164));
      //can make the output panel more compact if fields are empty
      WpfUtil.SetVisibility(!string.IsNullOrEmpty(GetHeaderText()), HeaderBlock);
      WpfUtil.SetVisibility(!string.IsNullOrEmpty(GetValueText()), ValueBox);
      //initialize editor
      InitializeSelector();
   }

   /// <summary>
   /// With no available names the selector runs in limited mode and receives only the selected
   /// names. Otherwise it receives both lists.
   /// </summary>
   protected virtual void InitializeSelector()
   {
      if (GetAvailableNames() != null)
      {
         Selector.LimitedMode = false;
         Selector.Initialize(GetAvailableNames(), GetSelectedNames(), false);
      }
      //limited mode only
      else
      {
         Selector.LimitedMode = true;
         Selector.Initialize(null, GetSelectedNames(), false);
      }
   }

   /// <summary>
   /// extract out the items in our selection box
   /// </summary>
   protected virtual void CaptureSelection()
   {
      // The selection is read only here, on OK. If the dialog is closed any other way,
      // selectedNames keeps the list it was given.
      SetSelectedNames(Selector.SelectedItems);
   }

   public string GetHeaderText()
   {
      return HeaderBlock.Text;
   }

   public void SetHeaderText(string value)
   {
      HeaderBlock.Text = value;
   }

   public string GetValueText()
   {
      return ValueBox.Text;
   }

   public void SetValueText(string value)
   {
      ValueBox.Text = value;
   }

   /// <summary>
   /// show a dialog for getting a selection of column names, shows checkboxes
   /// </summary>
   /// <param name="values"></param>
   /// <param name="resultsSelected"></param>
   /// <param name="dialogTitle"></param>
   /// <returns></returns>
   public static bool ShowNameSelector(IEnumerable<string> values,
      ref List<string> resultsSelected, string dialogTitle, string resultMainPattern, 
      string resultExtraPattern, Window owner)
   {

      var selector =
         new NameSelectorDialog();

      selector.SetAvailableNames(values);
      selector.SetSelectedNames(resultsSelected);

      if (string.IsNullOrEmpty(dialogTitle))
         selector.Title = AppUtil.GetApplicationProductName();
      else
         selector.Title = dialogTitle;
      selector.SetHeaderText(resultMainPattern);
      selector.SetValueText(resultExtraPattern);
      //owner
      selector.Owner = owner;

      // ShowDialog returns false unless DialogResult was set to true, so closing without OK leaves
      // resultsSelected unchanged.
      var ret = selector.ShowDialog().Value;

      if (ret)
      {
         //amended results
         resultsSelected = selector.GetSelectedNames();
      }

      return ret;
   }

   /// <summary>
   /// The selection is captured before DialogResult is set, because setting it closes the window
   /// and ShowNameSelector then reads GetSelectedNames.
   /// </summary>
   private void OkButton_Click(object sender, RoutedEventArgs e)
   {
      CaptureSelection();
      DialogResult = true;
   }
}
