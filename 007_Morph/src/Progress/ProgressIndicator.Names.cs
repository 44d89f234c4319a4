#nullable enable

using System;
using System.Windows;

namespace Morph.Progress;

/// <summary>
/// The names under which the Workflow histogram filter shows and cancels the indicator: <see cref="Show"/> and
/// <see cref="Cancel"/>.
/// </summary>
internal partial class ProgressIndicator
{
    public void ShowAfterDelay(string? text = "", int delay = DefaultDelay, UIElement[]? hideControls = null, Action? shownCallback = null)
        => Show(text, delay, hideControls, shownCallback);

    public void CancelPending() => Cancel();
}
