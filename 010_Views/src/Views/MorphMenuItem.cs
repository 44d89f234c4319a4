/*
 * Shows an item's text as a list row with an optional icon and command buttons, and lets the user
 * rename the item inline. The constructor builds a DockPanel that holds right-docked buttons and a
 * text element added last, which fills the rest of the width. BeginEdit puts a TextBox in place of
 * the TextBlock, and CommitEdit or CancelEdit put the TextBlock back. The state value decides
 * whether the stop button or the edit and remove buttons are shown. User actions are raised as
 * events through handler fields that callers attach with the Add and Remove methods, and the
 * selection and highlight flags pick the row's brushes.
 */
namespace Views
{
#nullable disable
    using Morph.Controls;
    using Morph.CSContracts;
    using Morph.CSContracts.Util;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    internal sealed class MorphMenuItem
        : UserControl
    {
        /// <summary>
        /// Starts true; it decides whether editing removes and restores the menu button and whether
        /// the width rule applies to it.
        /// </summary>
        private bool
            _menuEnabled = true;

        public MorphMenuItem()
        {
            // Brushes are resolved once here; FindResource throws if a key is missing, so
            // construction fails instead of leaving a null brush.
            _selectedBackgroundBrush = (Brush)FindResource(ResourceStrings.Lookup(1419645362));
            _defaultBackgroundBrush = (Brush)FindResource(ResourceStrings.Lookup(1419645521));
            _highlightedBackgroundBrush = (Brush)FindResource(ResourceStrings.Lookup(1419645558));
            _defaultForegroundBrush = (Brush)FindResource(ResourceStrings.Lookup(1419645465));
            _highlightedForegroundBrush = (Brush)FindResource(ResourceStrings.Lookup(1419645494));

            // With LastChildFill the child added last takes the remaining width, so the
            // right-docked buttons must be added before the text element.
            _thePanel = new DockPanel { LastChildFill = true };
            Content = _thePanel;

            // The icon starts collapsed until SetIconVisible shows it; with no dock set it docks
            // left, ahead of the text.
            _mainImage = new Image
            {
                Source = AppServices.GetImage(ResourceStrings.Lookup(1419654650)),
                Stretch = Stretch.None,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(5, 0, 5, 0),
                Visibility = Visibility.Collapsed,
                ToolTip = ResourceStrings.Lookup(1419654535)
            };
            _thePanel.Children.Add(_mainImage);

            _stopButton = ControlFactory.CreateImageButton(
                AppServices.GetImage(ResourceStrings.Lookup(1419645652)),
                ResourceStrings.Lookup(1419645652),
                20,
                20,
                16,
                16,
                new Thickness(2),
                HorizontalAlignment.Left,
                VerticalAlignment.Center,
                null,
                stopButton_Click);
            _stopButton.ImageMargin = 0;
            // A non-focusable button does not take keyboard focus when clicked, so clicking it
            // does not by itself fire the text box's LostFocus commit.
            _stopButton.Focusable = false;
            // Right-docked children stack inward in add order: stop sits at the right edge, then
            // edit, remove and the menu button.
            DockPanel.SetDock(_stopButton, Dock.Right);
            _thePanel.Children.Add(_stopButton);

            _editButton = ControlFactory.CreateImageButton(
                AppServices.GetImage(ResourceStrings.Lookup(1419645670)),
                ResourceStrings.Lookup(1419645670),
                20,
                20,
                16,
                16,
                new Thickness(2),
                HorizontalAlignment.Left,
                VerticalAlignment.Center,
                null,
                delegate (object sender, RoutedEventArgs e)
                {
                    OnEditRequested();
                });
            _editButton.ImageMargin = 0;
            _editButton.Focusable = false;
            DockPanel.SetDock(_editButton, Dock.Right);
            _thePanel.Children.Add(_editButton);


            _removeButton = ControlFactory.CreateImageButton(
                AppServices.GetImage(ResourceStrings.Lookup(1419645687)),
                ResourceStrings.Lookup(1419645687),
                20, 20,
                16, 16,
                new Thickness(2),
                HorizontalAlignment.Left,
                VerticalAlignment.Center,
                null,
                removeButton_Click);
            _removeButton.ImageMargin = 0;
            _removeButton.Focusable = false;
            DockPanel.SetDock(_removeButton, Dock.Right);
            _thePanel.Children.Add(_removeButton);


            _menuButton = new ItemMenuButton();
            _menuButton.AddOpenedHandler(menuButton_Opened);
            DockPanel.SetDock(_menuButton, Dock.Right);
            _thePanel.Children.Add(_menuButton);

            // Added last among the constructor's children, so it fills the width left by the
            // buttons and trims long text with an ellipsis.
            _textBlock = new TextBlock
            {
                Foreground = _defaultForegroundBrush,
                Padding = new Thickness(4, 0, 4, 0),
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            _thePanel.Children.Add(_textBlock);

            // Not added to the panel here; BeginEdit inserts it, and copying the block's font
            // keeps the text the same size when the two are swapped.
            _textBox = new TextBox()
            {
                FontFamily = _textBlock.FontFamily,
                FontSize = _textBlock.FontSize,
                BorderThickness = new Thickness(0),
                VerticalContentAlignment = VerticalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Top,
                Height = 22
            };
            // Return commits and Escape cancels; losing focus commits, or cancels if the commit is
            // vetoed.
            _textBox.KeyDown += OnTextBoxKeyDown;
            _textBox.LostFocus += textBox_LostFocus;


            // Applies the initial state's button rule; the menu button's width rule first runs on
            // a size change or state change.
            UpdateVisibility();
            // The menu button shows only in the default state and at widths of 180 or more, so
            // this rechecks that rule on every resize.
            this.SizeChanged += delegate { this.UpdateCommandVisibility(); };
        }
        private readonly DockPanel _thePanel;
        private readonly Image _mainImage;
        private readonly TextBlock _textBlock;
        private readonly TextBox _textBox;
        private ModelObjectState
            _state;
        private readonly ImageButton _stopButton;
        private readonly ImageButton _editButton;
        private readonly ImageButton _removeButton;
        private readonly ItemMenuButton _menuButton;
        private readonly Brush _selectedBackgroundBrush;
        private readonly Brush _defaultBackgroundBrush;
        private readonly Brush _highlightedBackgroundBrush;
        private readonly Brush _defaultForegroundBrush;
        private readonly Brush _highlightedForegroundBrush;

        private bool
            _isSelected;
        private bool
            _isHighlighted;
        private bool
            _isEditing;

        private EditingEventHandler _editing;
        private EventHandler _editCommitted;
        private EventHandler _removeRequested;
        private EventHandler _editRequested;
        private EventHandler _stopRequested;

        public bool IsEditing() => _isEditing;
        public void SetEditing(
            bool value) =>
            _isEditing = value;

        protected override void OnMouseDoubleClick(
            MouseButtonEventArgs e)
        {
            // Edit or stop is raised only if nothing was hit or the text block itself was hit; a
            // double-click on a button or the icon does nothing but is still marked handled.
            HitTestResult hit = VisualTreeHelper.HitTest(this, e.GetPosition(this));
            if (hit == null || hit.VisualHit == _textBlock)
            {
                // In the default state a double-click asks for an edit; in any other state it asks
                // for a stop.
                if (GetState() == default(ModelObjectState))
                {
                    OnEditRequested();
                }
                else
                {
                    OnStopRequested();
                }
            }
            e.Handled = true;
            base.OnMouseDoubleClick(e);
        }

        private void UpdateVisibility()
        {
            // Edit and remove are toggled on together for the default state, and stop is toggled
            // on for every other state.
            WpfUtil.SetVisibility((_state == default(ModelObjectState)), _removeButton, _editButton);
            WpfUtil.SetVisibility((_state != default(ModelObjectState)), _stopButton);
        }

        private void UpdateCommandVisibility()
        {
            // When the menu is disabled the width rule is skipped, so the hidden state set by
            // MenuEnabled is kept.
            if (_menuEnabled)
            {
                WpfUtil.SetVisibility((GetState() == default(ModelObjectState) && this.ActualWidth >= 180), _menuButton);
            }
        }

        /// <summary>
        /// Selection wins over highlighting: a row that is both gets the selected background and
        /// the default foreground.
        /// </summary>
        private void UpdateBackgroundAndForeground()
        {
            if (_isSelected)
            {
                Background = _selectedBackgroundBrush;
                _textBlock.Foreground = _defaultForegroundBrush;
                return;
            }
            if (_isHighlighted)
            {
                Background = _highlightedBackgroundBrush;
                _textBlock.Foreground = _highlightedForegroundBrush;
                return;
            }
            Background = _defaultBackgroundBrush;
            _textBlock.Foreground = _defaultForegroundBrush;
        }

        /// <summary>
        /// Calling this again during an edit does nothing. The icon, remove button, menu button and
        /// text block are taken out, while stop and edit stay. The TextBox is added last so it
        /// fills the row, and it starts with the current text fully selected.
        /// </summary>
        public void BeginEdit()
        {
            if (IsEditing())
            {
                return;
            }
            SetEditing(true);

            _thePanel.Children.Remove(_mainImage);
            _thePanel.Children.Remove(_removeButton);

            if (_menuEnabled)
            {
                _thePanel.Children.Remove(_menuButton);
            }
            _thePanel.Children.Remove(_textBlock);
            _thePanel.Children.Add(_textBox);

            _textBox.Text = GetText();
            _textBox.Focus();
            _textBox.SelectAll();
        }

        public bool CommitEdit()
        {
            if (IsEditing())
            {
                // Surrounding whitespace is dropped, so "  Report " is committed as "Report".
                string text = _textBox.Text.Trim();
                var args = new EditingEventArgs(this, GetText(), text);
                // Handlers run synchronously and may set Cancel; a veto keeps the row in edit mode
                // and returns false.
                OnEditing(args);
                if (args.Cancel)
                {
                    return false;
                }
                _thePanel.Children.Remove(_textBox);
                // Children go back in the constructor's relative order with the text block last,
                // so it again fills the remaining width.
                _thePanel.Children.Add(_mainImage);
                _thePanel.Children.Add(_removeButton);
                if (_menuEnabled)
                {
                    _thePanel.Children.Add(_menuButton);
                }
                _thePanel.Children.Add(_textBlock);
                // The new text is applied only after the handlers accept it, and EditCommitted
                // fires after edit mode ends, so its handlers see IsEditing as false.
                _textBlock.Text = text;
                SetEditing(false);
                OnEditCommitted();
                return true;
            }
            // Also returned when no edit is open, so callers that then call CancelEdit hit its
            // no-op path.
            return false;
        }

        /// <summary>
        /// Drops whatever was typed; the text block keeps its old text, and the next BeginEdit
        /// fills the box from it again.
        /// </summary>
        public void CancelEdit()
        {
            if (IsEditing())
            {
                _thePanel.Children.Remove(_textBox);
                _thePanel.Children.Add(_mainImage);
                _thePanel.Children.Add(_removeButton);
                if (_menuEnabled)
                {
                    _thePanel.Children.Add(_menuButton);
                }
                _thePanel.Children.Add(_textBlock);
                SetEditing(false);
            }
        }

        private void OnTextBoxKeyDown(
            object sender, 
            KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                CommitEdit();
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Escape)
            {
                CancelEdit();
                e.Handled = true;
            }
        }

        private void menuButton_Opened(
            object sender,
            EventArgs e)
        {
            OnMenuOpened();
        }

        private void textBox_LostFocus(
            object sender, 
            RoutedEventArgs e)
        {
            // A vetoed commit is abandoned rather than left open, so the typed text is lost.
            if (!CommitEdit())
            {
                CancelEdit();
            }
        }

        private void removeButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            OnRemoveRequested();
        }

