using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Morph.Progress;

/// <summary>
/// Interaction logic for ProgressIndicator.xaml
/// </summary>
internal partial class ProgressIndicator
{
    #region Fields

    /// <summary>
    /// The default delay to show (or hide) the control.
    /// </summary>
    public const int DefaultDelay = 50;

    /// <summary>
    /// Used to cancel displaying the control if hiding needs to be done while awaiting.
    /// </summary>
    private CancellationTokenSource? _ctsProgress;

    /// <summary>
    /// The controls to hide (if <see cref="Keep"/>hiding is requested).
    /// </summary>
    private UIElement[]? _hideControls;

    /// <summary>
    /// Stating whether the progress indicator is showing (or being delayed to show).
    /// </summary>
    private bool _isShowingProgress;

    #endregion

    #region Ctor

    /// <summary>
    /// Initializes a new instance of <see cref="ProgressIndicator"/>.
    /// </summary>
    public ProgressIndicator()
    {
        InitializeComponent();
        // Setting the property, rather than only the textblock, also collapses the empty
        // textblock.
        Text = string.Empty;
    }

    #endregion

    #region Public properties

    /// <summary>
    /// The text to show in the bottom right corner (or the textblock should be hidden).
    /// </summary>
    public string Text
    {
        get => tbText.Text;
        set
        {
            tbText.Text = value;
            WpfUtil.SetVisibility(!string.IsNullOrEmpty(tbText.Text), tbText);
        }
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Shows the control within the given delay. If it's sooner cancelled, it's not shown at all.
    /// </summary>
    /// <param name="text">Text to show in the bottom right corner (or nothing if empty).</param>
    /// <param name="delay">The delay. If the 'action' is performed before the delay elapses, the control is not shown at all.</param>
    /// <param name="hideControls">The controls to hide before starting the action (e.g. on large and complicated tab strips you might want to hide the whole containing scrollviewer).</param>
    /// <param name="shownCallback">Callback to call when the control is shown.</param>
    public async void Show(string? text = "", int delay = DefaultDelay, UIElement[]? hideControls = null, Action? shownCallback = null)
    {
        // The method is async void, so every exception must be caught here or it would escape to
        // the dispatcher.
        try
        {
            //just in case
            if (Visibility == Visibility.Visible)
            {
                return;
            }

            //just in case
            if (_isShowingProgress)
            {
                return;
            }

            // The flag is set before the await so that a second Show during the delay returns
            // early.
            _isShowingProgress = true;
            _hideControls = hideControls;
            if (!string.IsNullOrEmpty(text))
            {
                // An empty text keeps whatever text was shown before.
                Text = text;
            }

            var cts = new CancellationTokenSource();
            _ctsProgress = cts;

            // A Cancel during the delay throws OperationCanceledException, which is swallowed
            // below, so a quick Hide means the control never appears.
            await Task.Delay(delay, cts.Token);

            // The token is checked again because Cancel may have been called after the delay
            // completed but before this continuation ran.
            if (!cts.Token.IsCancellationRequested)
            {
                WpfUtil.SetVisibility(true, this);

                if (!_hideControls.IsListNullOrEmpty())
                {
                    WpfUtil.SetVisibility(false, _hideControls!);
                }

                shownCallback?.Invoke();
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
    /// Hides the progress indicator.
    /// </summary>
    /// <param name="showHiddenControls">Whether to show the hidden controls again.</param>
    public void Hide(bool showHiddenControls = true)
    {
        // Cancel runs first so that a Show still waiting on its delay does not make the control
        // visible after it has been hidden.
        Cancel();

        WpfUtil.SetVisibility(false, this);
        if (showHiddenControls && !_hideControls.IsListNullOrEmpty())
        {
            // Controls from the last Show are restored. The stored array is not cleared, so a
            // later Hide shows them again.
            WpfUtil.SetVisibility(true, _hideControls!);
        }
    }

    /// <summary>
    /// Cancels the indicator processing.
    /// </summary>
    public void Cancel()
    {
        _ctsProgress?.Cancel();
        _isShowingProgress = false;
    }

    #endregion
}
