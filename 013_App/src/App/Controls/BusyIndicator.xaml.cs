using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace App.Controls;

/// <summary>
/// Interaction logic for BusyIndicator.xaml
/// </summary>
internal partial class BusyIndicator : UserControl
{
    #region Constructor

    /// <summary>
    /// Starts with an empty message so the text block is hidden until a label is given.
    /// </summary>
    public BusyIndicator()
    {
        InitializeComponent();

        Message = string.Empty;
    }

    #endregion

    #region Properties
    public string Message
    {
        get { return MessageBlock.Text; }
        set { MessageBlock.Text = value; WpfUtil.SetVisibility(!string.IsNullOrEmpty(MessageBlock.Text), MessageBlock); }
    }

    #endregion

    #region Fields

    private CancellationTokenSource cancellationTokenSource;

    private UIElement[] uielementsRef;
    private bool beingShown;

    #endregion

    #region Public Methods
    /// <summary>
    /// Shows the overlay only after the delay, so short work never flashes it; a second call while
    /// pending or visible is ignored.
    /// </summary>
    public async void ShowAfterDelay(string loaderLabel, int milliSecLatency, 
                                        UIElement[] uielements, Action finalOperation)
    {
         if (this.Visibility == Visibility.Visible
                || beingShown)
        {
            return;
        }

        beingShown = true;

        // The elements are kept so Hide can show them again later.
        uielementsRef = uielements;

        if (!string.IsNullOrEmpty(loaderLabel))
        {
            this.Message = loaderLabel;
        }

        // A fresh source per call; CancelPending before the delay ends prevents the overlay from
        // appearing and skips finalOperation.
        var cts = cancellationTokenSource = new CancellationTokenSource();

        try
        {
            var TASK_DELAY = 
                    Task.Delay(milliSecLatency, cts.Token);

            await TASK_DELAY;

            if (!cts.Token.IsCancellationRequested)
            {
                WpfUtil.SetVisibility(true, this);

                if (!CollectionUtil.IsListNullOrEmpty(uielementsRef))
                {
                    WpfUtil.SetVisibility(false, uielementsRef);
                }

                if (finalOperation != null) finalOperation();
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Cancels any pending show, hides the overlay and optionally restores the elements hidden
    /// under it.
    /// </summary>
    public void Hide(bool showBackingUIElements)
    {
        CancelPending();

        WpfUtil.SetVisibility(false, this);

        if (showBackingUIElements && !CollectionUtil.IsListNullOrEmpty(uielementsRef))
        {
            WpfUtil.SetVisibility(true, uielementsRef);
        }
    }

    public void CancelPending()
    {
        cancellationTokenSource?.Cancel();

        // Resetting the flag allows a new ShowAfterDelay call even if an earlier delay is still
        // pending.
        beingShown = false;
    }
    #endregion
}
