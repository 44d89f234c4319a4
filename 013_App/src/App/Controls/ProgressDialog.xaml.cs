/*
 * A modal progress window that can appear after a delay. StartTimer creates a timer whose first
 * tick stops it and opens the dialog, unless CloseDialog has already run. CloseDialog marks the
 * dialog as closed and stops the timer, so work that finishes before the delay never shows the
 * window. The cancel button appears only when a CancellationTokenSource is passed in; clicking it
 * cancels the source, closes the window and then runs the Completed callback.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Morph.Wpf.Common.Utils;

namespace App.Controls;

internal sealed partial class ProgressDialog : Window
{
    private Action completed;
    private DispatcherTimer timer;
    private bool isClosed;
    private readonly CancellationTokenSource cancellation;

    public ProgressDialog(string message, Window owner, CancellationTokenSource cancellation = null)
    {
        Owner = owner;
        InitializeComponent();
        this.cancellation = cancellation;
        viewModel.Message = message;
        WpfUtil.SetVisibility(this.cancellation != null, cancelButton);
    }

    public Action Completed
    {
        get => completed;
        set => completed = value;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        WpfUtil.CenterOwner(this);
    }

    private void OnCancelClick(object sender, RoutedEventArgs e)
    {
        cancellation?.Cancel();
        Close();
        Completed?.Invoke();
    }

    private void OnTimerTick(object sender, EventArgs e)
    {
        timer.Stop();
        if (!isClosed)
        {
            // ShowDialog blocks until the dialog closes, so the timer is stopped before it.
            ShowDialog();
        }
        else
        {
            Close();
        }
    }

    public void StartTimer(int interval)
    {
        timer = ControlFactory.CreateTimer(interval, true, OnTimerTick);
    }

    public void CloseDialog()
    {
        isClosed = true;
        timer?.Stop();
        Close();
    }
}
