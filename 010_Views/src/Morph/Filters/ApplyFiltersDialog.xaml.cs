using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Morph.Filters;

/// <summary>
/// When using the Filter Control directly in an application, we can't automatically find a program icon for the MessageBox in the scenario when we want to revert all actions in
/// the work area to the state that existed right before the user started making changes via filters. Thus, we have this window to handle such MessageBox type situations.
/// </summary>
internal partial class ApplyFiltersDialog : Views.DialogWindowBase
{
    /// <summary>
    /// The constructor instantiates the window.
    /// </summary>
    public ApplyFiltersDialog()
    {
        InitializeComponent();

        // The system warning icon is converted into a WPF image source here because no program
        // icon is available in this setting.
        imgIcon.Source = Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Warning.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
    }

    /// <summary>
    /// This property is the window's result.
    /// </summary>
    public ApplyFiltersDialogResult Result { get; private set; }

    /// <summary>
    /// Event raised when this button is clicked.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnApplyAll_Click(object sender, RoutedEventArgs e)
    {
        // Each button records its choice before closing, so the value read after ShowDialog
        // returns matches the button pressed.
        Result = ApplyFiltersDialogResult.All;
        Close();
    }

    /// <summary>
    /// Event raised when this button is clicked.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnApply_Click(object sender, RoutedEventArgs e)
    {
        Result = ApplyFiltersDialogResult.Current;
        Close();
    }

    /// <summary>
    /// Event raised when this button is clicked.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnRevert_Click(object sender, RoutedEventArgs e)
    {
        Result = ApplyFiltersDialogResult.Revert;
        Close();
    }

    /// <summary>
    /// This method shows an instance of this class using the passed owner window.
    /// </summary>
    /// <param name="owner"></param>
    /// <returns></returns>
    public static ApplyFiltersDialogResult ShowApplyFiltersDialog(Window owner)
    {
        var dialog = new ApplyFiltersDialog() {Owner = owner};
        dialog.ShowDialog();
        // If the window is closed without a button, Result keeps its default enum value.
        return dialog.Result;
    }
}
