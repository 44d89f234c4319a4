/*
 * Shows a histogram of one field from an action's first output and turns a chosen value range into
 * a column filter. Bind stores the dataset and field name, cancels pending work, resets the
 * control and starts a refresh. The same refresh is registered as the control's own refresh
 * handler. Each refresh cancels earlier work and computes bins on a worker task. A loading overlay
 * appears only if that work lasts past 50 ms. The min/max boxes mirror the control's lower and
 * upper filter values, and Apply passes a filter string to ColumnFilterService and raises
 * RangeChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace App.Views
{
	using System.Globalization;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Windows.Input;

	using Morph.CSContracts;
	using Morph.CSContracts.Actions;
	using Morph.CSContracts.Commands;
	using Morph.CSContracts.Localization;
	using Morph.CSContracts.Util;
	using Morph.FSContracts;

	using HelperUtil = Morph.CSContracts.Util.HelperUtil;
	using NumberUtil = Morph.CSContracts.Util.NumberUtil;
	using WpfUtil = Morph.CSContracts.Util.WpfUtil;

	internal sealed partial class HistogramView : UserControl, IContentHost
	{
		/// <summary>
		/// Replaced on each refresh; cancelling it makes an older calculation drop its result after
		/// its await.
		/// </summary>
		private CancellationTokenSource cancelOperationSource;

		/// <summary>
		/// Cancelling this before the 50 ms delay ends keeps the overlay from ever showing for
		/// quick calculations.
		/// </summary>
		private CancellationTokenSource cancelDelaySource;

		private MetaDataset firstInput;

		/// <summary>
		/// Starts empty so a refresh computes nothing until Bind supplies a field name.
		/// </summary>
		private string currentInputFieldName = string.Empty;

		public HistogramView()
		{
			this.InitializeComponent();
			this.histogram.SetRefreshHandler(this.RefreshHistogramAsync);
			// Keeps the min/max boxes in step whenever the control's range changes.
			this.histogram.SetRangeChangedHandler(() => this.RangeTextBoxRefresh());
		}

		public event EventHandler RangeChanged;

		public void Bind(ActionBase theAction, string specifier)
		{
			this.firstInput = theAction.FirstOutput;
			this.currentInputFieldName = specifier;

			this.histogram.SetHeader(ContractsUtil.GetColumnFormat(this.firstInput, this.currentInputFieldName));
			// Cancelled before Reset so a run for the previous field cannot write its bins into
			// the reset control.
			this.CancelCalculations();
			this.histogram.Reset();
			this.RefreshHistogramAsync();
		}

		public void CancelCalculations()
		{
			if (this.cancelOperationSource != null)
			{
				this.cancelOperationSource.Cancel();
			}

			this.CancelVisibilityWithDelay();
		}

		protected void OnRangeChanged()
		{
			this.RangeChanged?.Invoke(this, EventArgs.Empty);
		}

		
		/// Generate a histogram. This method can be called several times. 
		/// Each time a previous histogram calculation is cancelled and a new histogram is produced.

		
		private void RefreshHistogramAsync()
		{
			// Also hides the overlay and cancels its pending delay, so an early return below
			// leaves no overlay up.
			this.CancelCalculations();

			// Needs a calculated dataset, a field name and a nonzero bin count; if any is missing,
			// nothing is computed.
			if (MetaDataset.IsCalculated(this.firstInput) && !string.IsNullOrEmpty(this.currentInputFieldName)
			    && this.histogram.GetNumBins() != 0)
			{
				var field = this.firstInput.Dataset.FindField(this.currentInputFieldName);

				if (field != null)
				{
					this.cancelOperationSource = new CancellationTokenSource();

					// make sure UI is responsive while we're calculating
					// histogram
					this.cancelDelaySource = new CancellationTokenSource();
					// Not awaited: the async void method returns at its Task.Delay, so the
					// calculation below starts at once.
					this.SetVisiblityWithDelay(this.cancelDelaySource.Token);
					this.HandleErrorWhileCalculatingHistogram(field.Value);
				}
			}
		}
		
		/// <summary>
		/// Computes bins and updates the controls; cancellation is swallowed and the cursor is
		/// always restored.
		/// </summary>
		private async void HandleErrorWhileCalculatingHistogram(Field fsField)
		{
			try
			{
				try
				{
					this.SetWindowCursor(Cursors.Wait);

					// Captured before the await so a later refresh replacing cancelOperationSource
					// cannot change which token this run checks.
					CancellationToken token = this.cancelOperationSource.Token;
					Histogram histogram = await (Task.Run(
						() => fsField.GetHistogram(this.histogram.GetNumBins(), token),
						token));
					// A newer refresh may have cancelled this run while it computed; throwing
					// lands in the empty catch and leaves the controls to that newer run.
					token.ThrowIfCancellationRequested();

					// True only when Bins is non-null and has at least one element.
					bool isHistDataAvailable = !CollectionUtil.IsListNullOrEmpty(histogram.Bins);

					if (!isHistDataAvailable)
					{
						this.emptyHint.Text = CoreStringResources.ENHANCED_FILTER_LABEL_NO_DATA;
					}

					// Hides the overlay before results appear, so a late delay cannot cover them.
					this.CancelVisibilityWithDelay();

					WpfUtil.SetVisibility(
						isHistDataAvailable,
						this.histogram,
						this.countLabel);

					// Range editing is shown only with data and with auto binning off.
					WpfUtil.SetVisibility(
						isHistDataAvailable && !this.histogram.IsAutoBinChecked(),
						this.sideSelector,
						this.minLabel,
						this.minBox,
						this.maxLabel,
						this.maxBox,
						this.filterBar);
					WpfUtil.SetVisibility(!isHistDataAvailable, this.emptyHint);

					this.histogram.SetBins(histogram.Bins); // always get back the bins

					if (isHistDataAvailable)
					{
						this.RangeTextBoxRefresh();
						// With 20 bins, for example, the label format is filled with 20.
						this.countLabel.Text = string.Format(CoreStringResources.ENHANCED_FILTER_LABEL_NUM_BINS, histogram.Bins.Length);
					}

					// Disabled under auto binning, matching the visibility rule above.
					WpfUtil.EnableControls(
						!this.histogram.IsAutoBinChecked(),
						this.minBox,
						this.maxBox);
				}
				catch (OperationCanceledException)
				{
				}
			}
			finally
			{
				// Runs on success, on cancellation and on any other exception.
				this.SetWindowCursor(Cursors.Arrow);
			}
		}

		
		private async void SetVisiblityWithDelay(CancellationToken token)
		{
			try
			{
				// If the token is cancelled during the wait, Task.Delay throws
				// OperationCanceledException, which is caught below.
				await Task.Delay(50, token);

				// Covers a cancel that arrives just as the delay completes.
				if (!token.IsCancellationRequested)
				{
					WpfUtil.SetVisibility(
						true,
						this.loadingOverlay);
					WpfUtil.SetVisibility(
						false,
						this.emptyHint,
						this.sideSelector,
						this.minLabel,
						this.minBox,
						this.maxLabel,
						this.maxBox,
						this.filterBar,
						this.histogram);
				}
			}
			catch (OperationCanceledException)
			{
			}
		}

		
		private void CancelVisibilityWithDelay()
		{
			if (this.cancelDelaySource != null)
			{
				this.cancelDelaySource.Cancel();
			}

			WpfUtil.SetVisibility(
				false,
				this.loadingOverlay);
		}

		private void HandleApplyFilterClicked(object sender, RoutedEventArgs e)
		{
			string filter = string.Empty;

			// Equal bounds give a single-value filter; otherwise a two-value range filter.
			if (this.histogram.GetLowerValueFilter() == this.histogram.GetUpperValueFilter())
			{
				string value = FormatFilterValue(this.histogram.GetLowerValueFilter());
				// The side selector picks one of two formats; {0} is the field name and {1} the
				// value.
				filter = this.IsKeepSelected()
					? string.Format(StringResources.Get(1620400107), this.currentInputFieldName, value)
					: string.Format(StringResources.Get(1620400091), this.currentInputFieldName, value);
			}
			else
			{
				decimal lowerBound = this.histogram.GetLowerValueFilter();
				decimal upperBound = this.histogram.GetUpperValueFilter();

				// Orders the bounds, e.g. 10 and 5 become 5 and 10.
				if (lowerBound > upperBound)
				{
					HelperUtil.Swap(ref lowerBound, ref upperBound);
				}

				string lowerValue = FormatFilterValue(lowerBound);
				string upperValue = FormatFilterValue(upperBound);

				if (this.IsKeepSelected())
				{
					filter = string.Format(StringResources.Get(1620400058), this.currentInputFieldName, lowerValue, upperValue);
				}
				else
				{
					filter = string.Format(StringResources.Get(1620399992), this.currentInputFieldName, lowerValue, upperValue);
				}
			}

			// The filter goes to the service first, then listeners are told via RangeChanged.
			ColumnFilterService.ApplyFilter(filter);
			this.OnRangeChanged();
		}

		private static string FormatFilterValue(decimal value)
		{
			// Invariant culture keeps '.' as the decimal mark whatever the user's culture; 1.5
			// gives "1.5".
			string text = value.ToString(CultureInfo.InvariantCulture);

			// A negative value is wrapped between two resource strings, e.g. -2 gives prefix +
			// "-2" + suffix.
			return value >= decimal.Zero
				? text
				: StringResources.Get(1620430133) + text + StringResources.Get(1620345063);
		}

		private void HandleSideChanged(object sender, StringEventArgs e)
		{
			this.histogram.SetKeepSelection(this.IsKeepSelected());
			// Redraw is needed because changing the side alone does not repaint the control.
			this.histogram.Redraw();
		}

		private void HandleMinKeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				this.ReRun();
			}
		}

		private void HandleMinLostFocus(object sender, RoutedEventArgs e)
		{
			this.ReRun();
		}

		private void HandleMaxKeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				this.ReRun();
			}
		}

		private void HandleMaxLostFocus(object sender, RoutedEventArgs e)
		{
			this.ReRun();
		}

		private bool IsKeepSelected()
		{
			// Index 0 of the side selector means the selected range is kept.
			return this.sideSelector.SelectedIndex == 0;
		}

		
		/// Make the textboxes up to date with the values of the properties of
		/// the histogram. 

		private void RangeTextBoxRefresh()
		{
			decimal lowerValue = this.histogram.GetLowerValueFilter();
			decimal upperValue = this.histogram.GetUpperValueFilter();

			// Swapping keeps the min box from showing a value greater than the max box.
			if (lowerValue > upperValue)
			{
				HelperUtil.Swap(ref lowerValue, ref upperValue);
			}

			// Plain ToString uses the current culture, unlike FormatFilterValue.
			this.minBox.Text = lowerValue.ToString();
			this.maxBox.Text = upperValue.ToString();
		}

		
		/// <summary>
		/// Triggered by Return or by losing focus in either box.
		/// </summary>
		private void ReRun()
		{
			// ensure that textbox has valid value
			if (!NumberUtil.IsTextNumeric(this.minBox.Text, true))
			{
				// Non-numeric text is replaced by the control's current value, so only text judged
				// numeric reaches decimal.Parse.
				this.minBox.Text = this.histogram.GetLowerValueFilter().ToString();
			}

			if (!NumberUtil.IsTextNumeric(this.maxBox.Text, true))
			{
				this.maxBox.Text = this.histogram.GetUpperValueFilter().ToString();
			}

			// assign the textbox value to histogram control properties
			decimal aLowerValue = decimal.Parse(this.minBox.Text);
			decimal anUpperValue = decimal.Parse(this.maxBox.Text);

			// The control may adjust these values, so the boxes are refreshed afterwards to show
			// what it holds.
			this.histogram.UpdateLowerUpperValues(aLowerValue, anUpperValue);

			// update the textbox values
			this.RangeTextBoxRefresh();
		}

		private void SetWindowCursor(Cursor cursor)
		{
			// GetWindow is null when the view is not hosted in a window; the cursor is then left
			// alone.
			Window window = Window.GetWindow(this);

			if (window != null)
			{
				window.Cursor = cursor;
			}
		}
	}
}
