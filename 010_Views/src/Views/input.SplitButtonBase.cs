using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using Morph.Actions;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.FileSystemAbstraction;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Controls;
using Morph.Wpf.Common.Utils;
using Morph.Controls;

namespace Views
{
    internal abstract class SplitButtonBase : UserControl
    {
        private readonly ActionButton2 mainButton;
        private readonly ToggleButton downArrowButton;
        private readonly Border mainButtonShell;
        private readonly Border downArrowButtonShell;
        private readonly Brush hoverFill;
        private readonly Brush hoverBorder;
        private readonly Brush pressedFill;
        private readonly Brush pressedBorder;
        private readonly Brush defaultFill;
        private readonly Brush highlightBorder;
        private bool isHighlighted;

        protected abstract bool IsDropdownOpen();

        protected abstract void ShowDropdownFor(UIElement target);

        /// <summary>
        /// The brush resources must be resolvable from this control at construction time.
        /// FindResource throws if any of them is missing.
        /// </summary>
        public SplitButtonBase()
        {
            hoverFill = (Brush)FindResource("AccountItemFillBrush");
            hoverBorder = (Brush)FindResource("AccountItemBorderOffBrush");
            pressedFill = (Brush)FindResource("AccountItemHoverBorderBrush");
            pressedBorder = (Brush)FindResource("AccountItemButtonFillBrush");
            defaultFill = (Brush)FindResource("AccountItemButtonDownBrush");
            highlightBorder = (Brush)FindResource("AccountItemButtonBorderOffBrush");

            var innerGrid = new Grid();
            WpfUtil.AddGridColumns(innerGrid, new GridLength(1, GridUnitType.Star), GridLength.Auto);
            Content = innerGrid;

            // create main button
            // ====================
            mainButton = new ActionButton2();
            // The template must be applied before FindName can locate the "Shell" border. Without
            // that call the lookup would find nothing.
            mainButton.ApplyTemplate();
            mainButtonShell = (Border)mainButton.Template.FindName("Shell", mainButton);
            // only the square corners on the right side 
            mainButtonShell.CornerRadius = new CornerRadius(2, 0, 0, 2);
            mainButton.Click += (sender, e) => { OnClicked(e); };
            WpfUtil.AddToGrid(mainButton, innerGrid, 0, 0, 1, 1);

            // The IsPressed property raises no routed event, so a property descriptor is used to
            // follow press and release and swap the shell brushes.
            DependencyPropertyDescriptor.FromProperty(
              ButtonBase.IsPressedProperty, typeof(ButtonBase)).AddValueChanged(mainButton, ButtonBackgroundChanged);

            // create down arrow button
            // ====================
            downArrowButton = new ToggleButton
            {
                Focusable = false,
                Template = (ControlTemplate)FindResource("ScrollableButtonTemplate"),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Stretch
            };
            downArrowButton.Checked += OnRightArrowClicked;

            DependencyPropertyDescriptor.FromProperty(
              ButtonBase.IsPressedProperty, typeof(ButtonBase)).AddValueChanged(downArrowButton, ButtonBackgroundChanged);
            Loaded += (sender, e) => SetPressedTracking(true);
            Unloaded += (sender, e) => SetPressedTracking(false);

            var downArrowShape = new Path
            {
                Data = Geometry.Parse("M2,.5 L7.5,6 L2,11.5"),
                Fill = (Brush)FindResource("WindowForegroundBrush"),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(3)
            };
            downArrowButton.Content = downArrowShape;
            WpfUtil.AddToGrid(downArrowButton, innerGrid, 1, 0, 1, 1);

            // only the square corners on the left side 
            downArrowButton.ApplyTemplate();
            downArrowButtonShell = (Border)downArrowButton.Template.FindName("Shell", downArrowButton);
            downArrowButtonShell.CornerRadius = new CornerRadius(0, 2, 2, 0);
            downArrowButtonShell.BorderThickness = new Thickness(0, 1, 1, 1);
        }

        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            SetButtonBackground(mainButtonShell);
            SetButtonBackground(downArrowButtonShell);
            base.OnMouseEnter(e);
        }

