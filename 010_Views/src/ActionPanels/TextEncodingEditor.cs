using Morph.CSContracts.Actions;
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
namespace ActionPanels
{
    /// <summary>
    /// Specifies the Encoding Type for ASCII, ANSI code page (CP), and UTF-8 with or without BOM files.
    /// </summary>
    internal sealed partial class TextEncodingEditor : UserControl
    {
        /// <summary>
        /// Specifies the Encoding Type for ASCII, ANSI code page (CP), and UTF-8 with or without BOM files.
        /// </summary>
        public TextEncodingEditor()
        {
            this.InitializeComponent();
        }


        /// <summary>
        /// Null until SetEncodingOptions supplies one. Edits are written to this object, and
        /// GetEncodingOptions returns the same object.
        /// </summary>
        private TextEncoding textEncoding;


        private void LoadEncoding()
        {
            if (this.textEncoding == null) { this.EncodingComboBox.SelectionChanged -= this.OnEncodingSelectionChanged; return; }

            // The handler is detached while the combo box is initialised, so any selection change
            // made by Initialize neither writes back into textEncoding nor raises
            // EncodingTypeChanged.
            this.EncodingComboBox.SelectionChanged -= this.OnEncodingSelectionChanged;
            this.EncodingComboBox.Initialize(this.textEncoding.EncodingType);
            this.EncodingComboBox.SelectionChanged += this.OnEncodingSelectionChanged;

            // The code page button appears only for the Codepage type, since a code page applies
            // to no other encoding.
            WpfUtil.SetVisibility(this.textEncoding.EncodingType == TextEncodingType.Codepage, this.CodePageButton);
        }


        public void FocusEncodingSelector()
        {
            this.EncodingComboBox.Focus();
        }


        /// <summary>
        /// Raised whenever the Encoding Type changes.
        /// </summary>
        private event EventHandler EncodingTypeChanged;

        /// <summary>
        /// The event is private, so subscribers attach and detach only through these two methods.
        /// </summary>
        public void AddEncodingChangedHandler(EventHandler handler)
        {
            this.EncodingTypeChanged += handler;
        }

        public void RemoveEncodingChangedHandler(EventHandler handler)
        {
            this.EncodingTypeChanged -= handler;
        }

        protected void RaiseEncodingChanged(EventArgs e)
        {
            this.EncodingTypeChanged?.Invoke(this, e);
        }

        private void OnEncodingSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The type is stored before the event is raised, so handlers reading
            // GetEncodingOptions see the new value.
            this.textEncoding.EncodingType = this.GetSelectedEncoding();

            WpfUtil.SetVisibility(this.textEncoding.EncodingType == TextEncodingType.Codepage, this.CodePageButton);

            this.RaiseEncodingChanged(System.EventArgs.Empty);
        }


        /// <summary>
        /// Gets the selected TextEncodingType.
        /// </summary>
        public TextEncodingType GetSelectedEncoding()
        { return this.EncodingComboBox.SelectedEnumValue<TextEncodingType>(); }


        /// <summary>
        /// Sets the selected TextEncodingType.
        /// </summary>
        public void SetSelectedEncoding(TextEncodingType encodingType)
        { this.EncodingComboBox.SelectedValue = encodingType; }


        /// <summary>
        /// Gets the TextEncoding.
        /// </summary>
        public TextEncoding GetEncodingOptions()
        { return this.textEncoding; }


        /// <summary>
        /// Sets the TextEncoding.
        /// </summary>
        public void SetEncodingOptions(TextEncoding encoding)
        {
            // The field is assigned before loading, because LoadEncoding returns early while it is
            // null.
            this.textEncoding = encoding;
            this.LoadEncoding();
        }


        /// <summary>
        /// Gets or sets the Width of the EnumComboBox in this control.
        /// </summary>
        public double ComboBoxWidth
        {
            get { return this.EncodingComboBox.Width; }
            set { this.EncodingComboBox.Width = value; }
        }


        #region Button: Code Page


        private void OnCodePageButtonClick(object sender, RoutedEventArgs e)
        {
            // codePage is passed by reference; it is copied back and the change announced only
            // when qdj returns true, otherwise the stored code page stays as it was.
            int? codePage = this.textEncoding.CodePage;

            if (CodePageValidator.qdj(ref codePage))
            {
                this.textEncoding.CodePage = codePage;
                this.RaiseEncodingChanged(System.EventArgs.Empty);
            }
        }


        #endregion


    }


}
