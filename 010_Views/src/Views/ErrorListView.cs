using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Transformations;
using Morph.CSContracts.Util;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Views
{
    /// <summary>
    /// Control used to display the errors of a transformation.
    /// </summary>
    internal sealed class ErrorListView : System.Windows.Controls.UserControl
    {
        
        private Border border;
        private bool isEmbedded;
        private StackPanel errorPanel = new StackPanel();

        public ErrorListView()
        {
            // Horizontal scrolling is disabled so long error text wraps to the width of the panel;
            // vertical scrolling appears only when it is needed.
            ScrollContainer scrollViewer = new ScrollContainer()
            {
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Focusable = false,
                Content = this.errorPanel
            };

            this.border = new Border()
            {
                Background = (Brush)this.FindResource("anv"),
                BorderBrush = (Brush)this.FindResource("ama"),
                BorderThickness = new Thickness(1),
                Child = scrollViewer,
            };

            this.Content = this.border;
        }

        /// <summary>
        /// Updates the display of this element using the provided
        /// table operation
        /// </summary>
        public void ShowErrorsFor(TransformationBase transformation)
        {
            // GetErrors is called each time, so the list always reflects the transformation's
            // current errors.
            Error[] errors = transformation.GetErrors();
            this.ShowErrors(errors);
        }

        /// <summary>
        /// Updates the display of this operation using the provided
        /// errors
        /// </summary>
        public void ShowErrors(IEnumerable<Error> errors)
        {
            // The old blocks are cleared before the empty check, so a null or empty input leaves
            // the panel blank rather than stale.
            this.errorPanel.Children.Clear();
            if (CollectionUtil.IsEnumerableNullOrEmpty<Error>(errors))
            {
                return;
            }

            foreach (Error error in errors)
            {
                // Only the first error gets a top margin. Each block has a bottom margin of 5, so
                // the gaps are 5 at the top and 5 between blocks. The comparison is by reference,
                // so a repeat of the first instance also gets the margin. First() re-enumerates
                // the sequence on every pass.
                double topMargin = (object)error == (object)errors.First() ? 5 : 0;
                // The embedded or popup mode is fixed when each block is created. Changing
                // IsEmbedded later does not affect existing blocks until ShowErrors runs again.
                t errorBlock = new t(error, this.IsEmbedded ? gq.Embedded : gq.Popup)
                {
                    Margin = new Thickness(5, topMargin, 5, 5)
                };
                errorBlock.ads(delegate (object blockSender, EventArgs args) { this.OnEditRequested(args); });
                errorBlock.adu(this.HandleErrorRemoved);
                this.errorPanel.Children.Add(errorBlock);
            }
        }

        /// <summary>
        /// Indicates if this error list is embedded in another view.
        /// </summary>
        public bool IsEmbedded
        {
            get
            {
                return this.isEmbedded;
            }
            set
            {
                this.isEmbedded = value;
                // An embedded list drops its own border and keeps only the background.
                this.border.BorderThickness = new Thickness(this.isEmbedded ? 0 : 1);
            }
        }

        /// <summary>
        /// Raised when editing of an error is requested.
        /// </summary>
        public event EventHandler EditRequested;
        /// <summary>
        /// Raised when removal of an error is requested.
        /// </summary>
        public event EventHandler RemoveRequested;

        /// <summary>
        /// Raises the EditRequested event
        /// </summary>
        protected void OnEditRequested(EventArgs e) { this.EditRequested?.Invoke(this, e); }
        /// <summary>
        /// Raises the RemoveRequested event
        /// </summary>
        protected void OnRemoveRequested(EventArgs e) { this.RemoveRequested?.Invoke(this, e); }

        /// <summary>
        /// The removal is re-raised with its original arguments; the list is not changed here.
        /// </summary>
        private void HandleErrorRemoved(object sender, EventArgs e) { this.OnRemoveRequested(e); }
    }
}