        /// <summary>
        /// While the dropdown is open the hover colours are kept, and the base handler is not
        /// called.
        /// </summary>
        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            if (IsDropdownOpen()) return;
            SetButtonDefaultBackround();
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// F4 opens the dropdown, the same as clicking the arrow, anchored to the main button.
        /// </summary>
        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.F4)
                ShowDropdownFor(mainButton);

            base.OnKeyDown(e);
        }

        private void SetPressedTracking(bool enabled)
        {
            var descriptor = DependencyPropertyDescriptor.FromProperty(ButtonBase.IsPressedProperty, typeof(ButtonBase));
            descriptor.RemoveValueChanged(mainButton, ButtonBackgroundChanged);
            descriptor.RemoveValueChanged(downArrowButton, ButtonBackgroundChanged);
            if (!enabled)
                return;
            descriptor.AddValueChanged(mainButton, ButtonBackgroundChanged);
            descriptor.AddValueChanged(downArrowButton, ButtonBackgroundChanged);
        }

        private void ButtonBackgroundChanged(object sender, EventArgs e)
        {
            var button = (ButtonBase)sender;
            var buttonShell = (button == mainButton) ? mainButtonShell : downArrowButtonShell;
            // reflect mouse down behaviors in the XAML
            if (button.IsPressed)
                SetButtonDownBackground(buttonShell);
            else
                SetButtonBackground(buttonShell);
        }

        /// <summary>
        /// IsChecked is reset at the end so the toggle behaves like a push button. Otherwise
        /// Checked would not fire again on the next click.
        /// </summary>
        private void OnRightArrowClicked(object sender, RoutedEventArgs e)
        {
            SetButtonBackground(mainButtonShell); // reset move away button background
            SetButtonBackground(downArrowButtonShell);
            ShowDropdownFor(mainButton);

            downArrowButton.IsChecked = false;
        }

        private void SetButtonBackground(Border button)
        {
            button.BorderBrush = hoverBorder;
            button.Background = hoverFill;
        }

        private void SetButtonDownBackground(Border button)
        {
            button.BorderBrush = pressedBorder;
            button.Background = pressedFill;
        }

        /// <summary>
        /// The default border is the highlight brush only while IsHighlighted is true, and
        /// transparent otherwise. The fill is the same in both cases.
        /// </summary>
        private void SetButtonDefaultBackround()
        {
            mainButtonShell.BorderBrush = isHighlighted ? highlightBorder : Brushes.Transparent;
            mainButtonShell.Background = defaultFill;
            downArrowButtonShell.BorderBrush = isHighlighted ? highlightBorder : Brushes.Transparent;
            downArrowButtonShell.Background = defaultFill;
        }

        protected void RefreshStyles()
        {
            SetButtonDefaultBackround();
        }

        /// <summary>
        /// Gets or sets the image for the button.
        /// </summary>
        public ImageSource Image
        {
            get => mainButton.Image;
            set => mainButton.Image = value;
        }

        /// <summary>
        /// Gets or sets the image height for the button.
        /// </summary>
        public double ImageHeight
        {
            get => mainButton.ImageHeight;
            set => mainButton.ImageHeight = value;
        }

        /// <summary>
        /// Gets or sets the image width for the button.
        /// </summary>
        public double ImageWidth
        {
            get => mainButton.ImageWidth;
            set => mainButton.ImageWidth = value;
        }

        /// <summary>
        /// Gets or sets the text for the button.
        /// </summary>
        public string Text
        {
            get => mainButton.Text;
            set => mainButton.Text = value;
        }

        public int ColumnCount
        {
            get => mainButton.ColumnCount;
            set => mainButton.ColumnCount = value;
        }

        public int RowCount
        {
            get => mainButton.RowCount;
            set => mainButton.RowCount = value;
        }

        /// <summary>
        /// Gets or sets the orientation of the image and text
        /// for the button. 
        /// </summary>
        public Orientation ButtonOrientation
        {
            get => mainButton.ButtonOrientation;
            set => mainButton.ButtonOrientation = value;
        }

        public double ButtonSpacing
        {
            get => mainButton.ButtonSpacing;
            set => mainButton.ButtonSpacing = value;
        }

        /// <summary>
        /// Gets or sets whether the button is shown highlighted. 
        /// </summary>
        public bool IsHighlighted
        {
            get => isHighlighted;
            // The new state is repainted at once. This also replaces any hover colours that are
            // currently shown.
            set
            {
                isHighlighted = value;
                SetButtonDefaultBackround();
            }
        }

        public System.Windows.Input.ICommand GetCommand()
        {
            return mainButton.Command;
        }

        public void SetCommand(System.Windows.Input.ICommand command)
        {
            mainButton.Command = command;
        }

        public event RoutedEventHandler Clicked;

        protected virtual void OnClicked(RoutedEventArgs e)
        {
            Clicked?.Invoke(this, e);
        }
    }
}
