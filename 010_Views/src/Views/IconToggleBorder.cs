/*
 * A focusable border that toggles between an expanded and a collapsed state, either on a mouse
 * button release or on Enter or Space while it has keyboard focus. Every change goes through
 * SetExpanded, which swaps the drawn geometry, switches to the matching tooltip and raises
 * Expanded or Collapsed. Subclasses supply the two geometries. A hover brush replaces the
 * background while the pointer is over the border and is undone when it leaves.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using Morph.CSContracts.Util;
using static Morph.Global;
#pragma warning disable CS1591

namespace Views
{
    internal abstract class IconToggleBorder : System.Windows.Controls.Border
    {
        protected Geometry CollapsedIcon;

        protected Geometry ExpandedIcon;

        /// <summary>The icon shown while expanded, under the name the sort arrow sets (its current direction).</summary>
        protected Geometry Icon { get => ExpandedIcon; set => ExpandedIcon = value; }

        /// <summary>The icon shown while collapsed, under the name the sort arrow sets (the opposite direction).</summary>
        protected Geometry Icon2 { get => CollapsedIcon; set => CollapsedIcon = value; }
        
        private System.Windows.Shapes.Path iconPath;

        private bool expanded;
        
        private string collapsedToolTip;
        
        private string expandedToolTip;
        
        /// <summary>
        /// Holds the background saved on mouse enter, so that mouse leave can put back whatever
        /// background was set before hovering.
        /// </summary>
        private Brush previousBackground;
        
        public IconToggleBorder()
        {
            this.collapsedToolTip = string.Empty;
            this.expandedToolTip = string.Empty;

            this.iconPath = new Path() { Margin = new Thickness(2), Fill = (Brush)FindResource(Styles.IconBrushKey), VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
            this.Child = this.iconPath;

            this.Background = (Brush)FindResource(Styles.TransparentBrushKey);

            this.BorderThickness = new Thickness(0);
            this.Focusable = true;
            this.FocusVisualStyle = (Style)FindResource(Styles.ThinDotFocusVisualStyleKey);

            // The state starts expanded without drawing anything: iconPath has no data until
            // UpdateIcon runs or the state flips, so a subclass has to call UpdateIcon after
            // setting its geometries.
            this.expanded = true;
        }
        
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Only Enter or Space while this border itself has keyboard focus toggles the state.
            // Marking the event handled stops it from going on as an ordinary key press.
            if (e.Key.IsOneOf(Key.Enter, Key.Space) && this.IsKeyboardFocused) {
                this.SetExpanded(!this.IsExpanded);
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }
        
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Taking focus on press lets the keyboard and the focus visual follow a click.
            this.Focus();
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            this.SetExpanded(!this.IsExpanded);
            base.OnMouseUp(e);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            this.previousBackground = this.Background;
            this.Background = (Brush)FindResource(Styles.BorderLineHoverBrushKey);
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            this.Background = this.previousBackground;
            base.OnMouseLeave(e);
        }
        
        protected void UpdateIcon()
        {
            this.iconPath.Data = this.expanded ? this.ExpandedIcon : this.CollapsedIcon;
        }

        /// <summary>Whether the border shows its expanded state; setting it goes through SetExpanded.</summary>
        public bool IsExpanded
        {
            get { return this.expanded; }
            set { this.SetExpanded(value); }
        }

        public bool GetIsExpanded()
        {
            return this.IsExpanded;
        }

        public void SetIsExpanded(bool value)
        {
            this.SetExpanded(value);
        }

        public void SetExpanded(bool b)
        {
            // Setting the current state again returns at once, so no event fires and the tooltip
            // stays as it is. For example, IsExpanded = true on a fresh border does nothing.
            if(this.expanded == b)
                return;
            this.expanded = b;
            this.UpdateIcon();
            if(this.expanded) {
                // An empty tooltip string becomes null so that no tooltip popup is shown instead
                // of an empty one.
                this.ToolTip = string.IsNullOrEmpty(this.expandedToolTip) ? null : this.expandedToolTip;
                this.OnExpanded();
            } else {
                this.ToolTip = string.IsNullOrEmpty(this.collapsedToolTip) ? null : this.collapsedToolTip;
                this.OnCollapsed();
            }
        }
        
        public string CollapsedToolTip
        {
            get {
                return this.collapsedToolTip;
            }
            set {
                this.collapsedToolTip = value;
                // The new text is applied at once only while it belongs to the visible state;
                // otherwise it is picked up by the next SetExpanded.
                if(!this.expanded) {
                    this.ToolTip = string.IsNullOrEmpty(this.collapsedToolTip) ? null : this.collapsedToolTip;
                }
            }
        }

        public string ExpandedToolTip
        {
            get {
                return this.expandedToolTip;
            }
            set {
                this.expandedToolTip = value;
                if(this.expanded) {
                    this.ToolTip = string.IsNullOrEmpty(this.expandedToolTip) ? null : this.expandedToolTip;
                }
            }
        }
        
        public event EventHandler Expanded;
        
        public event EventHandler Collapsed;

        protected virtual void OnExpanded()
        {
            this.Expanded?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnCollapsed()
        {
            this.Collapsed?.Invoke(this, EventArgs.Empty);
        }
    }
}
