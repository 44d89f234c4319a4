using System;
using System.Windows;
using System.Windows.Media;

namespace Editors
{
  /// <summary>
  /// Base window for dialogues: fixed size, centred on the screen and owned by the main window when that is loaded.
  /// </summary>
  internal class DialogWindow : Window
  {
    public DialogWindow()
    {
    }


    #region Override methods

    /// <summary>
    /// Applied after base initialisation so these settings take precedence over values set in
    /// derived XAML.
    /// </summary>
    protected override void OnInitialized( EventArgs e )
    {
      base.OnInitialized( e );

      ResizeMode = ResizeMode.NoResize;
      SizeToContent = SizeToContent.WidthAndHeight;
      ShowInTaskbar = false;
      WindowStartupLocation = WindowStartupLocation.CenterScreen;
      WindowStyle = WindowStyle.SingleBorderWindow;

      UseLayoutRounding = true;
      Icon = Morph.Global.Icon;
      Background = Brushes.White;

      TextOptions.SetTextFormattingMode( this, TextFormattingMode.Display );

      // Owner is set only when the main window is loaded; otherwise the dialogue stays unowned.
      try
      {
        if ( Morph.Global.MainWindow.IsLoaded == true )
        {
          Owner = Morph.Global.MainWindow;
        }
      }
      catch ( Exception )
      {
        // setting the owner fails when the main window has been loaded once and then closed.
      }

      this.Loaded += this.Window_Loaded;
    }


    /// <summary>
    /// Unregistering only happens when the main window is loaded, mirroring the condition under
    /// which Window_Loaded registered it.
    /// </summary>
    protected override void OnClosed( EventArgs e )
    {
      if ( Morph.Global.MainWindow != null && Morph.Global.MainWindow.IsLoaded == true )
      {
        ( Morph.Global.MainWindow as global::App.IDialogOwner )?.OnMorphWindowDeactivated();
      }

      base.OnClosed( e );
    }


    /// <summary>
    /// Registers on the main window once this dialogue has loaded, paired with the unregister call
    /// in OnClosed.
    /// </summary>
    private void Window_Loaded( object sender, RoutedEventArgs e )
    {
      if ( Morph.Global.MainWindow != null && Morph.Global.MainWindow.IsLoaded == true ) // btw "IsLoaded" is not the same as "Loaded"!
      {
        ( Morph.Global.MainWindow as global::App.IDialogOwner )?.OnMorphWindowActivated();
      }
    }
    #endregion


    #region Utility methods

    /// <summary>
    /// Gives every control of type T in this window the template of the given resource key, except the named ones
    /// (the callers pass a button style key, such as "DialogButtonStyle").
    /// </summary>
    /// <typeparam name="T">Control type whose template is replaced.</typeparam>
    /// <param name="nameOfDataContextContainerProperty">The resource key of the template.</param>
    /// <param name="namesOfExceptionPaths">Names of the controls that keep their template.</param>
    protected void BindControl<T>( string nameOfDataContextContainerProperty, string[] namesOfExceptionPaths ) where T : System.Windows.Controls.Control
    {
      WpfHelpers.ReplaceTemplatesExcept<T>( this, nameOfDataContextContainerProperty, namesOfExceptionPaths );
    }


    protected void ReportError( Exception exception )
    {
      Morph.Global.HandleException( exception, null );
    }

    #endregion
  }
}
