/*
 * Shows a histogram of one field of an action's first output and turns a chosen value range into
 * an expression passed to Dialogs.doa, after which Changed is raised. BindAction stores the
 * dataset and field, cancels pending work and starts LoadHistogram, which computes the histogram
 * on a worker task and then switches between the loading, empty and chart states. The loading
 * panel appears only if the work outlasts 50 ms, through its own cancellation source. The range
 * text boxes and the chart's bounds are kept in sync in both directions.
 */
namespace Editors
{
	using System;
	using System.Globalization;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using Microsoft.FSharp.Core;
	using Morph.CSContracts;
	using Morph.CSContracts.Actions;
	using Morph.CSContracts.Util;
	using Morph.FSContracts;


	internal sealed partial class HistogramView : UserControl, IFieldPanel
	{
		/// <summary>
		/// Cancels the running histogram computation; a new source is made on each load that passes
		/// the early-return checks.
		/// </summary>
		private CancellationTokenSource histogramCancellation;
		/// <summary>
		/// Cancels the delayed loading panel; HideLoading also cancels it, so a load finishing
		/// within 50 ms never shows the panel.
		/// </summary>
		private CancellationTokenSource loadingCancellation;
		private MetaDataset metaDataset;
		private string fieldName = string.Empty;

		public event EventHandler Changed;

		public HistogramView()
		{
			InitializeComponent();
			Chart.tsv(new Action(LoadHistogram));
			Chart.tsx(new Action(OnSelectionChanged));
		}

		public void BindAction(ActionBase action, string fieldName)
		{
			metaDataset = action.FirstOutput;
			this.fieldName = fieldName;
			Chart.tsr(ContractsUtil.GetColumnFormat(metaDataset, this.fieldName));
			// Work for the previous field is cancelled before Chart.ttg runs and the new load
			// starts.
			CancelPending();
			Chart.ttg();
			LoadHistogram();
		}

		private async void ShowLoadingDelayed(CancellationToken token)
		{
			try
			{
				// Cancellation during the wait throws OperationCanceledException, caught below;
				// the flag check covers cancellation that lands just after the delay ends.
				await Task.Delay(50, token);
				if (!token.IsCancellationRequested)
				{
					WpfUtil.SetVisibility(true, new UIElement[] { LoadingPanel });
					WpfUtil.SetVisibility(false, new UIElement[] { EmptyMessage, ModeSelector, RangeLabel, MinTextBox, MidLabel, MaxTextBox, RangePanel, Chart });
				}
			}
			catch (OperationCanceledException)
			{
			}
		}

		private void HideLoading()
		{
			loadingCancellation?.Cancel();
			WpfUtil.SetVisibility(false, new UIElement[] { LoadingPanel });
		}

		public void CancelPending()
		{
			histogramCancellation?.Cancel();
			loadingCancellation?.Cancel();
		}

		private static string FormatBound(decimal value)
		{
			string text = value.ToString(CultureInfo.InvariantCulture);
			// Negative values are wrapped between two table strings; others come back as plain
			// invariant-culture text, e.g. 3.5 gives "3.5".
			return value >= decimal.Zero ? text : StringTable.bgw(1647223076) + text + StringTable.bgw(1647299638);
		}

		private void ApplyButton_Click(object sender, RoutedEventArgs e)
		{
			string expression = string.Empty;
			// Equal bounds give a single-value expression, otherwise a range expression with
			// ordered bounds, e.g. 10 and 2 become low 2, high 10; keep mode (ModeSelector index
			// 0) picks which format is used.
			if (Chart.ttq() == Chart.ttr())
			{
				string value = FormatBound(Chart.ttq());
				expression = IsKeepMode()
					? string.Format(StringTable.bgw(1647196964), fieldName, value)
					: string.Format(StringTable.bgw(1647196916), fieldName, value);
			}
			else
			{
				decimal lowBound = Chart.ttq();
				decimal highBound = Chart.ttr();
				if (lowBound > highBound)
				{
					HelperUtil.Swap<decimal>(ref lowBound, ref highBound);
				}
				string low = FormatBound(lowBound);
				string high = FormatBound(highBound);
				if (IsKeepMode())
				{
					expression = string.Format(StringTable.bgw(1647197013), fieldName, low, high);
				}
				else
				{
					expression = string.Format(StringTable.bgw(1647197099), fieldName, low, high);
				}
			}
			Dialogs.doa(expression);
			OnChanged();
		}

