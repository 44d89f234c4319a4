namespace Views
{
    /// <summary>
    /// A custom styled toggle button with an image, a text and an arrow.
    /// </summary>
    internal abstract class ImageToggleButton
    :
        System.Windows.Controls.Primitives.ToggleButton
    {
        private readonly System.Windows.Controls.Image image;
        protected readonly System.Windows.Controls.TextBlock labelText;
        private readonly System.Windows.Shapes.Path rightArrow;
        private readonly System.Windows.Controls.DockPanel dockPanel;
        private int imageMargin;
        private int textMargin;
        private int rightArrowMargin;
        private System.Windows.Controls.Orientation orientation;


        public abstract void HandleChecked();

        public abstract void HandleUnchecked();


        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public ImageToggleButton()
        {
            this.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
            this.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;

            // FindResource throws if the key is missing, so the template and focus style must be
            // reachable from the constructor.
            this.Template = (System.Windows.Controls.ControlTemplate)this.FindResource(ResourceStrings.ResolveString(548539475));
            this.FocusVisualStyle = (System.Windows.Style)this.FindResource(ResourceStrings.ResolveString(548539514));

            this.image = new System.Windows.Controls.Image();
            this.image.Stretch = System.Windows.Media.Stretch.Fill;
            // DownOnly with Fill lets a large image shrink to the set width and height but never
            // enlarges a small one.
            this.image.StretchDirection = System.Windows.Controls.StretchDirection.DownOnly;
            System.Windows.Media.RenderOptions.SetBitmapScalingMode(this.image, System.Windows.Media.BitmapScalingMode.HighQuality);

            // Label starts empty; Text, wrapping and trimming are set later through the properties
            // below.
            this.labelText = global::ControlFactory.CreateTextBlock(string.Empty, null, System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Center, true, false, false, null, null);

            this.rightArrow = new System.Windows.Shapes.Path()
            {
                Data = RightArrow.Value,
                Fill = (System.Windows.Media.Brush)this.FindResource(ResourceStrings.ResolveString(548576207)), 
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
            };
            // Called here so the arrow has its margin even if SetIconMargin is never called by a
            // caller.
            SetIconMargin(5);

            this.dockPanel = global::ControlFactory.CreateDockPanel(true, null, null);

            // Docking is set only by LayoutOrientation; until it is assigned the default
            // orientation's docking is not applied.
            this.dockPanel.Children.Add(this.image);
            this.dockPanel.Children.Add(this.labelText);

            var grid = new System.Windows.Controls.Grid();
            // Star column takes the image and text, auto column keeps the arrow at its natural
            // width on the right.
            Morph.Wpf.Common.Utils.WpfUtil.AddGridColumns(grid, new System.Windows.GridLength[] { new System.Windows.GridLength(1, System.Windows.GridUnitType.Star), System.Windows.GridLength.Auto });
            Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(this.dockPanel, grid, 0, 0, 1, 1);
            Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(this.rightArrow, grid, 1, 0, 1, 1);

            this.Content = grid;

            // Only later changes are handled; a button created disabled keeps full opacity and the
            // constructor's text colour until IsEnabled changes again.
            this.IsEnabledChanged += OnIsEnabledChanged;
        }


        /// <summary>
        /// Arrow geometries are parsed once, on first use, and shared by every button.
        /// </summary>
        private static readonly System.Lazy<System.Windows.Media.Geometry> RightArrow = new System.Lazy<System.Windows.Media.Geometry>(
            () => System.Windows.Media.Geometry.Parse(ResourceStrings.ResolveString(548664131))
        );

        private static readonly System.Lazy<System.Windows.Media.Geometry> BottomArrow = new System.Lazy<System.Windows.Media.Geometry>(
            () => System.Windows.Media.Geometry.Parse(ResourceStrings.ResolveString(548577104))
        );


        /// <summary>
        /// Unchecks unless the pointer is over this button or its content, so a press that ends elsewhere
        /// does not stay open.
        /// </summary>
        protected void ResetCheckedIfNotHovered()
        {
            if (this != System.Windows.Input.Mouse.DirectlyOver && !(System.Windows.Input.Mouse.DirectlyOver is System.Windows.Media.Visual over && this.IsAncestorOf(over)))
            {
                this.IsChecked = false;
            }
        }


        private void OnIsEnabledChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Disabled state dims image and arrow to 0.3 opacity and swaps the text brush.
            this.image.Opacity = this.IsEnabled ? 1.0 : 0.3;
            this.labelText.Foreground = this.IsEnabled ? (System.Windows.Media.Brush)this.FindResource(ResourceStrings.ResolveString(548664223)) : (System.Windows.Media.Brush)this.FindResource(ResourceStrings.ResolveString(548637001));
            this.rightArrow.Opacity = this.image.Opacity;
        }



        /// <summary>
        /// Subclass handler runs before the base raises Checked, so Checked listeners see its
        /// effects.
        /// </summary>
        protected override void OnChecked(System.Windows.RoutedEventArgs e)
        {
            HandleChecked();
            base.OnChecked(e);
        }


        protected override void OnUnchecked(System.Windows.RoutedEventArgs e)
        {
            HandleUnchecked();
            base.OnUnchecked(e);
        }
        


        /// <summary>
        /// The image displayed on the left.
        /// </summary>
        public System.Windows.Media.ImageSource Image
        {
            get { return this.image.Source; }
            set { this.image.Source = value; }
        }
        /// <summary>
        /// Gets or sets the image size.
        /// </summary>


        public double ImageWidth
        {
            get { return this.image.Width; }
            set { this.image.Width = value; }
        }
        /// <summary>
        /// Gets or sets the image size.
        /// </summary>


        public double ImageHeight
        {
            get { return this.image.Height; }
            set { this.image.Height = value; }
        }
        /// <summary>
        /// The text of the button.
        /// </summary>


        public string Text
        {
            get { return this.labelText.Text; }
            set { this.labelText.Text = value; }
        }
        /// <summary>
        /// Gets or sets the image margin.
        /// </summary>


        public int ImageMargin
        {
            // Only the leading edge gets the margin: left when horizontal, top when vertical. Set
            // LayoutOrientation first, since the margin is not recomputed when orientation
            // changes.
            get { return this.imageMargin; }
            set
            {
                this.imageMargin = value;
                this.image.Margin = this.LayoutOrientation == System.Windows.Controls.Orientation.Horizontal ? new System.Windows.Thickness(this.imageMargin, 0, 0, 0) : new System.Windows.Thickness(0, this.imageMargin, 0, 0);
            }
        }
        /// <summary>
        /// Gets or sets the text margin.
        /// </summary>


        public int TextMargin
        {
            get { return this.textMargin; }
            set
            {
                this.textMargin = value;
                // Horizontal: margin on both sides plus 2 above and below, e.g. 4 gives (4,2,4,2).
                // Vertical: 2 left and right and the margin on top only.
                this.labelText.Margin = this.LayoutOrientation == System.Windows.Controls.Orientation.Horizontal ? new System.Windows.Thickness(this.textMargin, 2, this.textMargin, 2) : new System.Windows.Thickness(2, this.textMargin, 2, 0);
            }
        }
        /// <summary>
        /// Gets the right arrow margin.
        /// </summary>


        public int GetIconMargin()
        {
            return this.rightArrowMargin;
        }
        /// <summary>
        /// Sets the right arrow margin.
        /// </summary>


        public void SetIconMargin(int value)
        {
            this.rightArrowMargin = value;
            // Arrow keeps a fixed 2 gap on its left; the value sets only the right edge.
            this.rightArrow.Margin = new System.Windows.Thickness(2, 0, this.rightArrowMargin, 0);
        }
        /// <summary>
        /// Gets the right arrow color.
        /// </summary>


        public System.Windows.Media.Brush GetIconFill()
        {
            return this.rightArrow.Fill;
        }
        /// <summary>
        /// Sets the right arrow color.
        /// </summary>


        public void SetIconFill(System.Windows.Media.Brush value)
        {
            this.rightArrow.Fill = value;
        }
        /// <summary>
        /// Shows the right or the bottom arrow.
        /// </summary>
        /// <param name="show">Whether the bottom arrow is shown.</param>


        public void SetIconChecked(bool show)
        {
            // True shows the bottom arrow (expanded), false the right arrow.
            if (show)
                this.rightArrow.Data = BottomArrow.Value;
            else
                this.rightArrow.Data = RightArrow.Value;
        }
        /// <summary>
        /// Gets or sets the size of the font.
        /// </summary>


        public double TextFontSize
        {
            get { return this.labelText.FontSize; }
            set { this.labelText.FontSize = value; }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is wrapping text.
        /// </summary>


        public bool IsTextWrapped()
        {
            return this.labelText.TextWrapping == System.Windows.TextWrapping.Wrap;
        }
        /// <summary>
        /// Sets a value indicating whether this instance is wrapping text.
        /// </summary>


        public void SetTextWrapped(bool value)
        {
            this.labelText.TextWrapping = value ? System.Windows.TextWrapping.Wrap : System.Windows.TextWrapping.NoWrap;
        }
        /// <summary>
        /// Gets a value indicating whether text is being trimmed.
        /// </summary>


        public bool IsTextTrimmed()
        {
            return this.labelText.TextTrimming == System.Windows.TextTrimming.CharacterEllipsis;
        }
        /// <summary>
        /// Sets a value indicating whether text is being trimmed.
        /// </summary>


        public void SetTextTrimmed(bool value)
        {
            this.labelText.TextTrimming = value ? System.Windows.TextTrimming.CharacterEllipsis : System.Windows.TextTrimming.None;
        }
        /// <summary>
        /// Gets or sets the orientation.
        /// </summary>


        public System.Windows.Controls.Orientation LayoutOrientation
        {
            get { return this.orientation; }
            set 
            {
                this.orientation = value;
                
                // Horizontal puts image left and text right, left aligned; vertical stacks image
                // over centred text.
                if (this.orientation == System.Windows.Controls.Orientation.Horizontal)
                {
                    System.Windows.Controls.DockPanel.SetDock(this.image, System.Windows.Controls.Dock.Left);
                    System.Windows.Controls.DockPanel.SetDock(this.labelText, System.Windows.Controls.Dock.Right);
                    this.labelText.TextAlignment = System.Windows.TextAlignment.Left;
                }
                else
                {
                    System.Windows.Controls.DockPanel.SetDock(this.image, System.Windows.Controls.Dock.Top);
                    System.Windows.Controls.DockPanel.SetDock(this.labelText, System.Windows.Controls.Dock.Bottom);
                    this.labelText.TextAlignment = System.Windows.TextAlignment.Center;
                }
            }
        }


        public event System.ComponentModel.CancelEventHandler Cancelling;


        /// <summary>
        /// Handlers may set Cancel on the shared args; the caller reads it after this returns.
        /// </summary>
        protected virtual void OnCancelRequested(System.ComponentModel.CancelEventArgs e)
        {
            this.Cancelling?.Invoke(this, e);
        }
    }
}