        private void stopButton_Click(
            object sender, 
            RoutedEventArgs e)
        {
            OnStopRequested();
        }

        public string GetText() => _textBlock.Text;
        public void SetText(
            string val) =>
            _textBlock.Text = val;

        public bool IsSelected
        {
            get { return _isSelected; }
            // Deselecting ends any open edit by committing it, or cancelling if the commit is
            // vetoed, and closes the menu when it is enabled.
            set
            {
                _isSelected = value;
                UpdateBackgroundAndForeground();
                if (!_isSelected)
                {
                    if (!CommitEdit())
                    {
                        CancelEdit();
                    }
                    if (_menuEnabled)
                    {
                        _menuButton.CloseMenu();
                    }
                }
            }
        }

        public bool IsHighlighted()
            => _isHighlighted;
        public void SetHighlighted(
            bool value)
        {
            _isHighlighted = value;
            UpdateBackgroundAndForeground();
        }

        public ModelObjectState GetState() => _state;
        public void SetState(
            ModelObjectState value)
        {
            // A state change reapplies both the button rule and the menu width rule.
            _state = value;
            UpdateVisibility();
            UpdateCommandVisibility();
        }

        public bool IsIconVisible() =>
            _mainImage.Visibility == Visibility.Visible;
        public void SetIconVisible(
            bool value) =>
            WpfUtil.SetVisibility(value, _mainImage);

