using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Util;

namespace Views {
    /// <summary>
    ///     User control for selecting a text encoding
    /// </summary>
    internal sealed partial class TextEncodingPanel
        : UserControl {
        /// <summary>
        ///     text encoding options
        /// </summary>
        private Morph.CSContracts.Actions.TextEncoding encoding;

        /// <summary>
        ///     event handler for when the selected encoding changes
        /// </summary>
        private event EventHandler EncodingChanged;

        /// <inheritdoc />
        public TextEncodingPanel() {
            InitializeComponent();
        }

        /// <summary>
        ///     Loads the current encoding into the selector and shows the code page button when a code page is used
        /// </summary>
        private void RefreshSelector() {
            // With no encoding set there is nothing to show; the selector and code page button
            // keep their previous state.
            if(this.encoding == null) {
                this.encodingSelector.SelectionChanged -= this.EncodingSelector_SelectionChanged;
                return;
            }
            // Detach the handler while the selector is reloaded, so loading an existing encoding
            // is not reported to the host as a user change and does not overwrite its type.
            this.encodingSelector.SelectionChanged -= this.EncodingSelector_SelectionChanged;
            this.encodingSelector.Initialize(
                this.encoding.EncodingType);
            this.encodingSelector.SelectionChanged += this.EncodingSelector_SelectionChanged;
            // The code page button is only meaningful for the code page type, so it stays hidden
            // for every other type.
            WpfUtil.SetVisibility(
                this.encoding.EncodingType == TextEncodingType.ANSI,
                this.codePageButton);
        }

        /// <summary>
        ///     Sets the focus to the text encoding combobox
        /// </summary>
        public void FocusSelector() { this.encodingSelector.Focus(); }

        /// <summary>
        ///     Updates the encoding type when the selection changes
        /// </summary>
        /// <param name="sender">change event</param>
        /// <param name="args">event arguments</param>
        private void EncodingSelector_SelectionChanged(object sender, SelectionChangedEventArgs args) {
            // Assumes SetEncoding has already supplied an encoding; the handler is only attached
            // inside RefreshSelector after that check passes.
            this.encoding.EncodingType = this.GetSelectedEncodingType();
            WpfUtil.SetVisibility(
                this.encoding.EncodingType == TextEncodingType.ANSI,
                this.codePageButton);
            // Every type change is reported, including a switch to code page before any code page
            // has been picked.
            this.OnEncodingChanged(EventArgs.Empty);
        }

        /// <summary>
        ///     Lets the user pick a code page and stores it in the encoding
        /// </summary>
        /// <param name="sender">the button</param>
        /// <param name="args">event arguments</param>
        private void CodePageButton_Click(object sender, RoutedEventArgs args) {
            // The current code page is passed by reference so the picker can start from it; a null
            // value means none has been chosen yet.
            int? codePage = this.encoding.CodePage;
            if(Morph.CodePageDialog.ShowCodePageDialog(ref codePage, Window.GetWindow(this))) {
                // The encoding and the host only change when the picker reports success; a
                // cancelled picker leaves everything untouched.
                this.encoding.CodePage = codePage;
                this.OnEncodingChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        ///     Reads the selected encoding type
        /// </summary>
        /// <returns>the selected encoding type</returns>
        public Morph.CSContracts.TextEncodingType GetSelectedEncodingType() {
            return this.encodingSelector.SelectedEnumValue<TextEncodingType>();
        }

        /// <summary>
        ///     Sets the selected encoding type
        /// </summary>
        /// <param name="encodingType">the new encoding type</param>
        public void SetSelectedEncodingType(Morph.CSContracts.TextEncodingType encodingType) { this.encodingSelector.SelectedValue = encodingType; }

        /// <summary>
        ///     Gets the encoding
        /// </summary>
        /// <returns>The edited encoding</returns>
        public Morph.CSContracts.Actions.TextEncoding GetEncoding() { return this.encoding; }

        /// <summary>
        ///     Initializes the encoding
        /// </summary>
        /// <param name="value">The encoding to edit</param>
        public void SetEncoding(Morph.CSContracts.Actions.TextEncoding value) {
            // The panel edits the given object in place, so the caller sees later changes through
            // its own reference as well as through GetEncoding.
            this.encoding = value;
            this.RefreshSelector();
        }

        /// <summary>
        ///     the width of the encoding selector in pixels
        /// </summary>
        public double EncodingBoxWidth {
            get { return this.encodingSelector.Width; }
            set { this.encodingSelector.Width = value; }
        }

        /// <summary>
        ///     adds a handler to notify when the encoding has changed
        /// </summary>
        /// <param name="handler">the handler to add</param>
        public void AddEncodingChangedHandler(EventHandler handler) {
            this.EncodingChanged += handler;
        }

        /// <summary>
        ///     removes a handler that was notified when the encoding has changed
        /// </summary>
        /// <param name="handler">the handler to remove</param>
        public void RemoveEncodingChangedHandler(EventHandler handler) {
            this.EncodingChanged -= handler;
        }

        /// <summary>
        ///     fires when the encoding has changed
        /// </summary>
        /// <param name="args">event notification</param>
        private void OnEncodingChanged(EventArgs args) {
            // The handler list is read once, so a handler removed concurrently cannot cause a null
            // invocation.
            this.EncodingChanged?.Invoke(
                this,
                args);
        }
    }
}
