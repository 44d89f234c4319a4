/*
 * Builds a toggle button whose content is an icon and a text label, docked side by side or
 * stacked, with an arrow indicator in a right-hand auto-width column. The constructor assembles
 * this visual tree once and keeps each part in a readonly field. The public properties and Get/Set
 * pairs then write straight through to those parts, not to dependency properties. Subclasses
 * supply behaviour through the two abstract hooks, which run when the check state changes. Set
 * Orientation before ImageMargin and LabelMargin, because each margin setter reads the current
 * orientation only when it is assigned.
 */
using Morph.Wpf.Common.Utils;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace App.Controls
{
    /// <summary>
    /// Abstract, so every subclass must implement OnCheckedHook and OnUncheckedHook.
    /// </summary>
    internal abstract class ItemToggleButton : ToggleButton
    {
        public ItemToggleButton()
        {
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            VerticalContentAlignment = VerticalAlignment.Stretch;

            // Template and focus style are set as local values, so they take precedence over any
            // style applied to the button. FindResource throws if either key is not found in
            // reachable resources.
            Template = (ControlTemplate) FindResource(KnownResources.ItemToggleButton_TemplateKey);
            FocusVisualStyle = (Style) FindResource(KnownResources.ItemToggleButton_FocusVisualStyleKey);

            // Fill with DownOnly lets a large source shrink to the icon size but never enlarges a
            // small one.
            _Image = new Image
            {
                Stretch = Stretch.Fill,
                StretchDirection = StretchDirection.DownOnly
            };
            RenderOptions.SetBitmapScalingMode(_Image, BitmapScalingMode.HighQuality);

            label 
                = ControlFactory.Create
                (
                    string.Empty,
                    null,
                    HorizontalAlignment.Stretch,
                    VerticalAlignment.Center,
                    true, false, false,
                    null, null
                );

            // The arrow starts with the unchecked shape and changes only through
            // SetIndicatorChecked.
            _Arrow = new Path { Data = MyUnchecked.Value };
            _Arrow.Fill = (Brush) FindResource(KnownResources.ItemToggleButton_ArrowFillKey);
            _Arrow.VerticalAlignment = VerticalAlignment.Center;
            _Arrow.HorizontalAlignment = HorizontalAlignment.Center;

            // Uses the public setter so that _ImageArrowMargin and the arrow's margin of (2,0,5,0)
            // start in sync.
            SetIndicatorMargin(5);

            // The image is added before the label. The Orientation setter later docks them
            // Left/Right or Top/Bottom inside this panel.
            _Grid = ControlFactory.Create(true, null, null);
            _Grid.Children.Add(_Image);
            _Grid.Children.Add(label);

            // Column 0 is star-sized for the icon and label, and column 1 is auto-sized for the
            // arrow. The arrow keeps its natural width at the right edge, and the dock panel fills
            // the rest.
            Grid content = new();
            WpfUtil.AddGridColumns
            (
                content,
                new[]
                {
                    new GridLength(1, GridUnitType.Star),
                    GridLength.Auto
                }
            );
            WpfUtil.AddToGrid(_Grid, content, 0, 0, 1, 1);
            WpfUtil.AddToGrid(_Arrow, content, 1, 0, 1, 1);

            Content = content;

            // Subscribed so the icon, label and arrow dim together whenever the effective enabled
            // state changes.
            IsEnabledChanged += ItemToggleButton_IsEnabledChanged;
        }

        public abstract void OnCheckedHook();
        public abstract void OnUncheckedHook();

        /// <summary>
        /// Unchecks the button unless the mouse is over this element or a child of it, such as the
        /// icon or the label.
        /// </summary>
        protected void ClearCheckedIfNotHovered()
        {
            // The check is cleared when the pointer is over nothing, over an unrelated element, or
            // over a non-Visual content element. It stays only when DirectlyOver is the button
            // itself or one of its visual descendants.
            if (this != Mouse.DirectlyOver && !(Mouse.DirectlyOver is System.Windows.Media.Visual over && this.IsAncestorOf(over)))
            {
                IsChecked = false;
            }
        }

        private void ItemToggleButton_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When disabled, the icon is drawn at 30% opacity, and the arrow copies that value so
            // both fade alike.
            _Image.Opacity = IsEnabled ? 1.0 : 0.3;
            label.Foreground =
                IsEnabled
                ? (Brush)FindResource(KnownResources.ItemToggleButton_Text_TextBrushKey)
                : (Brush)FindResource(KnownResources.ItemToggleButton_Text_TextDisabledBrushKey);
            _Arrow.Opacity = _Image.Opacity;
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            // The hook runs before base.OnChecked raises Checked, so Checked subscribers already
            // see whatever the subclass changed.
            OnCheckedHook();
            base.OnChecked(e);
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            // Same order as OnChecked: the subclass hook first, then the Unchecked event.
            OnUncheckedHook();
            base.OnUnchecked(e);
        }

        public ImageSource Image
        {
            get { return _Image.Source; }
            set { _Image.Source = value; }
        }

        public double IconWidth
        {
            get { return _Image.Width; }
            set { _Image.Width = value; }
        }

        public double IconHeight
        {
            get { return _Image.Height; }
            set { _Image.Height = value; }
        }

        public string Text
        {
            get { return label.Text; }
            set { label.Text = value; }
        }


        public int ImageMargin
        {
            get { return _ImageMargin; }
            set
            {
                _ImageMargin = value;
                // Example: ImageMargin = 6 gives (6,0,0,0) when horizontal and (0,6,0,0) when
                // vertical. Changing Orientation later does not recompute it.
                _Image.Margin = Orientation == Orientation.Horizontal ? new Thickness(_ImageMargin, 0, 0, 0) : new Thickness(0, _ImageMargin, 0, 0);
            }
        }

        public int LabelMargin
        {
            get { return _TextMargin; }
            set
            {
                _TextMargin = value;
                // Example: LabelMargin = 4 gives (4,2,4,2) horizontally and (2,4,2,0) vertically,
                // fixed at the time of assignment.
                label.Margin = Orientation == Orientation.Horizontal ? new Thickness(_TextMargin, 2, _TextMargin, 2) : new Thickness(2, _TextMargin, 2, 0);
            }
        }

        public int GetIndicatorMargin()
        {
            return _ImageArrowMargin;
        }

        public void SetIndicatorMargin(int value)
        {
            _ImageArrowMargin = value;
            _Arrow.Margin = new Thickness(2, 0, _ImageArrowMargin, 0);
        }

        public Brush GetIndicatorBrush()
        {
            return _Arrow.Fill;
        }

        public void SetIndicatorBrush(Brush value)
        {
            _Arrow.Fill = value;
        }

        public void SetIndicatorChecked(bool value)
        {
            // Only swaps between the two cached geometries. The button's IsChecked is not touched,
            // so callers keep the indicator in step themselves.
            _Arrow.Data = value ? MyChecked.Value : MyUnchecked.Value;
        }

        /// <summary>
        /// Hides Control.FontSize and affects only the label. Code holding the button as a Control
        /// sets the control's own FontSize instead.
        /// </summary>
        public new double FontSize
        {
            get { return label.FontSize; }
            set { label.FontSize = value; }
        }

        public bool IsTextWrapping()
        {
            return label.TextWrapping == System.Windows.TextWrapping.Wrap;
        }

        public void SetTextWrapping(bool value)
        {
            label.TextWrapping = value ? System.Windows.TextWrapping.Wrap : System.Windows.TextWrapping.NoWrap;
        }

        public bool IsTextTrimming()
        {
            return label.TextTrimming == System.Windows.TextTrimming.CharacterEllipsis;
        }

        public void SetTextTrimming(bool value)
        {
            label.TextTrimming = value ? System.Windows.TextTrimming.CharacterEllipsis : System.Windows.TextTrimming.None;
        }

        /// <summary>
        /// Until this is assigned, _Orientation holds its default, Horizontal, and no dock sides
        /// have been set. Margins already applied keep the orientation that was current when they
        /// were set.
        /// </summary>
        public Orientation Orientation
        {
            get { return _Orientation; }
            set
            {
                _Orientation = value;
                if (_Orientation == Orientation.Horizontal)
                {
                    DockPanel.SetDock(_Image, Dock.Left);
                    DockPanel.SetDock(label, Dock.Right);
                    label.TextAlignment = TextAlignment.Left;
                }
                else
                {
                    DockPanel.SetDock(_Image, Dock.Top);
                    DockPanel.SetDock(label, Dock.Bottom);
                    label.TextAlignment = TextAlignment.Center;
                }
            }
        }

        public void AddCheckingHandler(CancelEventHandler handler)
        {
            // Each call appends to the multicast list, so adding the same handler twice makes it
            // run twice. Remove drops its last occurrence.
            _onChecking = (CancelEventHandler)Delegate.Combine(_onChecking, handler);
        }

        public void RemoveCheckingHandler(CancelEventHandler handler)
        {
            _onChecking = (CancelEventHandler)Delegate.Remove(_onChecking, handler);
        }

        protected virtual void OnChecking(CancelEventArgs args)
        {
            // Every handler receives the same args object, so a later handler sees Cancel as an
            // earlier one left it.
            CancelEventHandler handler = _onChecking;
            handler?.Invoke(this, args);
        }


        /// <summary>
        /// Parsed once on first use and shared by every instance.
        /// </summary>
        private static Lazy<Geometry> MyUnchecked = new(() => Geometry.Parse("M 3,0 L 10,8 3,16 M 10,16 L 17,8 10,0"));
        private static Lazy<Geometry> MyChecked = new(() => Geometry.Parse("M 0,3 L 8,10 16,3 M 16,10 L 8,17 0,10"));

        private readonly Image _Image;
        /// <summary>
        /// Protected so subclasses can reach the label directly. Text, FontSize and the wrapping
        /// and trimming members all act on it.
        /// </summary>
        protected readonly TextBlock label;
        private readonly Path _Arrow;
        private readonly DockPanel _Grid;
        private int _ImageMargin;
        private int _TextMargin;
        private int _ImageArrowMargin;
        private Orientation _Orientation;
        private CancelEventHandler _onChecking;
    }
}
