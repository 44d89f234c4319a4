using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts.Util;


namespace Views
{
	/// <summary>
	/// Interaction logic for AlertMessageView.xaml
	/// </summary>
	internal sealed partial class AlertMessageView : UserControl
	{
		#region Class members

		CancellationTokenSource _cancellation;
		UIElement[] _hiddenControls;
		bool _isPending;

		#endregion


		public
		AlertMessageView()
		{
			InitializeComponent();
			Text	= string.Empty;
		}

		public string
		Text
		{
			get { return Message.Text; }
			set
			{
				Message.Text = value;
				WpfUtil.SetVisibility((!string.IsNullOrEmpty(Message.Text)), Message);
			}
		}
		

		public async void
		ShowAfterDelay(
			string				text,
			int					delayMilliseconds,
			UIElement[]			controlsToHide,
			Action				post)
		{
			try
			{
				// If this control is already visible or about to be shown, don't display the text a second time.
				if (Visibility == Visibility.Visible || _isPending)
				{
					return;
				}

				_isPending = true;

				// Remember the controls to show once the alert message is hidden.
				_hiddenControls = controlsToHide;

				// Replace the message text only when one is given.
				if (!string.IsNullOrEmpty(text))
				{
					Text = text;
				}

				var cts = _cancellation = new CancellationTokenSource();
				// An awaited delay that is cancelled throws OperationCanceledException, caught
				// below, so nothing is shown.
				await Task.Delay(delayMilliseconds, cts.Token);

				// The token is checked again in case cancellation came after the delay ended.
				if (!cts.Token.IsCancellationRequested)
				{
					WpfUtil.SetVisibility(true, this);

					if (!CollectionUtil.IsListNullOrEmpty(_hiddenControls))
					{
						WpfUtil.SetVisibility(false, _hiddenControls);
					}
					post?.Invoke();
				}
			}
			catch (OperationCanceledException) { }
			catch { }
		}

		public void
		Hide(bool showHiddenControls)
		{
			// Cancels any pending show before hiding, so an alert under way does not appear after
			// this call.
			CancelPending();
			WpfUtil.SetVisibility(false, this);

			if (showHiddenControls && !CollectionUtil.IsListNullOrEmpty(_hiddenControls))
			{
				WpfUtil.SetVisibility(true, _hiddenControls);
			}
		}

		public void
		CancelPending()
		{
			if (_cancellation != null)
			{
				_cancellation.Cancel();
			}

			// Cleared even when nothing was pending, so the next ShowAfterDelay can start.
			_isPending = false;
		}
	}
}
