/*
 * Split button with a stretching main ActionButton and a narrow arrow toggle side by side in a
 * two-column grid. Their template borders are reshaped so the pair reads as one rounded control.
 * Hover, pressed and normal looks come from brushes loaded once in the constructor. They are
 * applied to the two borders in response to mouse entry and exit, to each button's IsPressed
 * changes and to focus-visibility changes. Subclasses supply IsDropdownOpen and OpenDropdown; the
 * toggle and F4 both call OpenDropdown with the main button as anchor. Most public properties
 * forward to the main button.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Morph.CSContracts.Util;

namespace App.Views
{
    internal abstract class SplitButtonBase : UserControl
    {
        private ActionButton mainButton;
        private ToggleButton dropdownToggle;
        private Border mainBorder;
        private Border toggleBorder;
        private Brush hoverBackground;
        private Brush hoverBorderBrush;
        private Brush pressedBackground;
        private Brush pressedBorderBrush;
        private Brush normalBackground;
        private Brush focusBorderBrush;
        private bool isFocusVisible;

        public event RoutedEventHandler Click;

        protected abstract bool IsDropdownOpen();
        protected abstract void OpenDropdown(UIElement anchor);

        public SplitButtonBase()
        {
            // FindResource throws if a key is missing, so every one of these brushes must be
            // reachable from this control when it is constructed.
            hoverBackground = (Brush)FindResource(StringLookup.ehv(1634165122));
            hoverBorderBrush = (Brush)FindResource(StringLookup.ehv(1634165229));
            pressedBackground = (Brush)FindResource(StringLookup.ehv(1634170287));
            pressedBorderBrush = (Brush)FindResource(StringLookup.ehv(1634170248));
            normalBackground = (Brush)FindResource(StringLookup.ehv(1634182326));
            focusBorderBrush = (Brush)FindResource(StringLookup.ehv(1634182222));

            var grid = new Grid();
            WpfUtil.AddGridColumns(grid, new GridLength[] { new GridLength(1d, GridUnitType.Star), GridLength.Auto });
            Content = grid;

            mainButton = new ActionButton();
            // The template must be applied before FindName can return its named parts; without it,
            // mainBorder would be null.
            mainButton.ApplyTemplate();
            mainBorder = (Border)mainButton.Template.FindName(StringLookup.ehv(1634170290), mainButton);
            // Rounds only the left corners, so that the toggle supplies the rounded right side.
            mainBorder.CornerRadius = new CornerRadius(2d, 0d, 0d, 2d);
            mainButton.Click += (sender, args) => OnPrimaryClick(args);
            WpfUtil.AddToGrid(mainButton, grid, 0, 0, 1, 1);
            // IsPressed raises no event, so a property descriptor watches it on each button to
            // switch that button's border between pressed and hover looks.
            DependencyPropertyDescriptor.FromProperty(ButtonBase.IsPressedProperty, typeof(ButtonBase))
                .AddValueChanged(mainButton, OnButtonIsPressedChanged);

            dropdownToggle = new ToggleButton
            {
                Focusable = false,
                Template = (ControlTemplate)FindResource(StringLookup.ehv(1634179231)),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Stretch
            };
            dropdownToggle.Checked += OnDropdownToggleChecked;
            DependencyPropertyDescriptor.FromProperty(ButtonBase.IsPressedProperty, typeof(ButtonBase))
                .AddValueChanged(dropdownToggle, OnButtonIsPressedChanged);
            // Descriptor value-changed handlers are held by a static table, so they are removed on
            // Unload and restored on Load.
            Loaded += (sender, args) => SetPressedTracking(true);
            Unloaded += (sender, args) => SetPressedTracking(false);

            var arrow = new Path
            {
                Data = Geometry.Parse(StringLookup.ehv(1634141926)),
                Fill = (Brush)FindResource(StringLookup.ehv(1634168789)),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(3d)
            };
            dropdownToggle.Content = arrow;
            WpfUtil.AddToGrid(dropdownToggle, grid, 1, 0, 1, 1);

            dropdownToggle.ApplyTemplate();
            toggleBorder = (Border)dropdownToggle.Template.FindName(StringLookup.ehv(1634170290), dropdownToggle);
            toggleBorder.CornerRadius = new CornerRadius(0d, 2d, 2d, 0d);
            // A zero left edge avoids a double-width line where the two borders meet.
            toggleBorder.BorderThickness = new Thickness(0d, 1d, 1d, 1d);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            ApplyHoverState();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // While the dropdown is open, the hover look is kept even though the pointer has left.
            if (IsDropdownOpen())
                return;
            ApplyNormalState();
            base.OnMouseLeave(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.F4)
                OpenDropdown(mainButton);
            base.OnKeyDown(e);
        }

        private void OnButtonIsPressedChanged(object sender, EventArgs e)
        {
            var button = (ButtonBase)sender;
            // Only the border of the button whose IsPressed changed is restyled.
            Border border = button == mainButton ? mainBorder : toggleBorder;
            if (button.IsPressed)
            {
                SetPressedStyle(border);
                return;
            }
            // On release the border returns to the hover look, not to the normal look.
            SetHoverStyle(border);
        }

        private void SetPressedTracking(bool enabled)
        {
            var descriptor = DependencyPropertyDescriptor.FromProperty(ButtonBase.IsPressedProperty, typeof(ButtonBase));
            // Removing before adding keeps each handler attached only once, even though the
            // constructor already attached them before the first Load.
            descriptor.RemoveValueChanged(mainButton, OnButtonIsPressedChanged);
            descriptor.RemoveValueChanged(dropdownToggle, OnButtonIsPressedChanged);
            if (!enabled)
                return;
            descriptor.AddValueChanged(mainButton, OnButtonIsPressedChanged);
            descriptor.AddValueChanged(dropdownToggle, OnButtonIsPressedChanged);
        }

        private void OnDropdownToggleChecked(object sender, RoutedEventArgs e)
        {
            // Checking the toggle is used only as a trigger: it applies the hover look, opens the
            // dropdown and unchecks at once, so each later click raises Checked again.
            ApplyHoverState();
            OpenDropdown(mainButton);
            dropdownToggle.IsChecked = false;
        }

        private void ApplyHoverState()
        {
            SetHoverStyle(mainBorder);
            SetHoverStyle(toggleBorder);
        }

        private void SetHoverStyle(Border border)
        {
            border.BorderBrush = hoverBorderBrush;
            border.Background = hoverBackground;
        }

        private void SetPressedStyle(Border border)
        {
            border.BorderBrush = pressedBorderBrush;
            border.Background = pressedBackground;
        }

        private void ApplyNormalState()
        {
            // Borders show the focus brush when focus is marked visible and are otherwise
            // transparent; both borders use the same background.
            mainBorder.BorderBrush = isFocusVisible ? focusBorderBrush : Brushes.Transparent;
            mainBorder.Background = normalBackground;
            toggleBorder.BorderBrush = isFocusVisible ? focusBorderBrush : Brushes.Transparent;
            toggleBorder.Background = normalBackground;
        }

        protected void RefreshStyle()
        {
            ApplyNormalState();
        }

        public ImageSource Image
        {
            get { return mainButton.Image; }
            set { mainButton.Image = value; }
        }

        public double IconWidth
        {
            get { return mainButton.dje_zEE3GMPYAA6VTNSA_ejd; }
            set { mainButton.dje_zEE3GMPYAA6VTNSA_ejd = value; }
        }

        public double IconHeight
        {
            get { return mainButton.dje_zNWR6MG9H9WXGREQ_ejd; }
            set { mainButton.dje_zNWR6MG9H9WXGREQ_ejd = value; }
        }

        public int IconMargin
        {
            get { return mainButton.dje_z4CUQKC3S_ejd; }
            set { mainButton.dje_z4CUQKC3S_ejd = value; }
        }

        public string Text
        {
            get { return mainButton.Text; }
            set { mainButton.Text = value; }
        }

        public int MaxLength
        {
            get { return mainButton.dje_z9MY8W2DZMNJX76Z_ejd; }
            set { mainButton.dje_z9MY8W2DZMNJX76Z_ejd = value; }
        }

        public Orientation LayoutOrientation
        {
            get { return mainButton.dje_zLN7NZLR9_ejd; }
            set { mainButton.dje_zLN7NZLR9_ejd = value; }
        }

        public double IconSpacing
        {
            get { return mainButton.dje_z6WSUR6DR_ejd; }
            set { mainButton.dje_z6WSUR6DR_ejd = value; }
        }

        public bool IsFocusVisible
        {
            get { return isFocusVisible; }
            set
            {
                isFocusVisible = value;
                // Reapplies the normal look immediately, which also replaces any hover look in
                // effect.
                ApplyNormalState();
            }
        }

        public ICommand Command
        {
            get { return mainButton.Command; }
            set { mainButton.Command = value; }
        }

        /// <summary>
        /// Click is raised with this control as the sender, not the inner button; an override that
        /// skips the base call stops Click from firing.
        /// </summary>
        protected virtual void OnPrimaryClick(RoutedEventArgs e)
        {
            Click?.Invoke(this, e);
        }
    }
}
