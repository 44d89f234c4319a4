/*
 * Toggle button that, when checked, opens a popup of tag rows below itself and, when unchecked,
 * closes it. Rows are added as single text or text pairs and cleared with ResetTags. Because the
 * popup has StaysOpen off, clicking elsewhere closes it, and the Closed handler calls
 * ResetCheckedIfNotHovered to bring the toggle back in line. Before opening, OnCancelRequested
 * lets listeners cancel the opening.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Views
{
    internal sealed class TagFilterPopup : ImageToggleButton
    {
        /// <summary>
        /// StaysOpen off lets the popup close itself when focus moves away, which fires Closed
        /// below.
        /// </summary>
        private readonly Popup popup = new Popup()
        {
            MinWidth = 100.0,
            MinHeight = 20.0,
            StaysOpen = false
        };

        private readonly StackedRowPanel rowPanel = new StackedRowPanel();

        public TagFilterPopup()
        {
            this.SetIconMargin(3);
            this.rowPanel.Background = (Brush)base.FindResource(ResourceStrings.ResolveString(548603395));
            this.popup.Child = this.rowPanel;
            this.rowPanel.BorderThickness = new Thickness(1.0);
            this.rowPanel.BorderBrush = (Brush)base.FindResource(ResourceStrings.ResolveString(548603512));
            this.popup.Closed += this.Popup_Closed;
        }

        private void Popup_Closed(object b, EventArgs d)
        {
            this.ResetCheckedIfNotHovered();
        }

        public override void HandleChecked()
        {
            // Opens only when the popup is currently closed.
            if (this.popup != null && !this.popup.IsOpen)
            {
                CancelEventArgs cancelEventArgs = new CancelEventArgs();
                this.OnCancelRequested(cancelEventArgs);
                // A listener that sets Cancel keeps the popup closed.
                if (cancelEventArgs.Cancel)
                {
                    return;
                }
                this.popup.PlacementTarget = this;
                this.popup.Placement = PlacementMode.Bottom;
                this.popup.IsOpen = true;
            }
        }

        public override void HandleUnchecked()
        {
            if (this.popup != null && this.popup.IsOpen)
            {
                this.popup.IsOpen = false;
            }
        }

        public void AddTag(string b)
        {
            this.rowPanel.AddTextRow(b);
        }

        public void AddTag(string b, string d)
        {
            this.rowPanel.AddTextPairRow(b, d);
        }

        public void ResetTags()
        {
            this.rowPanel.ClearRows();
        }

        public bool HasTags()
        {
            return this.rowPanel.IsEmpty();
        }
    }
}
