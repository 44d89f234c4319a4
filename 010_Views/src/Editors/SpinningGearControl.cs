/*
 * Shows a busy indicator only after a delay, optionally hiding a set of controls while it is
 * visible. ShowDelayed starts the wait, and SetBusy or CancelPending stops a pending wait; SetBusy
 * also hides the indicator and can show the controls again.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Util;

namespace Editors
{
	internal partial class SpinningGearControl : UserControl
	{
		private System.Threading.CancellationTokenSource _cancelSource;
		private UIElement[] _controlsToHide;

		public SpinningGearControl()
		{
			InitializeComponent();
			// Setting Text through the property also hides the empty message block.
			Text = string.Empty;
		}

		public string Text
		{
			get => messageBlock.Text;
			set
			{
				messageBlock.Text = value;
				WpfUtil.SetVisibility(!string.IsNullOrEmpty(messageBlock.Text), messageBlock);
			}
		}

		public async void ShowDelayed(string text, int debounceMs, UIElement[] controlsToHide)
		{
			// A call while already visible is ignored, so its text and controls are not used.
			if (Visibility == System.Windows.Visibility.Visible)
			{
				return;
			}

			_controlsToHide = controlsToHide;
			if (!string.IsNullOrEmpty(text))
			{
				Text = text;
			}

			// Each call gets its own source, while the field keeps only the latest, so
			// CancelPending reaches only the most recent wait.
			var cts = _cancelSource = new System.Threading.CancellationTokenSource();
			try
			{
				// Cancelling makes Task.Delay throw OperationCanceledException, which the first
				// catch absorbs.
				await Task.Delay(debounceMs, cts.Token);
				if (!cts.Token.IsCancellationRequested)
				{
					WpfUtil.SetVisibility(true, this);
					if (!CollectionUtil.IsListNullOrEmpty(_controlsToHide))
					{
						WpfUtil.SetVisibility(false, _controlsToHide);
					}
				}
			}
			catch (OperationCanceledException)
			{ }
			catch (Exception) { }
		}

		public void SetBusy(bool showControlsToHide)
		{
			CancelPending();
			WpfUtil.SetVisibility(false, this);
			// With false, controls hidden by ShowDelayed stay hidden.
			if (showControlsToHide && !CollectionUtil.IsListNullOrEmpty(_controlsToHide))
			{
				WpfUtil.SetVisibility(true, _controlsToHide);
			}
		}
		public void CancelPending()
		{
			_cancelSource?.Cancel();
		}
	}
}
