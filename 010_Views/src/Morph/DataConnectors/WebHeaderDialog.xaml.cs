/*
 * A modal dialog that edits one HTTP header as a name/value pair held in Item. On load it fills a
 * list of frequent header names and then copies Item into the text boxes. Selecting a frequent
 * header lists its usual values, and a double-click or Enter copies the selection into the text
 * boxes. Typing a known header name, matched without regard to case, shows a help link. OK
 * validates both fields and only then writes the trimmed text back into Item and closes with true.
 */
using Morph.DataDrivers.WebRequests;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using System;
using System.Linq;
using Morph.Wpf.Common.Utils;

namespace Morph.DataConnectors
{
   /// <summary>
   /// Interaction logic for WebHeaderDialog.xaml
   /// </summary>
   internal partial class WebHeaderDialog
   {
      /// <summary>
      /// Set once on load; both the value lookup and the help lookup search it.
      /// </summary>
      private FrequentHeader[] _frequentHeaders;

      /// <summary>
      /// Initializes a new instance of the WebHeaderDialog class.
      /// </summary>
      public WebHeaderDialog()
      {
         this.InitializeComponent();
      }

      /// <summary>
      /// Gets/sets the property item to be shown and subject to OK/Cancel
      /// </summary>
      public CSContracts.KeyValuePair Item { get; set; }

      /// <summary>
      /// Raises the <see cref="E:System.Windows.Window.Initialized" /> event.
      /// </summary>
      /// <param name="e">An <see cref="T:System.EventArgs" /> that contains the event data.</param>
      protected override void OnInitialized(EventArgs e)
      {
         base.OnInitialized(e);
         this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
         // With manual sizing the window keeps its designed size and the user can resize it with
         // the grip.
         this.SizeToContent = System.Windows.SizeToContent.Manual;
      }

      private void window_Loaded(object sender, System.Windows.RoutedEventArgs e)
      {
         // The list must be loaded first: setting Header in ShowProperties raises TextChanged, and
         // the help lookup reads the list.
         this.ShowFrequentHeaders();
         this.ShowProperties();
      }

      #region Private Members

      private void ShowProperties()
      {

         // Item must be set before the window loads; the static ShowDialog always sets it.
         this.Header = this.Item.Key;
         this.Value = this.Item.Value;
      }

      private bool Validate()
      {
         if (!this.txtHeader.ValidateInput(Strings.DataConnectorWebControl_HeaderName, false, null, false)) { return false; }
         if (!this.txtValue.ValidateInput(Strings.DataConnectorWebControl_HeaderValue, false, null, false)) { return false; }
         return true;
      }

      private bool Apply()
      {
         // Item is changed only after validation passes, so a cancelled or invalid edit leaves the
         // caller's object untouched.
         if (!this.Validate()) { return false; }

         this.Item.Key = this.Header;
         this.Item.Value = this.Value;
         return true;
      }

      private void btnOK_Click(object sender, System.Windows.RoutedEventArgs e)
      {
         if (this.Apply())
         {
            // Setting DialogResult closes the modal window; on failed validation the dialog stays
            // open.
            this.DialogResult = true;
         }
      }

      private string Header
      {
         get { return this.txtHeader.Text.Trim(); }
         set { this.txtHeader.Text = value; }
      }

      private string Value
      {
         get { return this.txtValue.Text.Trim(); }
         set { this.txtValue.Text = value; }
      }

      #endregion

      private void ShowFrequentHeaders()
      {
         this._frequentHeaders = WebRequestFrequentValues.GetFequentRequestHeaders();
         // Only the names are shown; later lookups find the entry again by comparing names.
         this.lstHeaders.ItemsSource = this._frequentHeaders.Select(x => x.Name);
      }

      private void ShowFrequentValues()
      {
         if (this.lstHeaders.SelectedItem != null)
         {
            // Matches the selected name exactly and case-sensitively; if nothing matches, the
            // value list is left as it was.
            var frequentHeader = this._frequentHeaders.SingleOrDefault(obj => obj.Name == this.lstHeaders.GetSelectedItemText());
            if (frequentHeader != null)
            {
               this.lstValues.ItemsSource = frequentHeader.Values;
            }
         }
         else
         {
            // No selected header means no values to offer, so the value list is emptied.
            this.lstValues.ItemsSource = null;
         }
      }

      private void SetFrequentHeader()
      {
         if (this.lstHeaders.SelectedItem != null)
         {
            this.txtHeader.Text = this.lstHeaders.GetSelectedItemText();
         }
      }

      private void SetFrequentValue()
      {
         if (this.lstValues.SelectedItem != null)
         {
            // Picking a value also copies the currently selected header name, so the two fields
            // stay a matching pair.
            this.SetFrequentHeader();
            this.Value = this.lstValues.GetSelectedItemText();
         }
      }

      private void ShowFrequentHeaderHelp()
      {
         // Unlike the list lookup, this compares the typed name without regard to case.
         var frequentHeader = this._frequentHeaders.SingleOrDefault(obj => obj.Name.AreStringsEqualCaseInsensitive(this.Header));
         if(frequentHeader != null)
         {
            this.tbHelpUrl.Text = frequentHeader.Name;
            // The header name is shown as link text and the help URL is kept in Tag for the link
            // click.
            this.tbHelpUrl.Tag = frequentHeader.HelpUrl;
         }
         // With no match the old link text stays in place but is hidden.
         WpfUtil.SetVisibility(frequentHeader != null, this.tbHelp);
      }

      private void txtHeader_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
      {
         this.ShowFrequentHeaderHelp();
      }

      private void btnClear_Click(object sender, System.Windows.RoutedEventArgs e)
      {
         // Clearing the header raises TextChanged, which hides the help link.
         this.txtHeader.Clear();
         this.txtValue.Clear();
      }

      private void lstHeaders_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
      {
         this.ShowFrequentValues();
      }

      private void lstHeaders_ItemDoubleClick(object sender, CSContracts.ObjectEventArgs e)
      {
         this.SetFrequentHeader();
      }

      private void lstHeaders_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
      {
         if (e.Key == System.Windows.Input.Key.Enter)
         {
            this.SetFrequentHeader();
         }
      }

      private void lstValues_ItemDoubleClick(object sender, CSContracts.ObjectEventArgs e)
      {
         this.SetFrequentValue();
      }

      private void lstValues_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
      {
         if (e.Key == System.Windows.Input.Key.Enter)
         {
            this.SetFrequentValue();
         }
      }

      private void lnkHelp_Click(object sender, System.Windows.RoutedEventArgs e)
      {
         // The help area is visible only after a match has stored a URL in Tag.
         ProcessLauncher.OpenTarget((string)this.tbHelpUrl.Tag, null);
      }

      /// <summary>
      /// Shows the WebHeaderDialog as a modal with the content passed, returns 
      /// true if OK is pressed
      /// </summary>
      /// <param name="item">The KeyValuePair item to be shown and possibly changed on OK</param>
      /// <param name="owner">The owner. May be null</param>
      /// <returns>Returns true if OK is clicked</returns>
      public static bool ShowDialog(CSContracts.KeyValuePair item, System.Windows.Window owner = null)
      {
         var win = new WebHeaderDialog() { Item = item };
         // The owner is assigned only when one is passed.
         if (owner != null) { win.Owner = owner; }
         // Closing the window without OK leaves DialogResult false, so this returns false.
         return win.ShowDialog().Value;
      }
   }
}
