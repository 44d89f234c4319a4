/*
 * Reports an exception to the user in a modal, resizable window that shows an error icon, a short
 * message and a details box with the exception's message, type and stack trace, plus those of its
 * immediate inner exception. Callers use the static ShowExceptionDialog, which sets Title, Message
 * and Exception before ShowDialog. window_Loaded reads those properties, so they must be set
 * before the window loads. The static IsShown flag, shared by every instance, is true from load
 * until close.
 */
namespace Morph
{
  using System.Runtime.CompilerServices;
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Media;
  using Morph.CSContracts.Localization;
  using System.Windows.Input;
  using Morph.Wpf.Common.Utils;
  using System.Windows.Interop;
  using System.Windows.Media.Imaging;
  using AnalysisPanels;
internal class ExceptionDialog : LocalizableWindow, global::System.Windows.Markup.IComponentConnector
{
  public string Message { get; set; } = string.Empty;

  public ExceptionDialog()
  {
    try
    {
      this.InitializeComponent();
      this.Loaded += this.window_Loaded;
      // Int32Rect.Empty takes the whole system error icon rather than a cropped region. An
      // InvalidOperationException thrown anywhere in this block is swallowed, so the dialog is
      // still constructed.
      this.imgIcon.Source =(ImageSource)Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Error.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
    }
    catch (InvalidOperationException)
    {
      /* ignored */
    }
  }

  public System.Exception Exception { get; set; }

  protected override void OnInitialized(EventArgs e)
  {
    base.OnInitialized(e);
    this.ResizeMode = ResizeMode.CanResizeWithGrip;
  }

  protected override void OnClosed(EventArgs e)
  {
    base.OnClosed(e);
    // Cleared on close so IsShown stays true only while a dialog is open.
    IsShown = false;
  }

  private void window_Loaded(object sender, RoutedEventArgs e)
  {
    WpfUtil.RemoveWindowMinimizeButton(this);
    WpfUtil.RemoveWindowMaximizeButton(this);
    this.tbMessage.Text = this.Message;
    if (Exception != null)
    {
      // Without an exception only the message text is filled in, and the details box keeps its
      // initial content.
      this.txtDetails.Text = Exception.Message + "\n";
      this.txtDetails.Text += Localize("  Type: ") + this.Exception.GetType()?.ToString() + "\n";
      this.txtDetails.Text += Localize("  Stack:") + "\n" + this.Exception.StackTrace;

      // Only one level of nesting is written out; an inner exception's own InnerException is not
      // shown.
      if (Exception.InnerException != null)
      {
        this.txtDetails.Text += "\n\n" + Localize("Underlying Error:") + "\n";
        this.txtDetails.Text += Exception.InnerException.Message + "\n";
        this.txtDetails.Text += Localize("  Type: ") + Exception.InnerException.GetType() + "\n";
        this.txtDetails.Text += Localize("  Stack:") + "\n" + Exception.InnerException.StackTrace;
      }
    }

    IsShown = true;
  }

  private void btnClose_Click(object sender, RoutedEventArgs e)
  {
    this.Close();
  }

  public static void ShowExceptionDialog(System.Exception ex, string title = null, string message = null)
  {
    try
    {
      // Clearing the application-wide override cursor keeps a wait cursor set elsewhere from
      // staying over the dialog.
      Mouse.OverrideCursor = null;

      ExceptionDialog dlg = new ExceptionDialog();
      dlg.Owner = null;
      // A null or empty title or message falls back to a localized default, so passing "" behaves
      // like passing null.
      dlg.Title = string.IsNullOrEmpty(title) ? Localizer.Localize<ExceptionDialog>("An Exception occurred") : title;
      dlg.Message = string.IsNullOrEmpty(message) ? Localizer.Localize<ExceptionDialog>("An Exception occurred:") : message;
      dlg.Exception = ex;
      // Blocks until the user closes the window; an InvalidOperationException from creating or
      // showing it is swallowed, so the caller just continues.
      dlg.ShowDialog();
    }
    catch (InvalidOperationException)
    {
      /* ignored */
    }
  }

  public static bool IsShown { get; private set; }

  /// <summary>
  /// The _contentLoaded guard makes repeated calls return early, so the XAML layout is loaded into
  /// this window at most once.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
  public void InitializeComponent()
  {
    if (_contentLoaded)
    {
      return;
    }
    _contentLoaded = true;
    System.Uri resourceLocater = new System.Uri("/Morph;component/dialogs/exceptiondialog.xaml", System.UriKind.Relative);
    #pragma warning disable 1591
    global::System.Windows.Application.LoadComponent(this, resourceLocater);

    #pragma warning restore 1591
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
  internal global::System.Delegate _CreateDelegate(global::System.Type delegateType, string handler)
  {
    return global::System.Delegate.CreateDelegate(delegateType, this, handler);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
  [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
  void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
  {
    // Each connection id binds one named XAML element to its field, and id 4 also hooks the close
    // button's Click handler. An unrecognised id only sets _contentLoaded.
    switch (connectionId)
    {
      case 1:
        this.imgIcon = ((Image)(target));
        return;
      case 2:
        this.tbMessage = ((TextBlock)(target));
        return;
      case 3:
        this.txtDetails = ((TextBox)(target));
        return;
      case 4:
        this.btnClose = ((Button)(target));

        #line 56 "..\..\..\dialogs\ExceptionDialog.xaml"
        this.btnClose.Click += new System.Windows.RoutedEventHandler(this.btnClose_Click);

        #line default
        #line hidden
        return;
    }
    this._contentLoaded = true;
  }
    internal global::System.Windows.Controls.Image imgIcon;

    internal global::System.Windows.Controls.TextBlock tbMessage;

    internal global::System.Windows.Controls.TextBox txtDetails;

    internal global::System.Windows.Controls.Button btnClose;

    private bool _contentLoaded;
}
}

namespace AnalysisPanels
{
  public enum ShellWindowKind { ErrorsDialog, Sidebar, Launcher }

  public enum ShowErrorScope { Normal, ParametersOnly, ParametersExceptCurrent }
  internal enum DockSide {Left, Right}
}
