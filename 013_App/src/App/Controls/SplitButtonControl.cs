/*
 * Builds a split button in code: a wide edit button and a narrow expand toggle with a drawn
 * chevron, side by side in a two-column grid. Derived classes supply the popup menu through
 * IsMenuOpen and OpenMenu, which open from the toggle or F4, anchored to the edit button. Border
 * and background brushes from resources switch among three looks. The default look is set on mouse
 * enter, the pressed look while a button is held, and the subtle-emphasis look on mouse leave
 * unless the menu is open. Clicks on the edit button are re-raised to handlers registered through
 * AddClick, and several properties forward to the edit button.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Morph.Wpf.Common.Utils;
using static Morph.Wpf.Common.Utils.WpfUtil;

namespace App.Controls
{
    /// &lt;summary>
    /// Base class for a control which has an edit button and an expand button with a popup menu.
    /// &lt;/summary>
    internal abstract class SplitButtonControl : UserControl
    {
        #region Fields (Private)

        private readonly IconTextControl _buttonEdit;
      private readonly ToggleButton _buttonExpandMenu;
      private readonly Border _borderButtonEdit;
      private readonly Border _borderButtonExpandMenu;
      /// <summary>
      /// Each brush is looked up once in the constructor; FindResource throws if a key is missing.
      /// </summary>
      private readonly Brush _backgroundEnabled;
      private readonly Brush _borderBrushEnabled;
      private readonly Brush _backgroundPressed;
      private readonly Brush _borderBrushPressed;
      private readonly Brush _backgroundSubtleEmphasis;
      private readonly Brush _borderBrushSubtleEmphasis;
      /// <summary>
      /// Set through SetChecked; it selects the emphasis border over a transparent one in
      /// SetButtonAppearance.
      /// </summary>
      private bool _showSubtleEmphasisBorder;
      /// <summary>
      /// Subscribers added by AddClick and invoked by RaiseClick.
      /// </summary>
      private RoutedEventHandler _editClick;

        #endregion
        #region Abstract members

        protected abstract bool IsMenuOpen();

        protected abstract void OpenMenu(UIElement placementTarget);

        #endregion
        #region ctor

        public SplitButtonControl()
      {
        _backgroundEnabled = (Brush)FindResource("Attached_EditControl_BackgroundEnabled");
        _borderBrushEnabled = (Brush)FindResource("Attached_EditControl_BorderBrushEnabled");
        _backgroundPressed = (Brush)FindResource("Attached_EditControl_BackgroundPressed");
        _borderBrushPressed = (Brush)FindResource("Attached_EditControl_BorderBrushPressed");
        _backgroundSubtleEmphasis = (Brush)FindResource("Attached_EditControl_BackgroundSubtleEmphasis");
        _borderBrushSubtleEmphasis = (Brush)FindResource("Attached_EditControl_BorderBrushSubtleEmphasis");

        Grid grid = new Grid();
        // Column 0 takes all remaining width for the edit button; column 1 sizes to the expand
        // toggle.
        WpfUtil.AddGridColumns(grid, new GridLength(1, GridUnitType.Star), GridLength.Auto);

        Content = grid;

        // Edit-Button.
        _buttonEdit = new IconTextControl();
        // The template must be applied before Template.FindName can return its "Border" element.
        _buttonEdit.ApplyTemplate();

        _borderButtonEdit = (Border)_buttonEdit.Template.FindName("Border", _buttonEdit);
        // Only the left corners are rounded here and only the right ones on the toggle, so the
        // pair reads as one shape.
        _borderButtonEdit.CornerRadius = new CornerRadius(2, 0, 0, 2);

        _buttonEdit.Click += ButtonEditClick;

        WpfUtil.AddToGrid(_buttonEdit, grid, 0, 0, 1, 1);

        // Updates the border and background of a button whenever its pressed state changes.
        var propertyDescriptor = DependencyPropertyDescriptor.FromProperty(ButtonBase.IsPressedProperty, typeof(ButtonBase));
        // IsPressed raises no routed event, so a property value-changed callback is registered to
        // restyle on press and release.
        propertyDescriptor.AddValueChanged(_buttonEdit, ButtonIsPressedChanged);

        // Define toggle button, which opens the popup menu of the derived class.
        _buttonExpandMenu = new ToggleButton();
        // The toggle never takes keyboard focus.
        _buttonExpandMenu.Focusable = false;
        _buttonExpandMenu.Template = (ControlTemplate)FindResource("BevelToggleTemplate");
        _buttonExpandMenu.HorizontalAlignment = HorizontalAlignment.Stretch;
        _buttonExpandMenu.VerticalAlignment = VerticalAlignment.Stretch;
        _buttonExpandMenu.HorizontalContentAlignment = HorizontalAlignment.Stretch;
        _buttonExpandMenu.VerticalContentAlignment = VerticalAlignment.Stretch;
        _buttonExpandMenu.Checked += ExpandMenuChecked;
        propertyDescriptor.AddValueChanged(_buttonExpandMenu, ButtonIsPressedChanged);
        // The pressed-state handlers are detached while the control is unloaded and attached again
        // when it is loaded, so the descriptor does not keep the control alive.
        Unloaded += (s, e) =>
        {
          propertyDescriptor.RemoveValueChanged(_buttonEdit, ButtonIsPressedChanged);
          propertyDescriptor.RemoveValueChanged(_buttonExpandMenu, ButtonIsPressedChanged);
        };
        // Removing before adding keeps a single registration per button, even if Loaded fires
        // twice without Unloaded in between.
        Loaded += (s, e) =>
        {
          propertyDescriptor.RemoveValueChanged(_buttonEdit, ButtonIsPressedChanged);
          propertyDescriptor.RemoveValueChanged(_buttonExpandMenu, ButtonIsPressedChanged);
          propertyDescriptor.AddValueChanged(_buttonEdit, ButtonIsPressedChanged);
          propertyDescriptor.AddValueChanged(_buttonExpandMenu, ButtonIsPressedChanged);
        };
        Path _chevronIcon = new Path() { Data = Geometry.Parse("F1 M 0,0 L 2.6041666,0 L 2.6041666,2.0052092 L 4,2.0052092 L 4,4 L 2,6 L 2,4 L 0,4 L 0,2.0052092 L 1.1383929,2.0052092 L 1.1383929,1.1383929 L 0,1.1383929 L 0,0 Z") };
        _chevronIcon.Fill = (Brush)FindResource("AttachedPropertyBrush");
        _chevronIcon.VerticalAlignment = VerticalAlignment.Center;
        _chevronIcon.HorizontalAlignment = HorizontalAlignment.Center;
        _chevronIcon.Margin = new Thickness(3);
        _buttonExpandMenu.Content = _chevronIcon;
        WpfUtil.AddToGrid(_buttonExpandMenu, grid, 1, 0, 1, 1);

        // Setup the button's template in code.
        _buttonExpandMenu.ApplyTemplate();

        _borderButtonExpandMenu = (Border)_buttonExpandMenu.Template.FindName("Border", _buttonExpandMenu);
        _borderButtonExpandMenu.CornerRadius = new CornerRadius(0, 2, 2, 0);
        // A zero left thickness avoids a doubled border line where the two buttons meet.
        _borderButtonExpandMenu.BorderThickness = new Thickness(0, 1, 1, 1);
      }

        #endregion

        #region Methods (Private)

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            SetButtonsAsEnabled();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // While the menu is open, the early return keeps the default look and also skips
            // base.OnMouseLeave.
            if (IsMenuOpen()) return;
            SetButtonAppearance();
            base.OnMouseLeave(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // F4 opens the menu the same way as the toggle; the key event is not marked handled
            // and still reaches the base handler.
            if (e.Key == Key.F4)
            {
                OpenMenu(_buttonEdit);
            }

            base.OnKeyDown(e);
        }

        /// &lt;summary>
        /// Handles &lt;see cref="ButtonBase.IsPressed"/> dependency property changes on both, the edit and expand button,
        /// to control how they’re visually styled depending on whether they’re being pressed or not.
        /// &lt;/summary>
        /// &lt;remarks>
        /// It decides which border to modify, then applies pressed or default styles based on the button’s state.
        /// &lt;/remarks>
        /// &lt;param name="sender">&lt;/param>
        /// &lt;param name="e">&lt;/param>
        private void ButtonIsPressedChanged(object sender, EventArgs e)
        {
          ButtonBase button = (ButtonBase)sender;

          // Any sender other than the edit button is treated as the expand toggle, the only other
          // button registered.
          Border border = button == _buttonEdit ? _borderButtonEdit : _borderButtonExpandMenu;

          if (button.IsPressed)
          {
            SetBorderStylePressed(border);
            return;
          }
          SetBorderStyleDefault(border);
        }

        private void ExpandMenuChecked(object sender, RoutedEventArgs e)
        {
          SetButtonsAsEnabled();
          OpenMenu(_buttonEdit);
          // Unchecking at once makes the toggle act as a push button: each click checks it again
          // and raises Checked. Without this, every second click would only uncheck it.
          _buttonExpandMenu.IsChecked = false;
        }

        private void SetButtonsAsEnabled()
        {
          SetBorderStyleDefault(_borderButtonEdit);
          SetBorderStyleDefault(_borderButtonExpandMenu);
        }

        private void SetBorderStyleDefault(Border border)
        {
          border.BorderBrush = _borderBrushEnabled;
          border.Background = _backgroundEnabled;
        }

        private void SetBorderStylePressed(Border border)
        {
          border.BorderBrush = _borderBrushPressed;
          border.Background = _backgroundPressed;
        }

        /// &lt;summary>
        /// Colors the two buttons, showing the subtle emphasis border when it is requested.
        /// &lt;/summary>
        private void SetButtonAppearance()
        {
        // For example, with the flag false, both borders are transparent while the backgrounds
        // still use the emphasis brush.
        _borderButtonEdit.BorderBrush = this._showSubtleEmphasisBorder ? _borderBrushSubtleEmphasis : Brushes.Transparent;
        _borderButtonEdit.Background = _backgroundSubtleEmphasis;

        _borderButtonExpandMenu.BorderBrush = this._showSubtleEmphasisBorder ? _borderBrushSubtleEmphasis : Brushes.Transparent;
        _borderButtonExpandMenu.Background = _backgroundSubtleEmphasis;
      }

        #endregion
        #region Methods (Protected)

        /// <summary>
        /// Lets derived classes reapply the resting look after their own state changes.
        /// </summary>
        protected void RefreshBrushes()
        {
          this.SetButtonAppearance();
        }

        #endregion
        #region Properties

        /// <summary>
        /// These properties read and write edit-button members directly; the expand toggle is not
        /// touched.
        /// </summary>
        public ImageSource Image
        {
            get { return _buttonEdit.Image; }
            set { _buttonEdit.Image = value; }
        }

        public double IconWidth
        {
          get { return _buttonEdit.IconWidth; }
          set { _buttonEdit.IconWidth = value; }
        }

        public double IconHeight
        {
          get { return _buttonEdit.IconHeight; }
          set { _buttonEdit.IconHeight = value; }
        }

        public int ItemIndex
        {
          get { return _buttonEdit.TextMargin; }
          set { _buttonEdit.TextMargin = value; }
        }

        public string Text
        {
          get { return _buttonEdit.Text; }
          set { _buttonEdit.Text = value; }
        }

        public int ButtonWidth
        {
          get { return _buttonEdit.IconSpacing; }
          set { _buttonEdit.IconSpacing = value; }
        }

        public Orientation TextOrientation
        {
          get { return _buttonEdit.Orientation; }
          set { _buttonEdit.Orientation = value; }
        }

        public double Spacing
        {
          get { return _buttonEdit.TextFontSize; }
          set { _buttonEdit.TextFontSize = value; }
        }

        #endregion
        #region Emphasis

        /// <summary>
        /// Reports the emphasis flag from SetChecked, not the toggle's checked state.
        /// </summary>
        public bool GetIsChecked()
        {
            return _showSubtleEmphasisBorder;
        }

        /// &lt;summary>
        /// Disables or enables subtle emphasis border.
        /// &lt;/summary>
        /// &lt;param name="value">&lt;/param>
        public void SetChecked(bool value)
        {
            _showSubtleEmphasisBorder = value;
            // The look is applied at once, replacing any hover look until the next mouse enter.
            SetButtonAppearance();
        }

        #endregion
        #region ICommandSource Members

        /// <summary>
        /// The command sits on the edit button only, so the expand toggle never executes it.
        /// </summary>
        public ICommand GetCommand()
        {
            return _buttonEdit.Command;
        }

        public void SetCommand(ICommand value)
        {
            _buttonEdit.Command = value;
        }

        #endregion
        #region RoutedEventHandler Event

        public void AddClick(RoutedEventHandler value)
        {
            _editClick += value;
        }

        public void RemoveClick(RoutedEventHandler value)
        {
            _editClick -= value;
        }

        protected virtual void RaiseClick(RoutedEventArgs e)
        {
            // Handlers receive this control as sender rather than the inner button; with no
            // subscribers nothing runs.
            _editClick?.Invoke(this, e);
        }

        private void ButtonEditClick(object sender, RoutedEventArgs e)
        {
            RaiseClick(e);
        }

        #endregion

    }
}