        /// <summary>
        /// The setter shows or hides the menu button directly, ignoring width; when enabled, the
        /// width rule applies again on the next resize or state change.
        /// </summary>
        public bool
            MenuEnabled
        {
            get { return _menuEnabled; }
            set
            {
                _menuEnabled = value;
                WpfUtil.SetVisibility(_menuEnabled, _menuButton);
            }
        }

        public MenuItemData GetMenuItem() => _menuButton.GetMenuItem();
        public void SetMenuItem(
            MenuItemData item) =>
            _menuButton.SetMenuItem(item);

        /// <summary>
        /// Lock-free add: the current delegate is read and combined with the new handler, and
        /// CompareExchange stores the result only if the field still holds what was read; otherwise
        /// the loop retries. Every Add and Remove pair below follows the same pattern.
        /// </summary>
        public void AddEditingHandler(
            EditingEventHandler e)
        {
            var s = _editing;
            EditingEventHandler t;
            do
            {
                t = s;
                var u = (EditingEventHandler)Delegate.Combine(t, e);
                s = System.Threading.Interlocked.CompareExchange(ref _editing, u, t);
            } while (s != t);
        }

        /// <summary>
        /// Delegate.Remove takes out the last occurrence of the handler; removing a handler that is
        /// not attached leaves the list unchanged.
        /// </summary>
        public void RemoveEditingHandler(
            EditingEventHandler e)
        {
            var s = _editing;
            EditingEventHandler t;
            do
            {
                t = s;
                var u = (EditingEventHandler)Delegate.Remove(t, e);
                s = System.Threading.Interlocked.CompareExchange(ref _editing, u, t);
            } while (s != t);
        }

