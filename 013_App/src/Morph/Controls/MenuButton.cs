using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Morph.CSContracts.Util;

namespace Morph.Controls
{
    /// <summary>
    /// Implements a control meant to display a hierarchy of options and
    /// menus in a toolbar by default.
    /// </summary>
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Validated procedural constructs, thanks.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1204:StaticElementsMustAppearBeforeInstanceElements", Justification = "Validated procedural constructs, thanks.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1642:ConstructorSummaryDocumentationMustBeginWithStandardText", Justification = "Validated procedural constructs, thanks.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1611:ElementParametersMustBeDocumented", Justification = "Validated procedural constructs, thanks.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1606:ElementDocumentationMustHaveSummaryText", Justification = "Validated procedural constructs, thanks.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1615:ElementReturnValueMustBeDocumented", Justification = "Validated procedural constructs, thanks.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "SA1106:CodeMustNotContainEmptyStatements", Justification = "Validated procedural constructs, thanks.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "CodeMustNotContainEmptyStatements", Justification = "Validated procedural constructs, thanks.")]
    internal class MenuButton : ToggleButton
    {
        /// <summary>
        /// Checking opens the menu and unchecking closes it, so IsChecked mirrors whether the menu
        /// is shown.
        /// </summary>
        private ContextMenu _menu;
        private Image _image;
        private TextBlock _textBlock;
        private Path _arrow;
        private StackPanel _panel;
        private int _imageMargin;
        private int _textMargin;
        private int _arrowMargin;

        /// <summary>
        /// Initialises a new instance of the <see cref="MenuButton"/> class.
        /// </summary>
        public MenuButton()
            : base()
        {

            this.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            this.VerticalContentAlignment = VerticalAlignment.Stretch;
            this.Template = (ControlTemplate)this.FindResource("MorphToolbarButton");
            this.FocusVisualStyle = (Style)this.FindResource("MorphFocusVisual");

            // DownOnly lets a large source shrink to fit but never enlarges a small one.
            _image = new Image { Stretch = Stretch.Fill, StretchDirection = StretchDirection.DownOnly };
            _textBlock = Util.ControlFactories.CreateTextBlock(string.Empty, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false);
            // A small downward triangle, 8 wide and 4 tall.
            _arrow = new Path
            {
                Data = Geometry.Parse("M0,0 L8,0 L4,4 Z"),
                Fill = (Brush)this.FindResource("GlyphBrush"),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };

            // Set before the arrow joins the grid, giving a right margin of 5.
            ArrowMargin = 5;

            _panel = new StackPanel() { Orientation = Orientation.Horizontal };
            _panel.Children.Add(_image);
            _panel.Children.Add(_textBlock);

            var grid = new Grid();
            // The star column takes the content and the auto column keeps the arrow at the right
            // edge.
            WpfUtil.AddGridColumns(grid, new GridLength(1.0, GridUnitType.Star), GridLength.Auto);
            _panel.AddToGrid(grid, 0, 0);
            _arrow.AddToGrid(grid, 1, 0);
            this.Content = grid;
            this.IsEnabledChanged += menuButton_IsEnabledChanged;
            // Assigned through the property so the Closed handler is attached to the default menu.
            this.Menu = new ContextMenu();
        }

        private void menuButton_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _image.Opacity = this.IsEnabled ? 1.0d : 0.3d;
            _textBlock.Foreground = this.IsEnabled ? (Brush)this.FindResource("ControlTextBrush") : (Brush)this.FindResource("DisabledTextBrush");
            _arrow.Opacity = _image.Opacity;
        }

        private void menu_Closed(object sender, EventArgs e)
        {
            // If the menu closed because the button itself was clicked, the toggle click will
            // uncheck it; unchecking here too would let that click check it again and reopen the
            // menu.
            if (this != Mouse.DirectlyOver && !(Mouse.DirectlyOver is System.Windows.Media.Visual over && this.IsAncestorOf(over)))
            {
                this.IsChecked = false;
            }
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            // A cancelled MenuOpening leaves no menu open, so the button is unchecked again.
            ShowMenu();
            base.OnChecked(e);
            if (_menu == null || !_menu.IsOpen)
            {
                this.IsChecked = false;
            }
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            HideMenu();
            base.OnUnchecked(e);
        }

        #region Implementation

        /// <summary>
        /// Get or set the image for the menu button.
        /// </summary>
        public ImageSource Image
        {
            get { return _image.Source; }
            set { _image.Source = value; }
        }

