using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls.Primitives;

internal class TooltipPopup : Popup
{
    private CancellationTokenSource cancellation;

    public TooltipPopup()
    {
        SnapsToDevicePixels = true;
        UseLayoutRounding = true;
        // Keeps long tooltip text from stretching the popup wider than 640 device-independent
        // pixels.
        MaxWidth = 640d;
    }

    /// <summary>
    /// Opens the popup after a short delay unless it is hidden in the meantime.
    /// </summary>
    public async void ShowAfterDelay(Action onShown)
    {
        // Each call creates a new source, so Hide cancels only the most recent pending show.
        cancellation = new CancellationTokenSource();
        try
        {
            await Task.Delay(250, cancellation.Token);
            // Checked again after the delay because Hide may cancel just as the delay completes.
            if (!cancellation.Token.IsCancellationRequested)
            {
                // The callback runs before the popup opens so it can fill in content first.
                onShown?.Invoke();
                IsOpen = true;
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    public void Hide()
    {
        // Cancels a pending delayed show as well as closing a popup that is already open.
        cancellation?.Cancel();
        if (IsOpen)
        {
            IsOpen = false;
        }
    }
}