        public void AddEditCommittedHandler(
            EventHandler e)
        {
            var s = _editCommitted;
            EventHandler t;
            do
            {
                t = s;
                var u = (EventHandler)Delegate.Combine(t, e);
                s = System.Threading.Interlocked.CompareExchange(ref _editCommitted, u, t);
            } while (s != t);
        }

        public void RemoveEditCommittedHandler(
            EventHandler e)
        {
            var s = _editCommitted;
            EventHandler t;
            do
            {
                t = s;
                var u = (EventHandler)Delegate.Remove(t, e);
                s = System.Threading.Interlocked.CompareExchange(ref _editCommitted, u, t);
            } while (s != t);
        }

        public void AddRemoveRequestedHandler(
            EventHandler e)
        {
            var s = _removeRequested;
            EventHandler t;
            do
            {
                t = s;
                var u = (EventHandler)Delegate.Combine(t, e);
                s = System.Threading.Interlocked.CompareExchange(ref _removeRequested, u, t);
            } while (s != t);
        }

        public void RemoveRemoveRequestedHandler(
            EventHandler e)
        {
            var s = _removeRequested;
            EventHandler t;
            do
            {
                t = s;
                var u = (EventHandler)Delegate.Remove(t, e);
                s = System.Threading.Interlocked.CompareExchange(ref _removeRequested, u, t);
            } while (s != t);
        }

        public void AddEditRequestedHandler(
            EventHandler e)
        {
            var s = _editRequested;
            EventHandler t;
            do
            {
                t = s;
                var u = (EventHandler)Delegate.Combine(t, e);
                s = System.Threading.Interlocked.CompareExchange(ref _editRequested, u, t);
            } while (s != t);
        }

        public void RemoveEditRequestedHandler(
            EventHandler e)
        {
            var s = _editRequested;
            EventHandler t;
            do
            {
                t = s;
                var u = (EventHandler)Delegate.Remove(t, e);
                s = System.Threading.Interlocked.CompareExchange(ref _editRequested, u, t);
            } while (s != t);
        }

        public void AddStopRequestedHandler(
            EventHandler e)
        {
            var s = _stopRequested;
            EventHandler t;
            do
            {
                t = s;
                var u = (EventHandler)Delegate.Combine(t, e);
                s = System.Threading.Interlocked.CompareExchange(ref _stopRequested, u, t);
            } while (s != t);
        }

        public void RemoveStopRequestedHandler(
            EventHandler e)
        {
            var s = _stopRequested;
            EventHandler t;
            do
            {
                t = s;
                var u = (EventHandler)Delegate.Remove(t, e);
                s = System.Threading.Interlocked.CompareExchange(ref _stopRequested, u, t);
            } while (s != t);
        }

        /// <summary>
        /// Unlike the other notifications, this is a field-like event raised when the menu button
        /// reports that it has opened.
        /// </summary>
        public event EventHandler MenuOpened;

        protected void OnEditing(
            EditingEventArgs e)
        {
            // Handlers run synchronously here, so CommitEdit can read the Cancel flag as soon as
            // this returns.
            _editing?.Invoke(this, e);
        }

        protected void OnEditCommitted()
        {
            _editCommitted?.Invoke(this, EventArgs.Empty);
        }

        protected void OnRemoveRequested()
        {
            _removeRequested?.Invoke(this, EventArgs.Empty);
        }

        protected void OnEditRequested()
        {
            _editRequested?.Invoke(this, EventArgs.Empty);
        }

        protected void OnStopRequested()
        {
            _stopRequested?.Invoke(this, EventArgs.Empty);
        }

        protected void OnMenuOpened()
        {
            MenuOpened?.Invoke(this, EventArgs.Empty);
        }
    }
}
