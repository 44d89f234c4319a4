/*
 * Hosts a supplied options panel in a modal window and reports whether the user confirmed it after
 * changing something. The static ShowDialog assigns OptionsControl, which sizes the window, places
 * the panel in the grid and attaches a watcher. The watcher sets ArePropertiesChanged on any
 * change notification. On close the watcher is detached and the panel is removed from the grid.
 */
using System;
using System.Windows;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.AdvancedOptions
{
    #region AdvancedOptionsDialog

    internal partial class AdvancedOptionsDialog : DialogWindowBase
    {
        #region Fields

        private DialogPanelBase _optionsControl;

        /// <summary>
        /// Stays null when the panel has no Content, so every use checks for null first.
        /// </summary>
        AppControlWatcher _propertyChangedHandler = null;

        #endregion

        #region Constructors

        public AdvancedOptionsDialog()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Becomes true on the first change notification and is never reset.
        /// </summary>
        public bool ArePropertiesChanged { get; private set; }

        #endregion

        #region Event Handlers

        protected override void OnClosed(EventArgs e)
        {
            //stop watching for property changes
            if (_propertyChangedHandler != null)
            {
                // Detaching stops change notifications from reaching a window that is closing.
                _propertyChangedHandler.Detach();
            }

            // A WPF element can have only one parent, so removing the panel from the grid lets it
            // be placed in another container later.
            grid.Children.Remove(_optionsControl);

            base.OnClosed(e);
        }

        #endregion

        #region Control Event Handlers

        private void bnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        #endregion

        #region Methods

        public DialogPanelBase OptionsControl
        {
            get
            {
                return _optionsControl;
            }
            // The panel must be assigned before the dialog is shown, because this setter decides
            // the window's sizing mode.
            set
            {
                _optionsControl = value;

                // Closable panels get a fixed starting size taken from DialogSize and a resize
                // grip. MinHeight and MaxHeight both equal Height, so only the width can grow, and
                // never below its starting value.
                if (_optionsControl.CanClose())
                {
                    SizeToContent = System.Windows.SizeToContent.Manual;
                    ResizeMode = ResizeMode.CanResizeWithGrip;
                    Width = _optionsControl.DialogSize.Width;
                    Height = _optionsControl.DialogSize.Height;
                    MinWidth = Width;
                    MinHeight = Height;
                    MaxHeight = Height;
                }
                else
                {
                    // Other panels make the window shrink to fit its content and turn resizing
                    // off.
                    SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
                    ResizeMode = ResizeMode.NoResize;
                }

                _optionsControl.Margin = new Thickness(10, 5, 10, 5);
                _optionsControl.HorizontalAlignment = HorizontalAlignment.Stretch;
                _optionsControl.VerticalAlignment = VerticalAlignment.Stretch;

                WpfUtil.AddToGrid(_optionsControl, grid, 0, 0, 1, 1);

                // A watcher is created only when the panel has content to watch.
                if (_optionsControl.Content != null)
                {
                    //receives notification (via event handlers) that properties were changed
                    _propertyChangedHandler = new AppControlWatcher(_optionsControl.Content, HandlePropertyChanged, Array.Empty<string>());
                }

                if (_propertyChangedHandler != null)
                {
                    //hook up to begin collecting notification of all properties changed by user
                    _propertyChangedHandler.Attach();
                }

                _optionsControl.SetInitialFocus();
            }
        }

        private void HandlePropertyChanged(EventArgs e)
        {
            ArePropertiesChanged = true;
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Returns true only when the user pressed OK and at least one property changed. If OK is
        /// pressed without any edits, the result is false.
        /// </summary>
        public static bool ShowDialog(DialogPanelBase optionsControl, string title = "", Window owner = null)
        {
            var dlg = new AdvancedOptionsDialog { OptionsControl = optionsControl };

            if (!string.IsNullOrEmpty(title))
            {
                dlg.Title = title;
            }

            if (owner != null)
            {
                dlg.Owner = owner;
            }

            var dialogResult = dlg.ShowDialog();
            return dialogResult.GetValueOrDefault() && dlg.ArePropertiesChanged;
        }

        #endregion
    }

    #endregion
}
