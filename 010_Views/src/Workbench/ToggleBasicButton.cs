/*
 * Base for a small toggle button drawn as a Border holding a single Path glyph, with its state
 * kept in a private flag. Mouse clicks and Return or Space presses flip the state through
 * SetChecked. SetChecked swaps the glyph geometry, picks the matching tooltip and raises Checked
 * or Unchecked. The two geometries are protected fields for derived classes to set, and
 * UpdateGlyph shows the one that matches the current state. While the mouse is over the button its
 * background is swapped for a hover brush and restored on leave.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Workbench {
    
    
    /// <summary>
    /// ToggleBasicButton
    /// </summary>
    internal abstract class ToggleBasicButton : System.Windows.Controls.Border {
        
        protected System.Windows.Media.Geometry UncheckedGeometry;
        
        protected System.Windows.Media.Geometry CheckedGeometry;
        
        private System.Windows.Shapes.Path glyph;
        
        private bool isChecked;
        
        /// <summary>
        /// The background saved on mouse enter and restored on mouse leave, so the hover brush does
        /// not stay once the mouse has gone.
        /// </summary>
        private System.Windows.Media.Brush previousBackground;
        
        private string uncheckedToolTip = string.Empty;
        
        private string checkedToolTip = string.Empty;
        
        public ToggleBasicButton() {
            this.glyph = new System.Windows.Shapes.Path();
            this.glyph.Margin = new System.Windows.Thickness(2);
            this.glyph.Fill = ((System.Windows.Media.Brush)(this.FindResource(Strings.Get(155855719))));
            this.glyph.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            this.glyph.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            this.Child = this.glyph;
            this.Background = ((System.Windows.Media.Brush)(this.FindResource(Strings.Get(155868362))));
            this.BorderThickness = new System.Windows.Thickness(0);
            this.Focusable = true;
            this.FocusVisualStyle = ((System.Windows.Style)(this.FindResource(Strings.Get(155868399))));
            // The button starts checked but with no glyph data or tooltip. A SetChecked(true) call
            // returns early here, so the glyph stays empty until UpdateGlyph is called.
            this.isChecked = true;
        }
        
        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e) {
            if ((Morph.CSContracts.Util.HelperUtil.IsOneOf(e.Key, new object[] { System.Windows.Input.Key.Return, System.Windows.Input.Key.Space }) 
                        && this.IsKeyboardFocused)) {
                this.SetChecked(!this.IsChecked());
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }
        
        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e) {
            // Taking focus on press lets a following Return or Space toggle this same button.
            this.Focus();
            base.OnMouseDown(e);
        }
        
        protected override void OnMouseUp(System.Windows.Input.MouseButtonEventArgs e) {
            // The state flips on mouse release, not on press.
            this.SetChecked(!this.IsChecked());
            base.OnMouseUp(e);
        }
        
        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e) {
            this.previousBackground = this.Background;
            this.Background = ((System.Windows.Media.Brush)(this.FindResource(Strings.Get(155868635))));
            base.OnMouseEnter(e);
        }
        
        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e) {
            this.Background = this.previousBackground;
            base.OnMouseLeave(e);
        }
        
        protected void UpdateGlyph() {
            this.glyph.Data = (this.isChecked ? this.CheckedGeometry : this.UncheckedGeometry);
        }
        
        public bool IsChecked() {
            return this.isChecked;
        }
        
        public void SetChecked(bool e) {
            // Setting the current state again does nothing, so no event fires and the tooltip is
            // not refreshed.
            if ((this.isChecked == e)) {
                return;
            }
            this.isChecked = e;
            this.UpdateGlyph();
            if (this.isChecked) {
                // Empty or null tooltip text is stored as null, so no tooltip is shown at all.
                this.ToolTip = (string.IsNullOrEmpty(this.checkedToolTip) ? null : this.checkedToolTip);
                this.OnChecked();
            }
            else {
                this.ToolTip = (string.IsNullOrEmpty(this.uncheckedToolTip) ? null : this.uncheckedToolTip);
                this.OnUnchecked();
            }
        }
        
        public string UncheckedToolTip {
            get {
                return this.uncheckedToolTip;
            }
            set {
                this.uncheckedToolTip = value;
                // New text is shown at once only while unchecked; otherwise it takes effect at the
                // next switch to unchecked.
                if ((this.isChecked == false)) {
                    this.ToolTip = (string.IsNullOrEmpty(this.uncheckedToolTip) ? null : this.uncheckedToolTip);
                }
            }
        }
        
        public string CheckedToolTip {
            get {
                return this.checkedToolTip;
            }
            set {
                this.checkedToolTip = value;
                if ((this.isChecked == true)) {
                    this.ToolTip = (string.IsNullOrEmpty(this.checkedToolTip) ? null : this.checkedToolTip);
                }
            }
        }
        
        public event System.EventHandler Checked;
        
        public event System.EventHandler Unchecked;
        
        /// <summary>
        /// This is raised after the glyph and tooltip already reflect the new state. An override
        /// that skips the base call stops the event from being raised.
        /// </summary>
        protected virtual void OnChecked() {
            if ((this.Checked != null)) {
                this.Checked(this, System.EventArgs.Empty);
            }
        }
        
        protected virtual void OnUnchecked() {
            if ((this.Unchecked != null)) {
                this.Unchecked(this, System.EventArgs.Empty);
            }
        }
        
    }
}
