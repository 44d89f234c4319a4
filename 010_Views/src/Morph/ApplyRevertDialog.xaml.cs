/*
 * Shows a modal prompt that lets the user either apply or revert the pending changes of an
 * IShowPropertiesView. ShowApplyRevertDialog creates it, makes the window that contains the
 * control its owner, shows it modally and returns Success to the caller. Apply closes the dialog
 * first and then takes its result from the control's Apply call. Revert closes the dialog, reverts
 * the control and always reports success.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

using Morph.CSContracts;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph;

/// <summary>
/// Interaction logic for ApplyRevertDialog.xaml
/// </summary>
internal partial class ApplyRevertDialog
{
  private readonly IShowPropertiesView _control;
  private readonly bool                _showPropertiesOnRevert;

  #region Constructors and Destructors
  public ApplyRevertDialog(IShowPropertiesView control, bool showPropertiesOnRevert)
  {
    InitializeComponent();
    _control               = control;
    this._showPropertiesOnRevert = showPropertiesOnRevert;
    Title                  = AppUtil.GetApplicationProductName();
    // The dialog icon is built from the system warning icon's handle, with no cropping and default
    // sizing.
    imgIcon.Source = Imaging.CreateBitmapSourceFromHIcon(SystemIcons.Warning.Handle, Int32Rect.Empty,
                                                         BitmapSizeOptions.FromEmptyOptions());
  }

  #endregion

  #region Instance Properties
  /// <summary>
  /// Stays false when the dialog is closed without pressing either button, so the caller then sees
  /// a failure.
  /// </summary>
  public bool Success { get; private set; }
  #endregion

  #region Event Handling
  private void btnApply_Click(object sender, RoutedEventArgs e)
  {
    Close();
    // Close runs first and pending dispatcher work is processed before Apply. Success is still set
    // inside the handler, before the modal ShowDialog call returns.
    DispatcherUtils.DoEvents();
    Success = _control.Apply();
  }

  private void btnRevert_Click(object sender, RoutedEventArgs e)
  {
    Close();
    _control.Revert(_showPropertiesOnRevert);
    Success = true;
  }
  #endregion

  #region Instance Methods
  public static bool ShowApplyRevertDialog(IShowPropertiesView control, bool showPropertiesOnRevert)
  {
    var dlg = new ApplyRevertDialog(control, showPropertiesOnRevert)
              {
                Owner = Window.GetWindow((DependencyObject)control),
              };
    dlg.ShowDialog();
    return dlg.Success;
  }
  #endregion
}
