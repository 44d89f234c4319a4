using Morph.Wpf.Common.Utils;
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
namespace App
{
    internal abstract class IconToggleButton : ToggleButton
    {

        private readonly Image image;

        protected readonly TextBlock caption;

        private readonly Path glyph;

        private readonly DockPanel dockPanel;

        private int iconSpacing;

        private int captionSpacing;

        private int glyphSpacing;

        private Orientation orientation;

        private CancelEventHandler cancelled;

        public abstract void OnCheckedCore();
        public abstract void OnUncheckedCore();


        public IconToggleButton()
        {
            this.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            this.VerticalContentAlignment = VerticalAlignment.Stretch;
            // FindResource throws if a key is not found, so these resources must be reachable from
            // the control when it is constructed.
            this.Template = (ControlTemplate)base.FindResource(ResourceText.aqa(1453150946));
            this.FocusVisualStyle = (Style)base.FindResource(ResourceText.aqa(1453150893));
            this.image = new Image
            {
                Stretch = Stretch.Fill,
                StretchDirection = StretchDirection.DownOnly
            };
            this.caption = Morph.Util.ControlFactories.CreateTextBlock("", null, HorizontalAlignment.Stretch, VerticalAlignment.Center, true);
            this.glyph = new System.Windows.Shapes.Path
            {
                Data = IconToggleButton.uncheckedGeometry.Value,
                Fill = (Brush)base.FindResource(ResourceText.aqa(1453151072)),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            // Sets the glyph margin before the glyph is placed in the grid; later calls to
            // SetGlyphSpacing replace it.
            this.SetGlyphSpacing(5);
            this.dockPanel = ControlFactory.CreateDockPanel(true, null, null);
            this.dockPanel.Children.Add(this.image);
            this.dockPanel.Children.Add(this.caption);
            Grid grid = new Grid();
            // Column 0 takes all remaining width for the icon and caption, and column 1 is sized
            // to the check glyph.
            WpfUtil.AddGridColumns(grid, new GridLength[]
            {
                new GridLength(1.0, GridUnitType.Star),
                GridLength.Auto
            });
            WpfUtil.AddToGrid(this.dockPanel, grid, 0, 0, 1, 1);
            WpfUtil.AddToGrid(this.glyph, grid, 1, 0, 1, 1);
            this.Content = grid;
            this.IsEnabledChanged += new DependencyPropertyChangedEventHandler(this.OnIsEnabledChanged);
        }

        /// <summary>
        /// Both geometries are parsed once on first use and shared by every instance.
        /// </summary>
        private static Lazy<Geometry> uncheckedGeometry = new Lazy<Geometry>(() => Geometry.Parse(ResourceText.aqa(1453151174)));

        private static Lazy<Geometry> checkedGeometry = new Lazy<Geometry>(() => Geometry.Parse(ResourceText.aqa(1453151420)));

        protected void UncheckIfNotMouseOver()
        {
            // The pointer over the control or a child such as the caption or glyph counts as over
            // the button, so the click's own toggle unchecks it.
            if (this != Mouse.DirectlyOver && !(Mouse.DirectlyOver is System.Windows.Media.Visual over && this.IsAncestorOf(over)))
            {
                this.IsChecked = new bool?(false);
            }
        }

        private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The glyph copies the image opacity, so both dim to 0.3 together when the button is
            // disabled.
            this.image.Opacity = (this.IsEnabled ? 1.0 : 0.3);
            this.caption.Foreground = (this.IsEnabled ? (Brush)base.FindResource(ResourceText.aqa(1453153836)) : (Brush)base.FindResource(ResourceText.aqa(1453151089)));
            this.glyph.Opacity = this.image.Opacity;
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            // The subclass hook runs before base.OnChecked, so it has already acted by the time
            // Checked handlers are raised.
            this.OnCheckedCore();
            base.OnChecked(e);
        }
        protected override void OnUnchecked(RoutedEventArgs e)
        {
            // As in OnChecked, the subclass hook runs before the Unchecked event is raised.
            this.OnUncheckedCore();
            base.OnUnchecked(e);
        }
        public ImageSource Image
        {
            get
            {
                return this.image.Source;
            }
            set
            {
                this.image.Source = value;
            }
        }
        public double IconWidth
        {
            get
            {
                return this.image.Width;
            }
            set
            {
                this.image.Width = value;
            }
        }
        public double IconHeight
        {
            get
            {
                return this.image.Height;
            }
            set
            {
                this.image.Height = value;
            }
        }
        public string CaptionText
        {
            get
            {
                return this.caption.Text;
            }
            set
            {          
                this.caption.Text = value;
            }
        }
        public int IconSpacing
        {
            get
            {
                return this.iconSpacing;
            }
            set
            {
                this.iconSpacing = value;
                // The margin is computed from the orientation at the time of setting;
                // SetOrientation does not recompute it, so set the orientation before the spacing.
                this.image.Margin = ((this.GetOrientation() == Orientation.Horizontal) ? new Thickness(this.iconSpacing, 0.0, 0.0, 0.0) : new Thickness(0.0, this.iconSpacing, 0.0, 0.0));
            }
        }
        public int CaptionSpacing
        {
            get
            {
                return this.captionSpacing;
            }
            set
            {
                this.captionSpacing = value;
                // Horizontal puts the spacing on both sides with 2 above and below; vertical puts
                // it only on top with 2 on the sides. For example, spacing 4 horizontal gives
                // margin (4, 2, 4, 2).
                this.caption.Margin = ((this.GetOrientation() == Orientation.Horizontal) ? new Thickness(this.captionSpacing, 2.0, this.captionSpacing, 2.0) : new Thickness(2.0, this.captionSpacing, 2.0, 0.0));
            }
        }
        public int GlyphSpacing()
        {
            return this.glyphSpacing;
        }
        public void SetGlyphSpacing(int e)
        {
            this.glyphSpacing = e;
            // The spacing applies only to the right side; the left side is always 2. For example,
            // the constructor's value 5 gives margin (2, 0, 5, 0).
            this.glyph.Margin = new Thickness(2.0, 0.0, this.glyphSpacing, 0.0);
        }
        public Brush GetGlyphFill()
        {
            return this.glyph.Fill;
        }
        public void SetGlyphFill(Brush e)
        {
            this.glyph.Fill = e;
        }
        public void SetGlyphChecked(bool e)
        {
            // The glyph is changed only through this call, never by the checked state itself.
            this.glyph.Data = (e ? IconToggleButton.checkedGeometry.Value : IconToggleButton.uncheckedGeometry.Value);
        }
        public double CaptionFontSize
        {
            get
            {
                return this.caption.FontSize;
            }
            set
            {
                this.caption.FontSize = value;
            }
        }
        public bool IsCaptionWrapped()
        {
            return this.caption.TextWrapping == TextWrapping.Wrap;
        }
        public void SetCaptionWrap(bool e)
        {
            this.caption.TextWrapping = ((e ? TextWrapping.Wrap : TextWrapping.NoWrap));
        }
        public bool IsCaptionTrimmed()
        {
            return this.caption.TextTrimming == TextTrimming.CharacterEllipsis;
        }
        public void SetCaptionTrim(bool e)
        {
            this.caption.TextTrimming = ((e ? TextTrimming.CharacterEllipsis : TextTrimming.None));
        }
        public Orientation GetOrientation()
        {
            return this.orientation;
        }
        public void SetOrientation(Orientation e)
        {
            this.orientation = e;
            // Horizontal places the icon left of a left-aligned caption; any other value stacks
            // the icon above a centred caption.
            if (this.orientation == Orientation.Horizontal)
            {
                DockPanel.SetDock(this.image, Dock.Left);
                DockPanel.SetDock(this.caption, Dock.Right);
                this.caption.TextAlignment = TextAlignment.Left;
                return;
            }
            DockPanel.SetDock(this.image, Dock.Top);
            DockPanel.SetDock(this.caption, Dock.Bottom);
            this.caption.TextAlignment = TextAlignment.Center;
        }
        public void AddCancelled(CancelEventHandler handler)
        {
            // Lock-free add: the combined delegate is stored only if the field still holds the
            // value it was built from, otherwise the loop retries against the newer list, so
            // concurrent adds are not lost.
            CancelEventHandler current = this.cancelled;
            CancelEventHandler cancelEventHandler;
            do
            {
                cancelEventHandler = current;
                CancelEventHandler value = (CancelEventHandler)Delegate.Combine(cancelEventHandler, handler);
                current = Interlocked.CompareExchange<CancelEventHandler>(ref this.cancelled, value, cancelEventHandler);
            }
            while (current != cancelEventHandler);
        }
        public void RemoveCancelled(CancelEventHandler handler)
        {
            // Same compare-and-swap loop as AddCancelled; removing a handler that was never added
            // leaves the list unchanged and the loop ends after one pass.
            CancelEventHandler current = this.cancelled;
            CancelEventHandler cancelEventHandler;
            do
            {
                cancelEventHandler = current;
                CancelEventHandler value = (CancelEventHandler)Delegate.Remove(cancelEventHandler, handler);
                current = Interlocked.CompareExchange<CancelEventHandler>(ref this.cancelled, value, cancelEventHandler);
            }
            while (current != cancelEventHandler);
        }
        protected virtual void OnCancelled(CancelEventArgs e)
        {
            // Copy to a local first so a handler removed on another thread between the null check
            // and the call cannot leave a null delegate to invoke.
            CancelEventHandler cancelEventHandler = this.cancelled;
            if (cancelEventHandler == null)
            {
                return;
            }
            cancelEventHandler(this, e);
        }
    }
}
