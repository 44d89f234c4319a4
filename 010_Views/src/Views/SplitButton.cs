/*
 * A two-part button: the left part raises Click and runs Command, and the right arrow part opens a
 * context menu placed below the left part. The control recolours the Border found in each part's
 * template directly, using normal, hover, pressed and active brushes looked up as resources in the
 * constructor. Mouse enter shows the hover look on both parts. Mouse leave and the menu's Closed
 * event restore the normal look, but leave does nothing while the menu is open. Pressed-state
 * changes on either part are watched through a property descriptor and switch that part alone
 * between the pressed and hover looks.
 */
namespace Views
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using Morph.CSContracts.Util;

    internal sealed class SplitButton : UserControl
    {
        /// <summary>
        /// The left, clickable part. Most public properties forward to it.
        /// </summary>
        private IconTextItem button;
        private ToggleButton arrowButton;
        /// <summary>
        /// These are template parts of the two inner buttons. They are fetched once in the
        /// constructor and recoloured directly by the Show/Apply methods.
        /// </summary>
        private Border buttonBorder;
        private Border arrowBorder;
        private ContextMenu menu;
        private Brush hoverBackground;
        private Brush hoverBorder;
        private Brush pressedBackground;
        private Brush pressedBorder;
        private Brush normalBackground;
        private Brush activeBorder;
        /// <summary>
        /// Read by ShowNormal to choose the active border brush over a transparent one.
        /// </summary>
        private bool isActive;

        public SplitButton()
        {
            // FindResource throws if a key is not found, so a missing brush makes construction
            // fail.
            this.hoverBackground = (Brush)this.FindResource(StringTable.Lookup(1419660374));
            this.hoverBorder = (Brush)this.FindResource(StringTable.Lookup(1419660407));
            this.pressedBackground = (Brush)this.FindResource(StringTable.Lookup(1419660300));
            this.pressedBorder = (Brush)this.FindResource(StringTable.Lookup(1419660335));
            this.normalBackground = (Brush)this.FindResource(StringTable.Lookup(1419673253));
            this.activeBorder = (Brush)this.FindResource(StringTable.Lookup(1419673229));

            Grid grid = new Grid();
            // The first column takes the remaining width for the main part. The auto column sizes
            // to the arrow.
            WpfUtil.AddGridColumns(grid, new GridLength[] { new GridLength(1d, GridUnitType.Star), GridLength.Auto });
            this.Content = grid;

            this.button = new IconTextItem();
            // Template parts exist only after ApplyTemplate. Without this call, FindName would
            // return null and the CornerRadius assignment would throw.
            this.button.ApplyTemplate();
            this.buttonBorder = (Border)this.button.Template.FindName(StringTable.Lookup(1419662747), this.button);
            // Only the left corners of the main part and the right corners of the arrow are
            // rounded, so together they form one rounded rectangle.
            this.buttonBorder.CornerRadius = new CornerRadius(2d, 0d, 0d, 2d);
            this.button.Click += this.OnButtonClick;
            WpfUtil.AddToGrid(this.button, grid, 0, 0, 1, 1);
            // IsPressed has no change event of its own, so a value-changed callback on the
            // dependency property is used.
            DependencyPropertyDescriptor.FromProperty(ButtonBase.IsPressedProperty, typeof(ButtonBase)).AddValueChanged(this.button, this.OnPressedChanged);

            this.arrowButton = new ToggleButton
            {
                Focusable = false,
                Template = (ControlTemplate)this.FindResource(StringTable.Lookup(1419664020)),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Stretch
            };
            // The toggle acts only as a trigger. Checking it shows hover and opens the menu, and
            // resetting IsChecked lets the next click check it again.
            this.arrowButton.Checked += (sender, e) =>
            {
                this.ShowHover();
                this.OpenMenu();
                this.arrowButton.IsChecked = false;
            };
            DependencyPropertyDescriptor.FromProperty(ButtonBase.IsPressedProperty, typeof(ButtonBase)).AddValueChanged(this.arrowButton, this.OnPressedChanged);
            // The pressed-state handlers are detached while the control is unloaded and attached
            // again when it is loaded, so the descriptor does not keep the control alive.
            var pressedDescriptor = DependencyPropertyDescriptor.FromProperty(ButtonBase.IsPressedProperty, typeof(ButtonBase));
            this.Unloaded += (sender, e) =>
            {
                pressedDescriptor.RemoveValueChanged(this.button, this.OnPressedChanged);
                pressedDescriptor.RemoveValueChanged(this.arrowButton, this.OnPressedChanged);
            };
            // Removing before adding means the registrations made in the constructor are not
            // doubled on the first load. Each load and unload cycle leaves at most one
            // registration per part.
            this.Loaded += (sender, e) =>
            {
                pressedDescriptor.RemoveValueChanged(this.button, this.OnPressedChanged);
                pressedDescriptor.RemoveValueChanged(this.arrowButton, this.OnPressedChanged);
                pressedDescriptor.AddValueChanged(this.button, this.OnPressedChanged);
                pressedDescriptor.AddValueChanged(this.arrowButton, this.OnPressedChanged);
            };

            // The arrow shape comes from a geometry string in the string table.
            Path arrow = new Path
            {
                Data = Geometry.Parse(StringTable.Lookup(1419671928)),
                Fill = (Brush)this.FindResource(StringTable.Lookup(1419660486)),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(3d)
            };
            this.arrowButton.Content = arrow;
            WpfUtil.AddToGrid(this.arrowButton, grid, 1, 0, 1, 1);

            this.arrowButton.ApplyTemplate();
            // The arrow template uses the same part name as the main button's template.
            this.arrowBorder = (Border)this.arrowButton.Template.FindName(StringTable.Lookup(1419662747), this.arrowButton);
            this.arrowBorder.CornerRadius = new CornerRadius(0d, 2d, 2d, 0d);
            // The left edge has zero thickness so the two borders do not draw a double line where
            // they meet.
            this.arrowBorder.BorderThickness = new Thickness(0d, 1d, 1d, 1d);

            // A menu is present from construction on, until SetMenu clears it, and SetMenu hooks
            // Closed so the normal look comes back when the menu shuts.
            this.SetMenu(new ContextMenu());
        }

        /// <summary>
        /// Raised only from the main part's Click. The arrow part never raises it.
        /// </summary>
        public event RoutedEventHandler Click;

        public ImageSource Image
        {
            get { return this.button.Image; }
            set { this.button.Image = value; }
        }

        public double ImageWidth
        {
            get { return this.button.IconWidth; }
            set { this.button.IconWidth = value; }
        }

        public double ImageHeight
        {
            get { return this.button.IconHeight; }
            set { this.button.IconHeight = value; }
        }

        public int IconPadding
        {
            get { return this.button.LabelSpacing; }
            set { this.button.LabelSpacing = value; }
        }

        public string Caption
        {
            get { return this.button.LabelText; }
            set { this.button.LabelText = value; }
        }

        public int DisplayOrder
        {
            get { return this.button.IconOffset; }
            set { this.button.IconOffset = value; }
        }

        public Orientation Layout
        {
            get { return this.button.Orientation; }
            set { this.button.Orientation = value; }
        }

        public double ArrowSize
        {
            // ArrowSize sets the main part's label font size. The arrow path's size is fixed by
            // its geometry and margin.
            get { return this.button.LabelFontSize; }
            set { this.button.LabelFontSize = value; }
        }

        public bool IsActive
        {
            get
            {
                return this.isActive;
            }
            set
            {
                this.isActive = value;
                // Setting IsActive redraws the normal look at once, replacing any hover look
                // currently shown.
                this.ShowNormal();
            }
        }

        public ICommand Command
        {
            get { return this.button.Command; }
            set { this.button.Command = value; }
        }

        public ContextMenu GetMenu()
        {
            return this.menu;
        }

        /// <summary>
        /// The Closed handler is removed from a menu that is being replaced. A null value clears
        /// the menu.
        /// </summary>
        public void SetMenu(ContextMenu value)
        {
            if (this.menu != null) this.menu.Closed -= this.OnMenuClosed;
            this.menu = value;
            if (this.menu != null) this.menu.Closed += this.OnMenuClosed;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            this.ShowHover();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // While the menu is open the hover look stays, and OnMenuClosed restores the normal
            // look later.
            if (this.menu != null && this.menu.IsOpen)
                return;

            this.ShowNormal();
            base.OnMouseLeave(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // F4 opens the menu and still passes the key on to the base handler.
            if (e.Key == Key.F4)
                this.OpenMenu();

            base.OnKeyDown(e);
        }

        protected void RaiseClick(RoutedEventArgs e)
        {
            this.Click?.Invoke(this, e);
        }

        private void OnPressedChanged(object sender, EventArgs e)
        {
            ButtonBase source = (ButtonBase)sender;
            // Any sender other than the main part is treated as the arrow part.
            Border border = source == this.button ? this.buttonBorder : this.arrowBorder;

            if (source.IsPressed)
            {
                this.ApplyPressed(border);
                return;
            }

            // On release, only that part returns to the hover look, not to the normal look.
            this.ApplyHover(border);
        }

        private void ShowHover()
        {
            this.ApplyHover(this.buttonBorder);
            this.ApplyHover(this.arrowBorder);
        }

        private void ApplyHover(Border border)
        {
            border.BorderBrush = this.hoverBorder;
            border.Background = this.hoverBackground;
        }

        private void ApplyPressed(Border border)
        {
            border.BorderBrush = this.pressedBorder;
            border.Background = this.pressedBackground;
        }

        private void ShowNormal()
        {
            // Both parts share the normal background. The border is the active brush when IsActive
            // is true and transparent otherwise.
            this.buttonBorder.BorderBrush = this.isActive ? this.activeBorder : Brushes.Transparent;
            this.buttonBorder.Background = this.normalBackground;
            this.arrowBorder.BorderBrush = this.isActive ? this.activeBorder : Brushes.Transparent;
            this.arrowBorder.Background = this.normalBackground;
        }

        private void OpenMenu()
        {
            // Does nothing when there is no menu or it is already open. The menu anchors below the
            // main part, not below the arrow.
            if (this.menu != null && !this.menu.IsOpen)
            {
                this.menu.PlacementTarget = this.button;
                this.menu.Placement = PlacementMode.Bottom;
                this.menu.IsOpen = true;
            }
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            this.RaiseClick(e);
        }

        private void OnMenuClosed(object sender, RoutedEventArgs e)
        {
            // The normal look is restored even if the pointer is still over the control. It stays
            // until the next mouse enter.
            this.ShowNormal();
        }
    }
}
