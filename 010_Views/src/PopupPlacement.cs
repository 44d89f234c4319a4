/// <summary>
/// The side of its target at which the quick tutorial shows a popup tip (QuickTutorialManager.ShowPopupTip).
/// </summary>
internal enum PopupPlacement
{
    Left,
    Right
}
