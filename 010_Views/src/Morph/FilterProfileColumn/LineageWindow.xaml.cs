using System.Windows;

using Morph.CSContracts.Actions;

namespace Morph.FilterProfileColumn;

/// <summary>
/// The window brings up a graphical representation of the lineage for a specific action and column. The action parameter provides a handle to the action,
/// and the columnName parameter specifies the name of the column the lineage is being produced for.
/// </summary>
internal partial class LineageWindow : Window
{
    /// <summary>
    /// The constructor instantiates the window.
    /// </summary>
    public LineageWindow()
    {
        InitializeComponent();

        // The panel needs its work area before any lineage is shown, so this must run before the
        // second constructor calls ShowLineage.
        ctlLineage.SetWorkArea(Global.WorkArea);
        // Stored location and size are applied after InitializeComponent, overriding the XAML
        // defaults of 800 by 600.
        ReadSettings();
    }

    /// <summary>
    /// The constructor instantiates the window and shows the lineage.
    /// </summary>
    /// <param name="action"></param>
    /// <param name="columnName"></param>
    public LineageWindow(ActionBase action, string columnName) : this()
    {
        // The chained constructor has already set up the panel and restored placement, so the
        // lineage is shown into a ready window.
        ShowLineage(action, columnName);
    }

    /// <summary>
    /// This event raised when the window closes. It saves the window's state.
    /// </summary>
    /// <param name="e"></param>
    protected override void OnClosed(System.EventArgs e)
    {
        // Saving happens on close, so placement changes made while the window is open are stored
        // only once it closes.
        SaveSettings();
        base.OnClosed(e);
    }

    /// <summary>
    /// Shows the lineage for a specific action and column. Call this method if you yourself create an instance of this window.
    /// </summary>
    /// <param name="action">The action to show the lineage for.</param>
    /// <param name="columnName"></param>
    public void ShowLineage(ActionBase action, string columnName)
    {
        // Kept so Back can return to the step this window was opened for, whatever the panel has
        // moved to since.
        _action = action;

        tbInfo.Text = Morph.CSContracts.Localization.Localizer.Localize("Column:   ") + columnName;
        ctlLineage.ShowLineage(action, columnName);
    }

    private ActionBase _action;

    /// <summary>
    /// Goes back to the previous lineage step (upwards).
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnBack_Click(object sender, RoutedEventArgs e)
    {
        // Back always targets the action passed to the last ShowLineage call; before any such call
        // it is null.
        ctlLineage.NavigateToAction2(_action);
    }

    /// <summary>
    /// Closes the window.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnClose_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Reads the settings for this window, if any.
    /// </summary>
    private void ReadSettings()
    {
        Wpf.Common.Utils.ConfigurationUtil.ReadWindowLocationAndSize(this, Global.Configuration.LineageWindowLocationAndSize);
    }

    /// <summary>
    /// Saves the window's position and dimensions.
    /// </summary>
    private void SaveSettings()
    {
        Wpf.Common.Utils.ConfigurationUtil.SaveWindowLocationAndSize(this, Global.Configuration.LineageWindowLocationAndSize);
    }
}
