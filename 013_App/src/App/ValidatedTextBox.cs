/*
 * Text box that applies a named style on construction and hooks two parts of that style's
 * template: a small border that clears the text when clicked, and an outline border whose brush
 * OutlineBrush exposes. The clickable border is enabled only while there is text, and this is
 * checked again on every text change. ValidateText reports an empty box by focusing it and showing
 * an error.
 */
namespace App
{
    #region

    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Morph.CSContracts.Localization;
    using Morph.Wpf.Common.Utils;

    #endregion

    internal sealed class ValidatedTextBox : ClearableTextBox
    {
        #region Fields

        private Border bdrBorder;

        private Border bdrVisibilityBorder;

        private bool isVisibilityButtonVisible = true;

        #endregion

        #region Constructors and Destructors

        public ValidatedTextBox()
        {
            this.Style = (Style)this.FindResource("textBoxStyle");
            // Applying the template at once makes the template parts available before the control
            // is first shown.
            this.ApplyTemplate();
        }

        #endregion

        #region Public Methods and Operators

        public override void OnApplyTemplate()
        {
            this.bdrVisibilityBorder = this.GetTemplateChild(ResourceStrings.Get(1453151719)) as Border;
            // Missing parts are tolerated: the tooltip and handler are attached only when the
            // border exists.
            if (this.bdrVisibilityBorder != null)
            {
                this.bdrVisibilityBorder.ToolTip = Localizer.Localize("password.visibility.tooltip");
                this.bdrVisibilityBorder.MouseLeftButtonUp += this.OnVisibilityBorderMouseLeftButtonUp;
            }

            this.bdrBorder = this.GetTemplateChild(ResourceStrings.Get(1453154213)) as Border;

            // Sets the initial enabled state from the text already present.
            this.SetVisibilityButtonVisibility();

            base.OnApplyTemplate();
        }

        #endregion

        #region Methods

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            this.SetVisibilityButtonVisibility();

            base.OnTextChanged(e);
        }

        #endregion

        public override void SetPlaceholderText(string text)
        {
            this.UpdatePlaceholder(text);
        }

        private void SetVisibilityButtonVisibility()
        {
            if (this.bdrVisibilityBorder != null)
            {
                this.bdrVisibilityBorder.IsEnabled = !string.IsNullOrEmpty(this.Text);
            }
        }

        public bool ValidateText(string requiredMessage)
        {
            if (string.IsNullOrEmpty(this.Text))
            {
                this.Focus();
                // The message is the caller's text joined to a fixed suffix.
                MessageDialogs.ShowError(requiredMessage + ResourceStrings.Get(1453151619), this);
                return false;
            }

            return true;
        }

        public bool GetIndicatorVisible()
        {
            return this.isVisibilityButtonVisible;
        }

        public void SetIndicatorVisible(bool value)
        {
            this.isVisibilityButtonVisible = value;
            // Init re-applies the template and shows or hides another named border by this flag;
            // nothing happens if that border is absent.
            this.Init();
        }

        public Brush OutlineBrush
        {
            get
            {
                // Null when the template has no outline border, and setting it then does nothing.
                return this.bdrBorder?.BorderBrush;
            }

            set
            {
                if (this.bdrBorder != null)
                {
                    this.bdrBorder.BorderBrush = value;
                }
            }
        }

        private void Init()
        {
            this.ApplyTemplate();
            var border = (Border)this.GetTemplateChild(ResourceStrings.Get(1453151640));

            if (border != null)
            {
                WpfUtil.SetVisibility(this.isVisibilityButtonVisible, border);
            }
        }

        private void OnVisibilityBorderMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Clear();
        }
    }
}
