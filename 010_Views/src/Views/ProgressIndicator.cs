using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// A bar that shows a percentage with a text over it.
    /// </summary>
    internal sealed class ProgressIndicator : UserControl
    {
        #region Private members

        /// <summary>
        /// A text block that displays the text over the progress bar.
        /// </summary>
        private readonly TextBlock lblProgress = null;

        /// <summary>
        /// A rectangle that is shows the progress.
        /// </summary>
        private readonly Rectangle progressRectangle = null;

        /// <summary>
        /// A border around the control
        /// </summary>
        private readonly Border _borderBase = null;

        /// <summary>
        /// Gets or sets the percentage value
        /// </summary>
        private Double? _progressBarValue = null;

        /// <summary>
        /// Gets or sets whether we have initialized the rectangle at 100%
        /// </summary>
        private Boolean _hasInitializedHundred = false;

        /// <summary>
        /// Gets or sets whether the bar fills from the right
        /// </summary>
        private Boolean _inOppositeMode = false;

        #endregion Private members

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressIndicator"/> class.
        /// </summary>
        public ProgressIndicator()
        {
            #region Controls

            var bdrBase = new System.Windows.Controls.Grid();
            // The grid sits inside a 1-pixel border. The rectangle and the text share the grid's
            // single cell, so the text draws over the bar.
            this._borderBase = ControlFactory.NewBorder(bdrBase, thick: "1", border: "Azure");
            this.Content = this._borderBase;

            this.lblProgress = ControlFactory.NewTextBlock(String.Empty, new Thickness(2), HorizontalAlignment.Center, VerticalAlignment.Center, false, true, false, null, null);
            // FindResource throws if the brush resource cannot be found from this control, so
            // construction fails without it.
            this.progressRectangle = new Rectangle() { Fill = (Brush)this.FindResource("DashboardFaintGreenByLight"), Stretch = Stretch.Fill };
            WpfUtil.AddToGrid(progressRectangle, bdrBase, 0, 0, 1, 1);
            // The text is added after the rectangle, so it is drawn on top of it.
            WpfUtil.AddToGrid(lblProgress, bdrBase, 0, 0, 1, 1);

            #endregion Controls

            #region Events

            // The width of the bar is derived from ActualWidth, so it has to be recomputed on
            // every resize.
            this.SizeChanged += this.ProgressIndicator_SizeChanged;
            // The width is also recomputed when the control becomes visible, because ActualWidth
            // may have been 0 while it was hidden.
            this.IsVisibleChanged += (s, e) => this.UpdateProgressBar();

            #endregion Events
        }

        #endregion Constructors

        #region Utilities

        /// <summary>
        /// Gets or sets whether the bar fills from the right.
        /// </summary>
        public Boolean FillFromRight
        {
            get { return this._inOppositeMode; }
            // Changing the direction does not redraw the bar; the new direction takes effect on
            // the next Value, size or visibility change.
            set { this._inOppositeMode = value; }
        }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        public String Text
        {
            get { return this.lblProgress.Text; }
            // The tooltip mirrors the text so that a label cut off by the bar's width can still be
            // read in full.
            set { this.lblProgress.Text = value; this.ToolTip = value; }
        }

        /// <summary>
        /// Gets or sets the text horizontal alignment.
        /// </summary>
        public HorizontalAlignment LabelAlignment
        {
            get { return lblProgress.HorizontalAlignment; }
            set { lblProgress.HorizontalAlignment = value; }
        }

        /// <summary>
        /// Gets or sets the values.
        /// </summary>
        public Double? Value
        {
            get { return _progressBarValue; }
            set
            {
                // The value must lie in 0–100 with both ends included, and null is allowed. An
                // out-of-range value throws before anything changes.
                if (value != null && !NumberUtil.IsBetween((Double)value, 0, 100, true, true)) throw new ArgumentOutOfRangeException("value", "Passed percentage value is outside expected limit.");
                _progressBarValue = value;
                UpdateProgressBar();
            }
        }

        /// <summary>
        /// Gets the border thickness around the Control.
        /// </summary>
        public Thickness GetFrameThickness()
        {
            return _borderBase.BorderThickness;
        }

        /// <summary>
        /// Sets the border thickness around the Control.
        /// </summary>
        public void SetFrameThickness(Thickness thickness)
        {
            _borderBase.BorderThickness = thickness;
        }

        /// <summary>
        /// Gets the brush for the progress bar.
        /// </summary>
        public Brush GetFillBrush()
        {
            return this.progressRectangle.Fill;
        }

        /// <summary>
        /// Sets the brush for the progress bar.
        /// </summary>
        public void SetFillBrush(Brush brush)
        {
            this.progressRectangle.Fill = brush;
        }

        /// <summary>
        /// Updates the progress bar.
        /// </summary>
        private void UpdateProgressBar()
        {
            // A null value shows a full bar in a different brush, with zero margin so that the
            // rectangle fills the cell.
            if (_progressBarValue == null)
            {
                // The flag keeps repeated null updates from looking up and setting the resource
                // again.
                if (!this._hasInitializedHundred)
                {
                    this.progressRectangle.Fill = (Brush)this.FindResource("DashboardGoldLighter");
                    this.progressRectangle.Margin = new Thickness(0, 0, 0, 0);

                    this._hasInitializedHundred = true;
                }

                return;
            }

            // When leaving the null state, the normal fill is restored. This overwrites any brush
            // set through SetFillBrush.
            if (this._hasInitializedHundred)
            {
                this.progressRectangle.Fill = (Brush)this.FindResource("DashboardFaintGreenByLight");
                this._hasInitializedHundred = false;
            }

            // For example, a value of 25 on a 200-pixel control gives a width of 50.
            var width = (Double)_progressBarValue * this.ActualWidth / 100.0;

            // handle the case when we have a number; but, its too small to get in the percentage
            if (width < 1 && _progressBarValue > 0) width = 1;

            if (this.FillFromRight)
            {
                // The bar is sized by its left or right margin, which is the space left over: for
                // a width of 50 on 200 pixels, the margin is 150.
                this.progressRectangle.Margin = new Thickness(this.ActualWidth - width, 0, 0, 0);
            }
            else
            {
                this.progressRectangle.Margin = new Thickness(0, 0, this.ActualWidth - width, 0);
            }
        }

        /// <summary>
        /// Updates the rectangle when the size changes.
        /// </summary>
        private void ProgressIndicator_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateProgressBar();
        }

        #endregion Utilities
    }
}
