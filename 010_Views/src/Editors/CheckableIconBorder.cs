/*
 * A focusable Border whose only child is a Path that draws one of two geometries and flips a
 * boolean state on mouse release, or on Return or Space while it has keyboard focus. SetChecked is
 * the one place the state changes. It swaps the icon, applies the tooltip for the new state and
 * raises Checked or Unchecked. Derived classes supply the two geometries and call UpdateIcon to
 * show them. While the pointer is over it, the background is swapped for a highlight brush, and
 * the saved brush is put back on leave.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;

using Morph.CSContracts.Util;


namespace Editors
{
    /// <summary>
    /// A border showing an icon that toggles between a checked and an unchecked state.
    /// </summary>
    internal abstract class CheckableIconBorder : Border
    {
        /// <summary>
        /// Both geometries are read only when UpdateIcon runs, so assigning one later does not
        /// change the drawn icon until UpdateIcon is called again.
        /// </summary>
        protected Geometry UncheckedIcon;
        protected Geometry CheckedIcon;
        private Path iconPath;
        /// <summary>
        /// Because this starts true, a first SetChecked(true) returns early: no event is raised and
        /// no tooltip is applied.
        /// </summary>
        private bool isChecked = true;
        private string uncheckedTooltip = string.Empty;
        private string checkedTooltip = string.Empty;
        /// <summary>
        /// Captured on every mouse enter, so mouse leave restores whatever background was current
        /// at that moment.
        /// </summary>
        private System.Windows.Media.Brush savedBackground;

        public event EventHandler Checked;
        public event EventHandler Unchecked;
        
        /// <summary>
        /// Initializes the <see cref="CheckableIconBorder"/> class.
        /// </summary>
        public CheckableIconBorder()
        {
            // FindResource throws when a key cannot be resolved, so these resource keys must be
            // reachable from where the control is constructed.
            this.iconPath = new Path()
                               {
                                   Margin = new Thickness(2),
                                   Fill = (System.Windows.Media.Brush)this.FindResource("TextBrush"),
                                   VerticalAlignment = VerticalAlignment.Center,
                                   HorizontalAlignment = HorizontalAlignment.Center,
                               };
            this.Child = this.iconPath;

            this.Background = (System.Windows.Media.Brush)this.FindResource("EnumBackgroundBrush");
            this.BorderThickness = new Thickness(0);
            // Without Focusable the IsKeyboardFocused check in OnPreviewKeyDown can never pass,
            // and the keyboard toggle would not work.
            this.Focusable = true;
            this.FocusVisualStyle = (Style)this.FindResource("SimpleControlFocusVisual");
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Marking the key handled keeps Return or Space from reaching later handlers after
            // this control has toggled.
            if (e.Key.IsOneOf(Key.Return, Key.Space) && this.IsKeyboardFocused)
            {
                this.SetChecked(IsChecked() == false);
                e.Handled = true;
            }

            base.OnPreviewKeyDown(e);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Taking focus on press lets a following Return or Space toggle this same control.
            this.Focus();
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            this.SetChecked(IsChecked() == false);
            base.OnMouseUp(e);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            this.savedBackground = this.Background;
            this.Background = (System.Windows.Media.Brush)this.FindResource("EnumHighlightBackgroundBrush");
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            this.Background = this.savedBackground;
            base.OnMouseLeave(e);
        }

        protected void UpdateIcon()
        {
            this.iconPath.Data = this.isChecked ? this.CheckedIcon : this.UncheckedIcon;
        }

        /// <summary> 
        /// Gets whether this button is checked. 
        /// </summary>
        public bool IsChecked()
        {
            return this.isChecked;
        }

        /// <summary>
        /// Sets whether this button is checked.
        /// </summary>
        public void SetChecked(bool value)
        {
            // Returning early on an unchanged value keeps repeated calls from raising Checked or
            // Unchecked more than once.
            if (this.isChecked == value)
            {
                return;
            }

            this.isChecked = value;
            // The icon is updated before the tooltip and event, so handlers already see the new
            // icon.
            this.UpdateIcon();

            if (this.isChecked)
            {
                // Null or empty tooltip text clears ToolTip instead of showing an empty popup.
                this.ToolTip = string.IsNullOrEmpty(this.checkedTooltip) ? null : this.checkedTooltip;
                this.OnChecked();
            }
            else
            {
                this.ToolTip = string.IsNullOrEmpty(this.uncheckedTooltip) ? null : this.uncheckedTooltip;
                this.OnUnchecked();
            }
        }

        public string UncheckedTooltip
        {
            get { return this.uncheckedTooltip; }
            set
            {
                this.uncheckedTooltip = value;
                // New text is applied at once only when it belongs to the current state. Otherwise
                // it appears on the next SetChecked that switches to that state.
                if (!this.isChecked)
                {
                    this.ToolTip = string.IsNullOrEmpty(this.uncheckedTooltip) ? null : this.uncheckedTooltip;
                }
            }
        }

        public string CheckedTooltip
        {
            get { return this.checkedTooltip; }
            set
            {
                this.checkedTooltip = value;
                if (this.isChecked)
                {
                    this.ToolTip = string.IsNullOrEmpty(this.checkedTooltip) ? null : this.checkedTooltip;
                }
            }
        }
        
        protected virtual void OnChecked()
        {
            this.Checked?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnUnchecked()
        {
            this.Unchecked?.Invoke(this, EventArgs.Empty);
        }
    }
}
