using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Morph.Controls.TabControlEx
{
    /// <summary>
    /// A tab item whose header shows its Title and turns into a text box while the title is edited. The
    /// header's mouse and drag events are raised as the item's Header... events, which the reorderable tab
    /// controls use to select, drag and drop tabs; a changed title is offered through Renaming (cancelable)
    /// and then reported through Renamed.
    /// </summary>
    internal class TabItemEx : TabItem
    {
        private readonly TextBlock _titleText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        private readonly TextBox _titleEditor = new TextBox { Visibility = Visibility.Collapsed, MinWidth = 40 };
        private readonly Grid _header = new Grid { Background = System.Windows.Media.Brushes.Transparent, AllowDrop = true };

        public event NoteChangedEventHandler Renaming;

        public event EventHandler Renamed;

        public event MouseButtonEventHandler HeaderMouseDown;

        public event MouseButtonEventHandler HeaderMouseLeftButtonDown;

        public event MouseButtonEventHandler HeaderMouseLeftButtonUp;

        public event MouseEventHandler HeaderMouseMove;

        public event DragEventHandler HeaderDragLeave;

        public event DragEventHandler HeaderDragOver;

        public event DragEventHandler HeaderDrop;

        public TabItemEx()
        {
            _header.Children.Add(_titleText);
            _header.Children.Add(_titleEditor);
            Header = _header;

            // The handlers get the tab item as sender, as the tab controls cast it.
            _header.MouseDown += (_, e) => HeaderMouseDown?.Invoke(this, e);
            _header.MouseLeftButtonDown += (_, e) => OnHeaderMouseLeftButtonDown(e);
            _header.MouseEnter += (_, e) => OnHeaderMouseEnter(e);
            _header.MouseLeave += (_, e) => OnHeaderMouseLeave(e);
            _header.MouseLeftButtonUp += (_, e) => HeaderMouseLeftButtonUp?.Invoke(this, e);
            _header.MouseMove += (_, e) => HeaderMouseMove?.Invoke(this, e);
            _header.DragLeave += (_, e) => HeaderDragLeave?.Invoke(this, e);
            _header.DragOver += (_, e) => HeaderDragOver?.Invoke(this, e);
            _header.Drop += (_, e) => HeaderDrop?.Invoke(this, e);
            _titleText.MouseLeftButtonDown += (_, e) =>
            {
                if (e.ClickCount == 2)
                {
                    StartEditing();
                }
            };
            _titleEditor.KeyDown += (_, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    AcceptEditing();
                    e.Handled = true;
                }
                else if (e.Key == Key.Escape)
                {
                    CancelEditing();
                    e.Handled = true;
                }
            };
            _titleEditor.LostKeyboardFocus += (_, _) =>
            {
                if (IsEditing && !AcceptEditing())
                {
                    CancelEditing();
                }
            };
        }

        public string Title
        {
            get => _titleText.Text;
            set
            {
                _titleText.Text = value;
                _header.ToolTip = IsAutoToolTipEnabled ? value : null;
            }
        }

        /// <summary>
        /// Whether the header shows the title as its tooltip (a title cut by MaxTitleWidth can be read so); on by
        /// default, the group tabs turn it off.
        /// </summary>
        public bool IsAutoToolTipEnabled
        {
            get => _isAutoToolTipEnabled;
            set
            {
                _isAutoToolTipEnabled = value;
                _header.ToolTip = value ? Title : null;
            }
        }

        private bool _isAutoToolTipEnabled = true;

        /// <summary>
        /// The most characters a title can be edited to (0: no limit).
        /// </summary>
        public int MaxTitleLength
        {
            get => _titleEditor.MaxLength;
            set => _titleEditor.MaxLength = value;
        }

        /// <summary>
        /// The widest the title shows in the header; a longer title is cut.
        /// </summary>
        public double MaxTitleWidth
        {
            get => _titleText.MaxWidth;
            set => _titleText.MaxWidth = value;
        }

        public ContextMenu HeaderContextMenu
        {
            get => _header.ContextMenu;
            set => _header.ContextMenu = value;
        }

        public bool IsEditing { get; private set; }

        /// <summary>
        /// Whether the title may be edited (a double click on it, or the tab control's rename); the catalog browser's
        /// dataset tabs turn it off.
        /// </summary>
        public bool AllowEditing { get; set; } = true;

        public void StartEditing()
        {
            if (!AllowEditing)
            {
                return;
            }

            _titleEditor.Text = Title;
            _titleText.Visibility = Visibility.Collapsed;
            _titleEditor.Visibility = Visibility.Visible;
            IsEditing = true;
            OnEditingStarted(EventArgs.Empty);
            _titleEditor.Focus();
            _titleEditor.SelectAll();
        }

        /// <summary>
        /// Ends the edit with the typed title. Returns false when a Renaming handler cancels it; the editor then
        /// stays open. An unchanged title ends the edit without events.
        /// </summary>
        public bool AcceptEditing()
        {
            if (!IsEditing)
            {
                return true;
            }

            var newTitle = _titleEditor.Text;
            if (newTitle != Title)
            {
                var args = new ValueChangingEventArgs(this, Title, newTitle);
                Renaming?.Invoke(this, args);
                if (args.Cancel)
                {
                    return false;
                }

                Title = newTitle;
                EndEditing();
                Renamed?.Invoke(this, EventArgs.Empty);
                return true;
            }

            EndEditing();
            return true;
        }

        public void CancelEditing()
        {
            EndEditing();
        }

        private void EndEditing()
        {
            IsEditing = false;
            _titleEditor.Visibility = Visibility.Collapsed;
            _titleText.Visibility = Visibility.Visible;
            OnEditingFinished(EventArgs.Empty);
        }

        protected virtual void OnEditingStarted(EventArgs e)
        {
        }

        protected virtual void OnEditingFinished(EventArgs e)
        {
        }

        protected virtual void OnHeaderMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            HeaderMouseLeftButtonDown?.Invoke(this, e);
        }

        protected virtual void OnHeaderMouseEnter(MouseEventArgs e)
        {
        }

        protected virtual void OnHeaderMouseLeave(MouseEventArgs e)
        {
        }
    }
}