        /// <summary>
        /// Get or set the width of the menu button image.
        /// </summary>
        public double ImageWidth
        {
            get { return _image.Width; }
            set { _image.Width = value; }
        }

        /// <summary>
        /// Get or set the height of the menu button image.
        /// </summary>
        public double ImageHeight
        {
            get { return _image.Height; }
            set { _image.Height = value; }
        }

        /// <summary>
        /// Get or set the text of the menu button.
        /// </summary>
        public string Text
        {
            get { return _textBlock.Text; }
            set { _textBlock.Text = value; }
        }

        /// <summary>
        /// Get or set the margin between the edge and the image..
        /// </summary>
        public int ImageMargin
        {
            get
            {
                return _imageMargin;
            }

            set
            {
                _imageMargin = value;
                if (this.Orientation == Orientation.Horizontal)
                {
                    _image.Margin = new Thickness(_imageMargin, 0, 0, 0);
                }
                else
                {
                    _image.Margin = new Thickness(0, _imageMargin, 0, 0);
                }
            }
        }

        /// <summary>
        /// Get or set the margin between the edge and the text.
        /// </summary>
        public int TextMargin
        {
            get
            {
                return _textMargin;
            }
            set
            {
                _textMargin = value;
                if (this.Orientation == Orientation.Horizontal)
                {
                    _textBlock.Margin = new Thickness(_textMargin, 2, _textMargin, 2);
                }
                else
                {
                    _textBlock.Margin = new Thickness(2, _textMargin, 2, _textMargin);
                }
            }
        }

        /// <summary>
        /// Get or set the margin between the edge and the arrow.
        /// </summary>
        public int ArrowMargin
        {
            get
            {
                return _arrowMargin;
            }
            set
            {
                _arrowMargin = value;
                _arrow.Margin = new Thickness(2, 0, _arrowMargin, 0);
            }
        }

        /// <summary>
        /// Get or set the font size of the label.
        /// </summary>
        public double FontSize
        {
            get
            {
                return _textBlock.FontSize;
            }

            set
            {
                _textBlock.FontSize = value;
            }
        }

        /// <summary>
        /// Get or set the <see cref="ContextMenu"/> <see cref="MenuButton"/> opens on
        /// <see cref="MenuButton"/> click.
        /// </summary>
        public ContextMenu Menu
        {
            get
            {
                return _menu;
            }
            set
            {
                // The handler is detached from a replaced menu, and a null value clears the menu.
                if (_menu != null) _menu.Closed -= menu_Closed;
                _menu = value;
                if (_menu != null) _menu.Closed += menu_Closed;
            }
        }

        /// <summary>
        /// Get or set the orientation of the content.
        /// </summary>
        public Orientation Orientation
        {
            get
            {
                return _panel.Orientation;
            }
            set
            {
                _panel.Orientation = value;
                if (value == Orientation.Horizontal)
                {
                    _image.HorizontalAlignment = HorizontalAlignment.Left;
                    _image.VerticalAlignment = VerticalAlignment.Center;
                    _textBlock.TextAlignment = TextAlignment.Left;
                }
                else
                {
                    _image.HorizontalAlignment = HorizontalAlignment.Center;
                    _image.VerticalAlignment = VerticalAlignment.Top;
                    _image.Margin = new Thickness(2);
                    _textBlock.TextAlignment = TextAlignment.Center;
                }
            }
        }

        /// <summary>
        /// Show the context menu.
        /// </summary>
        public void ShowMenu()
        {
            // Skips an already open menu so OnChecked and a direct call do not raise MenuOpening
            // twice.
            if (_menu != null && !_menu.IsOpen)
            {
                var ea = new CancelEventArgs();
                OnMenuOpening(ea);
                if (ea.Cancel)
                {
                    return;
                }

                // Anchored below this button each time, since a context menu otherwise opens at
                // the mouse position.
                _menu.PlacementTarget = this;
                _menu.Placement = PlacementMode.Bottom;
                _menu.IsOpen = true;
            }
        }

        /// <summary>
        /// Close the context menu.
        /// </summary>
        private void HideMenu()
        {
            if (_menu != null && _menu.IsOpen)
            {
                _menu.IsOpen = false;
            }
        }
        #endregion

        public event CancelEventHandler MenuOpening;

        /// <summary>
        /// Raises the MenuOpening event.
        /// </summary>
        /// <param name="e">Information about the event.</param>
        protected virtual void OnMenuOpening(CancelEventArgs e)
        {
            // Handlers can set Cancel to keep the menu closed.
            MenuOpening?.Invoke(this, e);
        }
    }
}
