using Microsoft.Win32;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Wpf.Common.Utils;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Morph.Actions
{
    /// <summary>
    /// Control to define a custom charset for text file actions
    /// </summary>
    internal partial class CharsetDefinitionControl : UserControl
    {
        #region Construction

        public CharsetDefinitionControl()
        {
            InitializeComponent();
        }

        #endregion Construction

        #region Events

        /// <summary>
        /// Occurs when a property was changed
        /// </summary>
        public event EventHandler PropertyChanged;

        #endregion Events

        #region Public methods

        /// <summary>
        /// Shows the charset definition in the UI
        /// </summary>
        public void ShowProperties()
        {
            // With no definition there is nothing to show, and the handlers stay as they were.
            if (_charsetDefinition == null)
            {
                return;
            }

            // The handlers are detached while the stored values are pushed into the UI. Otherwise
            // the programmatic changes would write back into the definition and raise
            // PropertyChanged as though the user had edited it.
            chkUseCharset.Checked -= chkUseCharset_CheckedUnchecked;
            chkUseCharset.Unchecked -= chkUseCharset_CheckedUnchecked;
            ctlCharset.PropertyChanged -= ctlCharset_PropertyChanged;

            UseCharset = _charsetDefinition.UseCharset;
            Charset = _charsetDefinition.Charset;
            SetAvailabilityOfControls();

            // The handlers are attached again only after the UI shows the definition, so a later
            // user change is the first thing that triggers them.
            chkUseCharset.Checked += chkUseCharset_CheckedUnchecked;
            chkUseCharset.Unchecked += chkUseCharset_CheckedUnchecked;
            ctlCharset.PropertyChanged += ctlCharset_PropertyChanged;
        }

        #endregion Public methods

        #region Event dispatchers

        /// <summary>
        /// Occurs when a property was changed
        /// </summary>
        protected virtual void OnPropertyChanged(EventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        #endregion Event dispatchers

        #region Private methods

        /// <summary>
        /// Occurs when UseCharset was checked or unchecked
        /// </summary>
        private void chkUseCharset_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            // Changes made while no definition is assigned update only the UI and are not
            // reported.
            if (_charsetDefinition == null)
            {
                return;
            }

            // The definition is written first and the visibility is updated next. Listeners are
            // notified last, so they see a consistent state.
            _charsetDefinition.UseCharset = UseCharset;
            SetAvailabilityOfControls();
            OnPropertyChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when the charset has changed
        /// </summary>
        private void ctlCharset_PropertyChanged(object sender, EventArgs e)
        {
            if (_charsetDefinition == null)
            {
                return;
            }

            _charsetDefinition.Charset = Charset;
            OnPropertyChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Sets the enabled state of the controls
        /// </summary>
        private void SetAvailabilityOfControls()
        {
            // Set availability of controls
            WpfUtil.SetVisibility(UseCharset, ctlCharset);
            // The container is optional. When one is set, it is resized because showing or hiding
            // the charset picker changes the control's height.
            Container?.Resize();
        }

        #endregion Private methods

        #region Properties

        /// <summary>
        /// Gets/sets the container
        /// </summary>
        public ActionContainer Container { get; set; }

        /// <summary>
        /// Gets/sets the charset definition
        /// </summary>
        public CharsetDefinition CharsetDefinition
        {
            get { return _charsetDefinition; }
            set
            {
                // Assigning a definition immediately refreshes the UI from it. Assigning null
                // leaves the current UI values unchanged.
                _charsetDefinition = value;
                ShowProperties();
            }
        }

        /// <summary>
        /// Gets/sets whether the custom charset shall be used
        /// </summary>
        public bool UseCharset
        {
            // Throws if the check box is in the indeterminate state, because IsChecked is then
            // null.
            get { return chkUseCharset.IsChecked.Value; }
            set { chkUseCharset.IsChecked = value; }
        }

        /// <summary>
        /// Gets/sets the charset
        /// </summary>
        public TextEncoding Charset
        {
            get { return ctlCharset.TextEncoding; }
            set { ctlCharset.TextEncoding = value; }
        }

        /// <summary>
        /// Gets/sets the enumeration the control shall show
        /// </summary>
        public TextEncodingType EncodingType
        {
            get { return ctlCharset.EncodingType; }
            set { ctlCharset.EncodingType = value; }
        }

        #endregion Properties

        #region Fields

        private CharsetDefinition _charsetDefinition;

        #endregion Fields
    }
}
