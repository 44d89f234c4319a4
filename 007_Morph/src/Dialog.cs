using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Morph {
/// <summary>
/// Base for modal dialogs: fixed size that fits its content, no taskbar entry, and, while loaded,
/// input to the main window is blocked through IAppMainWindow.
/// </summary>
class Dialog : Window
{
    public bool ShouldBlockMainWindow { get; set; } = true;

    public static Window MainWindow { get; set; } = null;
    public static ImageSource DefaultIcon { get; set; } = null;

    public static Action<Exception /*exception*/, string /*operation*/, string /*fileName*/> ExceptionHandlerCallback { get; set; } = null;
    
    public Dialog()
    {
        SnapsToDevicePixels = true;
        UseLayoutRounding = true;
    }

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);

        ResizeMode = ResizeMode.NoResize;
        SizeToContent = SizeToContent.WidthAndHeight;

        ShowInTaskbar = false;
        WindowStyle = WindowStyle.SingleBorderWindow;

        UseLayoutRounding = true;
        SnapsToDevicePixels = true;

        WindowStartupLocation = WindowStartupLocation.CenterScreen;

        if(DefaultIcon != null)
            Icon = DefaultIcon;

        TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);

        try
        {
            // Only an existing Owner is kept; the main window is adopted only once loaded, and any
            // failure to set it is ignored so the dialog still opens unowned.
            if(Owner == null && MainWindow != null && MainWindow.IsLoaded)
                Owner = MainWindow;
        }
        catch(Exception)
        {
        }

        // Blocking waits for Loaded so that it runs only once the dialog is really on screen;
        // OnClosed undoes it.
        Loaded += window_Loaded;
    }

    protected override void OnClosed(EventArgs e)
    {
        // This check mirrors the one in window_Loaded so that every BlockInput is matched by an
        // UnblockInput; if the flag or MainWindow change in between, the main window can stay
        // blocked.
        if(ShouldBlockMainWindow && MainWindow != null && MainWindow.IsLoaded)
        {
            IAppMainWindow appWindow = MainWindow as IAppMainWindow;
            if(appWindow != null)
                appWindow.UnblockInput();
        }

        // Handing activation back to the owner keeps focus from going to some other application
        // after close.
        if(Owner != null)
            Owner.Activate();

        base.OnClosed(e);
    }

    private void window_Loaded(object sender, RoutedEventArgs e)
    {
        if(ShouldBlockMainWindow && MainWindow != null && MainWindow.IsLoaded)
        {
            IAppMainWindow appWindow = MainWindow as IAppMainWindow;
            if(appWindow != null)
                appWindow.BlockInput();
        }

        // Зафиксировано с помощью Dump-файла, что MsgBox центрируется относительно
        // выделенного окна, но выделенное окно относится к другому монитору.
        // Поэтому выставляем MsgBox по центру родителя в том случае, когда они (родитель и сам MsgBox)
        // показаны на разных мониторах. Гарантирует, что MsgBox не будет показан на неправильном мониторе
        if(!Morph.Wpf.Common.Utils.WpfUtil.AreWindowsOnSameMonitor(this, Owner))
            Morph.Wpf.Common.Utils.WpfUtil.CenterOwner(this);

        // Layout rounding is turned off again for resizable dialogs, since OnInitialized set it on
        // for all of them.
        if(ResizeMode == ResizeMode.CanResize || ResizeMode == ResizeMode.CanResizeWithGrip) {
            UseLayoutRounding = false;
        }
    }

    /// <summary>
    /// GUI-типы заменяют имена элементов в XAML в компилированных строках,
    /// если в отчуждаемом коде есть вызовы Find методов с именами элементов.
    /// Чтобы визуальный интерфейс продолжал работать при переименовании элементов,
    /// следует применить метод <example>ControlsUtil.ApplyTemplate</example> к XAML-файлу.
    /// </summary>
    protected void ApplyTemplate<T>(string templateName, params string[] exceptNames) where T : Control
    {
        Util.ControlsUtil.ApplyTemplate<T>(this, templateName, exceptNames);
    }
    
    /// <summary>
    /// GUI-типы заменяют имена элементов в XAML в компилированных строках,
    /// если в отчуждаемом коде есть вызовы Find методов с именами элементов.
    /// Чтобы визуальный интерфейс продолжал работать при переименовании элементов,
    /// следует применить метод <example>ControlsUtil.ApplyTemplate</example> к XAML-файлу.
    /// </summary>
    protected void ApplyTemplateExceptTypes<T>(string templateName, params Type[] exceptTypes) where T : Control
    {
        Util.ControlsUtil.ApplyTemplateExceptTypes<T>(this, templateName, exceptTypes);
    }

    protected string Localize(string str)
    {
        return CSContracts.Localization.Localizer.Localize(this, str);
    }

    /// <summary>
    /// The file name is always passed as an empty string; nothing is reported if no callback is
    /// set.
    /// </summary>
    protected static void HandleException(Exception ex, string operation = null) {
      ExceptionHandlerCallback?.Invoke(ex, operation, string.Empty);
    }
}
}
