/*
 * Builds a grid-based text editor: a monospace, tab-accepting text box spans both rows of the left
 * column. A text block sits at the top right and a popup button at the bottom right. The button
 * opens a dialog that is given the current text and InsertParametersCallback. Only a changed,
 * non-null result is written back, which re-raises TextChanged through the inner box. Text,
 * wrapping, focus and required-field validation all go to that inner text box.
 */
using Morph.CSContracts.Localization;
using Morph.Wpf.Common.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Views;

namespace Morph.Parameters
{
    internal class ParameterizedTextControl : Grid
    {
        private readonly TextBox _txt;
        private readonly IconLabel _btn;
        
        public ParameterizedTextControl() : base()
        {
            // The star column and row give the text box the spare space, while the auto-sized
            // right column fits the label and button.
            WpfUtil.AddGridColumns(this, new GridLength(1, GridUnitType.Star), GridLength.Auto);
            WpfUtil.AddGridRows(this, new GridLength(1, GridUnitType.Star), GridLength.Auto);

            _txt = ControlFactory.CreateTextBox(null, null, null, null, HorizontalAlignment.Stretch, VerticalAlignment.Stretch, false,
                                                new TextChangedEventHandler(txt_TextChanged));
            _txt.FontFamily = new FontFamily("Consolas");
            _txt.FontSize = 12;
            _txt.AcceptsTab = true;
            // Spanning both rows lets the text box run the full height beside the label and the
            // button.
            WpfUtil.AddToGrid(_txt, this, row: 0, column: 0, rowSpan: 2, columnSpan: 1);

            WpfUtil.AddToGrid(ControlFactory.CreateTextBlock(ResourceStrings.GetString(548533110), null, HorizontalAlignment.Stretch,
                                                             VerticalAlignment.Center, false, false, false, null, null),                                                   
                              this, row: 0, column: 1, rowSpan: 1, columnSpan: 1);
                        
            _btn = ControlFactory.CreateImageTextButton(
               Localizer.Localize("PopupText"), ResourceLoader.GetImage("Images/16x16_Popup.png"),
               null,
               25, 
               16, 16,
               new Thickness(10, 5, 0, 0),
               new Thickness(6, 3, 3, 3),
               HorizontalAlignment.Right,
               VerticalAlignment.Center, 
               "btnPopUp",
               Orientation.Horizontal, 
               null,
               new RoutedEventHandler(btnPopUp_Click));
                        
            _btn.TextMargin = 3;
            WpfUtil.AddToGrid(_btn, this, row: 1, column: 1, rowSpan: 1, columnSpan: 1);
        }

        #region Events

        private void txt_TextChanged(object sender, TextChangedEventArgs e)
        {
            OnTextChanged(e);
        }
                
        private void btnPopUp_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is owned by this control's window, and a null result counts as cancel.
            string text = ParameterizedTextDialog.ShowParameterizedTextDialog(this.Text, null, this.InsertParametersCallback,
                                                                              Window.GetWindow(this));
            // Unchanged text is not set again, so no TextChanged is raised for it.
            if (text != null && this.Text != text)
            {
                this.Text = text;
            }
        }


        #endregion Events

        #region Properties & methods

        public string Text
        {
            get
            {
                return _txt.Text;
            }
            set
            {
                _txt.Text = value;
            }
        }

        public TextWrapping TextWrapping
        {
            get => _txt.TextWrapping;
            set => _txt.TextWrapping = value;
        }

        /// <summary>
        /// Focuses the inner text box instead of the grid.
        /// </summary>
        public void Focus()
        {
            _txt.Focus();
        }

       /// <summary>
       /// Validates the inner text box under the given name and passes the callback on unchanged.
       /// </summary>
       public bool ValidateRequired(string name, Action beforeMessageCallback = null)
       {
         return ValidationHelper.ValidateTextBox(_txt, name, false, beforeMessageCallback, false);
       }

       #endregion

       /// <summary>
       /// Raised for every change to the inner text box, with this control as the sender.
       /// </summary>
       public event TextChangedEventHandler TextChanged;

        protected virtual void OnTextChanged(TextChangedEventArgs e)
        {
            TextChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Passed to the popup dialog as it is, and may be null.
        /// </summary>
        public Func<string, string> InsertParametersCallback { get; set; }
    }
}
