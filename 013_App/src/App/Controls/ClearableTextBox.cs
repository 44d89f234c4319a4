/*
 * Extends an action text box with a clear button taken from its template, a switch for showing one
 * border part of the template, and access to the outer border's brush. The constructor sets the
 * style from a resource and applies the template straight away, so OnApplyTemplate finds the
 * template parts during construction. After that, each text change keeps the clear button enabled
 * only while there is text. Clicking the button empties the text, which disables the button again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts.Localization;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;
// ReSharper disable once ArrangeNamespaceBody

namespace App.Controls
{
    /// <summary>
    /// A text box with a handy X icon that clears it
    /// </summary>
    internal sealed class ClearableTextBox : ActionTextBox
    {
        #region Private Fields

        private Border? outerBorder;
        private Border? clearButton;
        private bool borderVisible = true;

        #endregion Private Fields

        #region Public Constructors

        public ClearableTextBox()
        {
            // Assigning the style before ApplyTemplate matters: the template that the next line
            // builds comes from this style, and it holds the named parts that OnApplyTemplate
            // looks up.
            Style = (Style)FindResource(ResourceStrings.Get(-1182741674));
            ApplyTemplate();
        }

        #endregion Public Constructors

        #region Public Methods

        public override void OnApplyTemplate()
        {
            // clearButton stays null if the template has no Border under this name, and every
            // later use checks for null, so such a template works but has no way to clear.
            clearButton = GetTemplateChild(ResourceStrings.Get(-1182741584)) as Border;
            if (clearButton != null)
            {
                clearButton.ToolTip = Localizer.Localize(ResourceStrings.Get(-1182741624));
                clearButton.MouseLeftButtonUp += OnClearButtonMouseLeftButtonUp;
            }
            outerBorder = GetTemplateChild(ResourceStrings.Get(-1182742846)) as Border;
            // Sets the button's starting state for any text already present, because OnTextChanged
            // runs only on later changes.
            UpdateClearButton();
            base.OnApplyTemplate();
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            UpdateClearButton();
            base.OnTextChanged(e);
        }

        public override void ShowMessage(string e)
        {
            SetMessageText(e);
        }

        private void UpdateClearButton()
        {
            if (clearButton != null)
            {
                // For example, Text "" disables the button and Text "a" enables it; null counts as
                // empty too.
                clearButton.IsEnabled = !string.IsNullOrEmpty(Text);
            }
        }

        #endregion Public Methods

        #region Public Methods

        /// <summary>
        /// For empty or null text, moves focus here, shows an error made of the given caption
        /// followed by a fixed resource suffix, and returns false; otherwise returns true and shows
        /// nothing.
        /// </summary>
        public bool ValidateNotEmpty(string e)
        {
            if (string.IsNullOrEmpty(Text))
            {
                Focus();
                MessageDialogs.ShowError(e + ResourceStrings.Get(-1182741612), (DependencyObject)this);
                return false;
            }

            return true;
        }

        public bool GetBorderVisible()
        {
            return borderVisible;
        }

        public void SetBorderVisible(bool visible)
        {
            // The flag is stored first because UpdateBorderVisibility reads it.
            borderVisible = visible;
            UpdateBorderVisibility();
        }

        #endregion Public Methods

        #region Public Properties

        /// <summary>
        /// Reads and writes go to the template's outer border; until that border is found, get
        /// returns null and set does nothing.
        /// </summary>
        public Brush? OuterBorderBrush
        {
            get => outerBorder?.BorderBrush;
            set
            {
                if (outerBorder != null)
                {
                    outerBorder.BorderBrush = value;
                }
            }
        }

        #endregion Public Properties

        #region Private Methods

        private void UpdateBorderVisibility()
        {
            ApplyTemplate();
            Border? mobXBorder =
                (Border)GetTemplateChild(ResourceStrings.Get(-1182741521));
            if (mobXBorder != null)
            {
                WpfUtil.SetVisibility(borderVisible, mobXBorder);
            }
        }

        /// <summary>
        /// Clear empties Text, which raises OnTextChanged and so disables the button again.
        /// </summary>
        private void OnClearButtonMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Clear();
        }

        #endregion Private Methods
    }
}