		private void ModeSelector_ValueChanged(object sender, StringEventArgs e)
		{
			Chart.tsp(IsKeepMode());
			Chart.ttp();
		}

		private async void LoadHistogram()
		{
			CancelPending();
			// Returns without loading when the dataset is not calculated, the field name is empty,
			// Chart.tss() is zero or the field is not found; CancelPending has already stopped any
			// earlier load.
			if (!MetaDataset.IsCalculated(metaDataset) || string.IsNullOrEmpty(fieldName))
			{
				return;
			}
			if (Chart.tss() == 0)
			{
				return;
			}
			FSharpOption<Field> field = metaDataset.Dataset.FindField(fieldName);
			if (field == null)
			{
				return;
			}
			histogramCancellation = new CancellationTokenSource();
			loadingCancellation = new CancellationTokenSource();
			ShowLoadingDelayed(loadingCancellation.Token);
			try
			{
				SetCursor(Cursors.Wait);
				Field histogramField = field.Value;
				CancellationToken token = histogramCancellation.Token;
				// The token also stops the task from starting if the load was cancelled before it
				// was scheduled.
				Histogram histogram = await Task.Run(
					() => histogramField.GetHistogram(Chart.tss(), token),
					token);
				// A load superseded after GetHistogram returns is dropped here instead of
				// overwriting the newer view.
				token.ThrowIfCancellationRequested();
				bool hasBins = !CollectionUtil.IsListNullOrEmpty(histogram.Bins);
				if (!hasBins)
				{
					EmptyMessage.Text = StringTable.bgw(1647196860);
				}
				HideLoading();
				Chart.ttf(histogram.Bins);
				WpfUtil.SetVisibility(hasBins, new UIElement[] { Chart, BinCountText });
				// The range controls show only when there are bins and Chart.ttu() is false.
				WpfUtil.SetVisibility(hasBins && !Chart.ttu(), new UIElement[] { ModeSelector, RangeLabel, MinTextBox, MidLabel, MaxTextBox, RangePanel });
				WpfUtil.SetVisibility(!hasBins, new UIElement[] { EmptyMessage });
				if (hasBins)
				{
					UpdateRangeText();
					BinCountText.Text = string.Format(StringTable.bgw(1647196900), histogram.Bins.Length);
				}
				WpfUtil.EnableControls(!Chart.ttu(), new UIElement[] { MinTextBox, MaxTextBox });
			}
			catch (OperationCanceledException)
			{
				// The loading panel is hidden unless a newer load is running.
				if (loadingCancellation.IsCancellationRequested)
				{
					HideLoading();
				}
			}
			finally
			{
				// The wait cursor is reset on success, cancellation or error.
				SetCursor(Cursors.Arrow);
			}
		}

		private void OnSelectionChanged()
		{
			UpdateRangeText();
		}

		private void MinTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				ApplyRangeText();
			}
		}

		private void MinTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			ApplyRangeText();
		}

		private void MaxTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				ApplyRangeText();
			}
		}

		private void MaxTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			ApplyRangeText();
		}

		private bool IsKeepMode()
		{
			return ModeSelector.SelectedIndex == 0;
		}

		private void UpdateRangeText()
		{
			decimal low = Chart.ttq();
			decimal high = Chart.ttr();
			if (low > high)
			{
				HelperUtil.Swap<decimal>(ref low, ref high);
			}
			// These use the current culture, while FormatBound uses the invariant culture.
			MinTextBox.Text = low.ToString();
			MaxTextBox.Text = high.ToString();
		}

		private void ApplyRangeText()
		{
			// Text that is not numeric is reset to the chart's current bound so decimal.Parse gets
			// valid input; UpdateRangeText then rewrites both boxes in order, so min 9 and max 4
			// show as 4 and 9.
			if (!NumberUtil.IsTextNumeric(MinTextBox.Text, true))
			{
				MinTextBox.Text = Chart.ttq().ToString();
			}
			if (!NumberUtil.IsTextNumeric(MaxTextBox.Text, true))
			{
				MaxTextBox.Text = Chart.ttr().ToString();
			}
			decimal low = decimal.Parse(MinTextBox.Text);
			decimal high = decimal.Parse(MaxTextBox.Text);
			Chart.tts(low, high);
			UpdateRangeText();
		}

		private void SetCursor(Cursor cursor)
		{
			Window window = Window.GetWindow(this);
			if (window != null)
			{
				window.Cursor = cursor;
			}
		}

		protected void OnChanged()
		{
			Changed?.Invoke(this, EventArgs.Empty);
		}
	}
}
