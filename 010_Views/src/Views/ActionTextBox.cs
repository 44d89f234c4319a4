/*
 * A WPF text box that can show a clickable image inside its template and run an action on the
 * current text when the image is clicked or F4 is pressed. Each Configure method installs the
 * image-holder template, looks up its named parts and stores either a synchronous or an
 * asynchronous function. RunActionAsync calls whichever function is set and, when it returns
 * non-null text, replaces Text and raises Completed. A placeholder label shows only while the box
 * is empty and unfocused, and the "moveHolder" part follows IsMissing; UpdateOfflineLabelIfSet
 * refreshes both after focus, text, template and state changes. Text given before the control
 * loads is held and applied in the Loaded handler.
 */
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Views
{
    internal class ActionTextBox : TextBox
    {
        /// <summary>
        /// Template parts stay null until a template containing them has been applied and found, so
        /// every method that uses them checks for null first.
        /// </summary>
        private Border _imageHolder = null;
        private Image _image = null;
        private TextBlock _offlineLabel = null;
        private Border _missingHolder = null;
        /// <summary>
        /// The Configure and Clear methods set at most one of these two functions, and
        /// RunActionAsync tries the synchronous one first.
        /// </summary>
        private Func<string, string> _clickfunction = null;
        private Func<string, Task<string>> _clickFunctionAsync = null;
        /// <summary>
        /// True only while LoadedCallback writes deferred text, so OnTextChanged skips the base
        /// call and TextChanged subscribers are not notified of that write.
        /// </summary>
        private bool _settingText = false;
        private bool _isMissing = false;
        /// <summary>
        /// Holds text passed to SetText before the control is loaded; it is emptied once it has
        /// been applied.
        /// </summary>
        private string _initialText = string.Empty;
        /// <summary>
        /// Outside code subscribes only through AddCompletedHandler and RemoveCompletedHandler.
        /// </summary>
        private event EventHandler Completed;

        public ActionTextBox()
        {
            Style = (Style)FindResource("MorphTextBoxStyle");

            Loaded += LoadedCallback;
        }

        void LoadedCallback(object sender, RoutedEventArgs e)
        {
            // An empty pending value is skipped, so SetText("") before loading leaves the text as
            // it is.
            if (!string.IsNullOrEmpty(_initialText))
            {
                _settingText = true;
                Text = _initialText;
                _settingText = false;
                _initialText = string.Empty;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // F4 runs the same action as a click; RunActionAsync checks that an image holder
            // exists and is enabled, and the key is still passed to the base class.
            if (e.Key == Key.F4)
            {
                RunActionAsync();
            }

            base.OnKeyDown(e);
        }
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // The placeholder label depends on focus, so it is re-evaluated on both gaining and
            // losing focus.
            UpdateOfflineLabelIfSet();

            base.OnGotKeyboardFocus(e);
        }
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            UpdateOfflineLabelIfSet();

            base.OnLostKeyboardFocus(e);
        }
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // The label is updated even when base handling is skipped, so deferred text still
            // hides the placeholder.
            if (!_settingText)
            {
                base.OnTextChanged(e);
            }

            UpdateOfflineLabelIfSet();
        }
        /// <summary>
        /// This function sets the template to be the one with the image for password toggles and
        /// offline notifications
        /// </summary>
        public void RefreshTemplate()
        {
            Template = (ControlTemplate)FindResource("MorphPasswordBoxStyleImageHolder");
            // ApplyTemplate builds the template's visual tree now, so GetTemplateChild can find
            // the parts straight away.
            ApplyTemplate();

            _missingHolder = GetTemplateChild("moveHolder") as Border;
            if (_missingHolder != null)
            {
                _missingHolder.ToolTip = Localizer.Localize("ClearText");
            }

            UpdateOfflineLabelIfSet();
        }
        /// <summary>
        /// This function takes a copy of the function to execute when the image is clicked
        /// </summary>
        public void ConfigureSyncAction(ImageSource image, string altText, Func<string, string> clickFunction)
        {
            // Unhooking first means that a repeat call, which can return the same holder when the
            // template is unchanged, does not attach OnImageClick twice.
            if (_imageHolder != null)
            {
                _imageHolder.MouseLeftButtonUp -= OnImageClick;
            }

            Template = (ControlTemplate)FindResource("MorphPasswordBoxStyleImageHolder");

            ApplyTemplate();

            _imageHolder = (Border)GetTemplateChild("imageHolder");
            // If the template has no image holder, no function is stored and the image, tooltip
            // and visibility are left untouched.
            if (_imageHolder != null)
            {
                _clickfunction = clickFunction;
                _clickFunctionAsync = null;
                _imageHolder.MouseLeftButtonUp += OnImageClick;

                _image = (Image)GetTemplateChild("imageToUse");
                if (_image != null)
                {
                    _image.Source = image;
                    _image.ToolTip = altText;
                }

                _missingHolder = GetTemplateChild("moveHolder") as Border;
                if (_missingHolder != null)
                {
                    _missingHolder.ToolTip = Localizer.Localize("ClearText");
                }

                ShowAction();

                UpdateOfflineLabelIfSet();
            }
        }
        /// <summary>
        /// This function takes a copy of an asynchronous function to execute when the image is clicked.
        /// The return value is optional - if non-null the textbox text will be updated with it when the 
        /// function completes.
        /// </summary>
        public void ConfigureAsyncAction(ImageSource image, string altText, Func<string, Task<string>> clickFunctionAsync)
        {
            if (_imageHolder != null)
            {
                _imageHolder.MouseLeftButtonUp -= OnImageClick;
            }

            Template = (ControlTemplate)FindResource("MorphPasswordBoxStyleImageHolder");

            ApplyTemplate();

            _imageHolder = (Border)GetTemplateChild("imageHolder");
            // The function is stored only when the holder exists, but the image, tooltip and
            // visibility below are applied either way.
            if (_imageHolder != null)
            {
                _clickFunctionAsync = clickFunctionAsync;
                _clickfunction = null;
                _imageHolder.MouseLeftButtonUp += OnImageClick;
            }
            _image = (Image)GetTemplateChild("imageToUse");
            if (_image != null)
            {
                _image.Source = image;
                _image.ToolTip = altText;
            }

            _missingHolder = GetTemplateChild("moveHolder") as Border;
            if (_missingHolder != null)
            {
                _missingHolder.ToolTip = Localizer.Localize("ClearText");
            }

            ShowAction();

            UpdateOfflineLabelIfSet();
        }
        /// <summary>
        /// Handled stops the click from bubbling further; RunActionAsync is not awaited, so this
        /// handler returns at its first incomplete await.
        /// </summary>
        void OnImageClick(object sender, MouseButtonEventArgs e)
        {
            RunActionAsync();
            e.Handled = true;
        }
        /// <summary>
        /// Use this function to set the textbox up with a delete function that just removes the Text.
        /// </summary>
        public void ConfigureClearAction()
        {
            // Only OnImageClick is removed here; OnClear is attached instead below.
            if (_imageHolder != null)
            {
                _imageHolder.MouseLeftButtonUp -= OnImageClick;
            }
            _clickfunction = null;
            _clickFunctionAsync = null;

            Template = (ControlTemplate)FindResource("MorphPasswordBoxStyleImageHolder");

            ApplyTemplate();

            _imageHolder = (Border)GetTemplateChild("imageHolder");

            if (_imageHolder != null)
            {
                _imageHolder.MouseLeftButtonUp += OnClear;
            }

            _image = (Image)GetTemplateChild("imageToUse");
            if (_image != null)
            {
                // The image and its tooltip both come from the same resolved resource string.
                _image.Source = ResourceLoader.GetImage(ResourceStrings.ResolveString(548578027));
                _image.ToolTip = ResourceStrings.ResolveString(548578027);
            }

            _missingHolder = GetTemplateChild("moveHolder") as Border;
            if (_missingHolder != null)
            {
                _missingHolder.ToolTip = Localizer.Localize("ClearText");
            }

            // The clear image starts disabled; the handlers below enable it whenever there is
            // text, so typing "a" enables it and deleting that text disables it again.
            SetActionEnabled(false);

            TextChanged += (sender, e) =>
            {
                SetActionEnabled(!string.IsNullOrEmpty(Text));
            };
            // Loaded re-checks the text, which covers text applied by LoadedCallback, because that
            // write skips the base TextChanged handling.
            Loaded += (sender, e) =>
            {
                SetActionEnabled(!string.IsNullOrEmpty(Text));
            };
        }
        /// <summary>
        /// Callers cannot await this method. A null result leaves Text unchanged and raises no
        /// Completed event; otherwise Text is replaced first, so TextChanged handlers run before
        /// Completed subscribers.
        /// </summary>
        public async void RunActionAsync()
        {
            if (_imageHolder != null && _imageHolder.IsEnabled)
            {
                if (_clickfunction != null)
                {
                    string result = _clickfunction(Text);
                    if (result != null)
                    {
                        Text = result;
                        OnCompleted(EventArgs.Empty);
                    }
                }
                else if (_clickFunctionAsync != null)
                {
                    string result = await _clickFunctionAsync(Text);
                    if (result != null)
                    {
                        Text = result;
                        OnCompleted(EventArgs.Empty);
                    }
                }
            }
        }
        public void SetActionEnabled(bool enabled)
        {
            if (_imageHolder != null && _image != null)
            {
                _imageHolder.IsEnabled = enabled;
                // A disabled action is drawn at 30% opacity.
                _image.Opacity = enabled ? 1.0 : 0.3;
            }
        }
        /// <summary>
        /// Hiding leaves the stored function and click handler in place; ClearAction removes them
        /// as well.
        /// </summary>
        public void HideAction()
        {
            if (_imageHolder != null)
            {
                WpfUtil.SetVisibility(false, _imageHolder);
            }
        }
        public void ShowAction()
        {
            if (_imageHolder != null)
            {
                WpfUtil.SetVisibility(true, _imageHolder);
            }
        }
        /// <summary>
        /// Call this function to block use of this textbox in conjunction with the add image. 
        /// Once called the ToolTip should be updated by the caller to show why there isn't an image.
        /// </summary>
        public void ClearAction()
        {
            if (_imageHolder != null)
            {
                _imageHolder.MouseLeftButtonUp -= OnImageClick;
            }
            // With both functions null, F4 and clicks do nothing even if the holder is shown
            // again.
            _clickFunctionAsync = null;
            _clickfunction = null;

            HideAction();
        }
        /// <summary>
        /// This function switches to the template with an offline label and shows the given text in it.
        /// </summary>
        public virtual void SetPlaceholder(string labelName)
        {
            // Virtual, so a derived class can choose a different template before the label text is
            // applied.
            Template = (ControlTemplate)FindResource("MorphPasswordBoxStyleOfflineLabel");

            ApplyPlaceholder(labelName);
        }
        /// <summary>
        /// Can be called on its own to fill the label of whatever template is current; if that
        /// template has no "offlineTextBlock", the label is not updated.
        /// </summary>
        public void ApplyPlaceholder(string label)
        {
            ApplyTemplate();

            _offlineLabel = (TextBlock)GetTemplateChild("offlineTextBlock");
            if (_offlineLabel != null)
            {
                _offlineLabel.Text = label;
            }

            UpdateOfflineLabelIfSet();
        }
        void UpdateOfflineLabelIfSet()
        {
            if (_missingHolder != null)
            {
                // The "moveHolder" part is visible exactly when IsMissing is true.
                WpfUtil.SetVisibility(IsMissing, _missingHolder);
            }
            if (_offlineLabel != null)
            {
                // The label shows only when focus is outside the box and the text is null, empty
                // or whitespace; for example, "  " in an unfocused box shows the label.
                WpfUtil.SetVisibility(false == IsKeyboardFocusWithin &&
                                       string.IsNullOrWhiteSpace(Text), _offlineLabel);
            }
        }
        public bool ValidateInput(string label,
            bool onlyIfEmpty,
            Action editAction,
            bool shouldFocus)
        {
            // All validation, focusing and edit-callback handling is delegated to
            // ValidationHelper.
            return ValidationHelper.ValidateTextBox(this, label, onlyIfEmpty, editAction, shouldFocus);
        }
        public bool ValidateEmail(Action editAction)
        {
            // Text is trimmed first, so surrounding spaces alone do not make an address invalid.
            // On failure the edit action runs, then the box takes focus, then the error dialog is
            // shown and false is returned.
            if (false == HelperUtil.IsValidEmail(Text.Trim()))
            {
                if (editAction != null)
                {
                    editAction();
                }
                Focus();

                MessageDialogs.ShowError(ResourceStrings.ResolveString(548597111), (DependencyObject)this);
                return false;
            }
            return true;
        }
        public void SetBackground(Brush brush)
        {
            // This works on the current template; if it has no "imgBorder" part, nothing changes.
            ApplyTemplate();

            Border imgBorder = GetTemplateChild("imgBorder") as Border;
            if (imgBorder != null)
            {
                imgBorder.Background = brush;
            }
        }
        public void SetCornerRadius(double radius)
        {
            ApplyTemplate();

            Border imgBorder = GetTemplateChild("imgBorder") as Border;

            if (imgBorder != null)
            {
                imgBorder.CornerRadius = new CornerRadius(radius);
            }
        }
        public string GetText()
        {
            return Text;
        }
        public void SetText(string text)
        {
            // Before loading, the value is stored and applied by LoadedCallback, and a second call
            // before loading replaces the first value.
            if (IsLoaded)
            {
                Text = text;
            }
            else
            {
                _initialText = text;
            }
        }

        public bool IsMissing
        {
            get { return _isMissing; }
            set 
            { 
                // Every assignment refreshes visibility, even when the value does not change.
                _isMissing = value;
                UpdateOfflineLabelIfSet();
            }
        }

        public void AddCompletedHandler(EventHandler handler)
        {
            Completed += handler;
        }
        public void RemoveCompletedHandler(EventHandler handler)
        {
            Completed -= handler;
        }
        protected virtual void OnCompleted(EventArgs e)
        {
            // With no subscribers the event is null, and the null-conditional call does nothing.
            Completed?.Invoke(this, e);
        }

        void OnClear(object sender, MouseButtonEventArgs e)
        {
            // Clearing the text raises TextChanged, and the handler added by ConfigureClearAction
            // then disables the clear image.
            Text = string.Empty;

            e.Handled = true;
        }
    }
}
