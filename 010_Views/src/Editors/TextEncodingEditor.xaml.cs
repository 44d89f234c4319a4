/*
 * A WPF control that edits a bound TextEncoding object in place. SetTextEncoding stores the object
 * and fills the combo box from it. The user's choices in the combo or in the code page picker are
 * written straight back to that object, and each write raises EncodingChanged. The combo's
 * SelectionChanged handler is detached while the view is filled, so filling the combo doesn't
 * write back or raise events.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Editors
{
    internal sealed partial class TextEncodingEditor : UserControl
    {
        #region Construction

        private Morph.CSContracts.Actions.TextEncoding textEncoding;
        public TextEncodingEditor() { InitializeComponent(); }

        #endregion Construction

        #region View

        void UpdateView()
        {
            // With no object bound, the handler stays detached, so combo changes are written
            // nowhere.
            if (textEncoding == null) { EncodingCombo.SelectionChanged -= EncodingCombo_SelectionChanged; return; }

            // Detaching first keeps Initialize from firing the handler and echoing the model's own
            // value back as a change.
            EncodingCombo.SelectionChanged -= EncodingCombo_SelectionChanged;

            EncodingCombo.Initialize(textEncoding.EncodingType, null);

            EncodingCombo.SelectionChanged += EncodingCombo_SelectionChanged;

            // The code page button is shown only for ANSI, the encoding with a code page.
            WpfUtil.SetVisibility(textEncoding.EncodingType == Morph.CSContracts.TextEncodingType.ANSI, CodePageButton);
        }

        public void FocusEncoding() { EncodingCombo.Focus(); }

        #endregion View

        #region Event handlers

        /// <summary>
        /// Relies on textEncoding being non-null, which holds because only UpdateView attaches this
        /// handler, after its null check.
        /// </summary>
        void EncodingCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            textEncoding.EncodingType = GetEncodingType();

            WpfUtil.SetVisibility(textEncoding.EncodingType == Morph.CSContracts.TextEncodingType.ANSI, CodePageButton);

            RaiseChanged(EventArgs.Empty);
        }

        void CodePageButton_Click(object sender, RoutedEventArgs e)
        {
            int? codePage = textEncoding.CodePage;
            // The picker edits a copy of the code page. Only a true result saves it and raises the
            // event, so a cancel leaves the object untouched.
            if (EncodingPickerDialog.ShowPicker(ref codePage))
            {
                textEncoding.CodePage = codePage;
                RaiseChanged(EventArgs.Empty);
            }
        }

        #endregion Event handlers

        #region Encoding

        public Morph.CSContracts.TextEncodingType GetEncodingType() { return EncodingCombo.SelectedEnumValue<Morph.CSContracts.TextEncodingType>(); }

        /// <summary>
        /// When an object is bound, a changed selection passes through
        /// EncodingCombo_SelectionChanged, which writes it to that object and raises
        /// EncodingChanged.
        /// </summary>
        public void SetEncodingType(Morph.CSContracts.TextEncodingType value) { EncodingCombo.SelectedValue = value; }

        public Morph.CSContracts.Actions.TextEncoding GetTextEncoding() { return textEncoding; }

        public void SetTextEncoding(Morph.CSContracts.Actions.TextEncoding value)
        {
            textEncoding = value;

            UpdateView();
        }

        #endregion Encoding

        #region Width

        public double ComboWidth
        {
            get => EncodingCombo.Width;
            set => EncodingCombo.Width = value;
        }

        #endregion Width

        #region Events

        public event EventHandler EncodingChanged;
        protected void RaiseChanged(EventArgs e) { EncodingChanged?.Invoke(this, e); }

        #endregion Events
    }
}
