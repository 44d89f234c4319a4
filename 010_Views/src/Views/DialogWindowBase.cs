/*
 * Serves as the base window for dialogs that share one parent window, icon and error-reporting
 * callback, all held in static fields that every instance reads. When initialized, each dialog
 * fixes its window chrome and adopts the shared parent as owner if that parent is loaded. When
 * loaded, it strips caption buttons from resizable subclasses, blocks input on the parent if it is
 * a BlockableWindow, and recenters on the owner when the two are on different monitors. OnClosed
 * undoes the block and reactivates the owner, so blocking and unblocking are paired through
 * BlocksInput and the same parent checks.
 */
namespace Views;

internal class DialogWindowBase : System.Windows.Window
{
    /// <summary>
    /// Shared by every dialog, so it should be set before any dialog is initialized if dialogs are
    /// to be owned by it.
    /// </summary>
    private static System.Windows.Window parentWindow;
    private static System.Windows.Media.ImageSource icon;
    /// <summary>
    /// Called with an exception, a message and a third string. ReportError always passes an empty
    /// string as the third argument, and errors are dropped while this is null.
    /// </summary>
    private static System.Action<System.Exception, System.String, System.String> errorReporter;
    /// <summary>
    /// Defaults to true. It is read on Loaded and again in OnClosed, so changing it while the
    /// dialog is open can leave the parent blocked.
    /// </summary>
    private System.Boolean blocksInput = true;

    public DialogWindowBase()
    {
        base.SnapsToDevicePixels = true;
        base.UseLayoutRounding = true;
    }

    public static System.Windows.Window GetParentWindow()
    {
        return DialogWindowBase.parentWindow;
    }

    public static void SetParentWindow(System.Windows.Window window)
    {
        DialogWindowBase.parentWindow = window;
    }

    public static System.Windows.Media.ImageSource GetIcon()
    {
        return DialogWindowBase.icon;
    }

    public static void SetIcon(System.Windows.Media.ImageSource imageSource)
    {
        DialogWindowBase.icon = imageSource;
    }

    public static System.Action<System.Exception, System.String, System.String> GetErrorReporter()
    {
        return DialogWindowBase.errorReporter;
    }

    public static void SetErrorReporter(System.Action<System.Exception, System.String, System.String> reporter)
    {
        DialogWindowBase.errorReporter = reporter;
    }

    public System.Boolean BlocksInput
    {
        get
        {
            return this.blocksInput;
        }
        set
        {
            this.blocksInput = value;
        }
    }

    protected virtual System.Boolean HasMinimizeButton()
    {
        return false;
    }

    protected virtual System.Boolean HasMaximizeButton
    {
        get
        {
            return false;
        }
    }

    protected override void OnInitialized(System.EventArgs e)
    {
        base.OnInitialized(e);
        // These values are applied after base initialization and replace any earlier values for
        // the same properties.
        base.ResizeMode = System.Windows.ResizeMode.NoResize;
        base.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
        base.ShowInTaskbar = false;
        base.WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
        base.UseLayoutRounding = true;
        base.SnapsToDevicePixels = true;
        base.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

        if (DialogWindowBase.GetIcon() != null)
        {
            base.Icon = DialogWindowBase.GetIcon();
        }

        System.Windows.Media.TextOptions.SetTextFormattingMode(this, System.Windows.Media.TextFormattingMode.Display);

        try
        {
            // Only an unset owner is filled in, and only by a parent that is already loaded. Any
            // exception from the assignment is swallowed, so the dialog still opens without an
            // owner.
            if (base.Owner == null && DialogWindowBase.GetParentWindow() != null && DialogWindowBase.GetParentWindow().IsLoaded)
            {
                base.Owner = DialogWindowBase.GetParentWindow();
            }
        }

        catch (System.Exception)
        {
        }

        base.Loaded += (sender, args) =>
        {
            // The check runs only when a subclass has made the window resizable, because NoResize
            // windows show no minimize or maximize button anyway.
            if (base.ResizeMode != System.Windows.ResizeMode.NoResize)
            {
                if (!this.HasMaximizeButton)
                {
                    Morph.Wpf.Common.Utils.WpfUtil.RemoveWindowMaximizeButton(this);
                }

                if (!HasMinimizeButton())
                {
                    Morph.Wpf.Common.Utils.WpfUtil.RemoveWindowMinimizeButton(this);
                }
            }

            // Matches the checks in OnClosed, so a block made here is lifted on close as long as
            // the parent stays loaded.
            if (this.BlocksInput && DialogWindowBase.GetParentWindow() != null && DialogWindowBase.GetParentWindow().IsLoaded && DialogWindowBase.GetParentWindow() is BlockableWindow x)
            {
                x.BlockInput();
            }

            // If the dialog opened on a different monitor from its owner, for example centered on
            // another screen, it is moved to center over the owner.
            if (!Morph.Wpf.Common.Utils.WpfUtil.AreWindowsOnSameMonitor(this, base.Owner))
            {
                Morph.Wpf.Common.Utils.WpfUtil.CenterOwner(this);
            }

            if (base.ResizeMode == System.Windows.ResizeMode.CanResize || base.ResizeMode == System.Windows.ResizeMode.CanResizeWithGrip)
            {
                base.UseLayoutRounding = false;
            }
        };
    }

    protected override void OnClosed(System.EventArgs e)
    {
        if (this.BlocksInput && DialogWindowBase.GetParentWindow() != null && DialogWindowBase.GetParentWindow().IsLoaded)
        {
            if (DialogWindowBase.GetParentWindow() is BlockableWindow blockableWindow)
            {
                blockableWindow.UnblockInput();
            }
        }

        // Reactivating the owner hands focus back to it once the dialog is gone.
        base.Owner?.Activate();
        base.OnClosed(e);
    }

    protected void ApplyStyles<T>(System.String styleKey, params System.String[] exceptNames) where T : System.Windows.Controls.Control
    {
        WpfHelpers.ReplaceTemplatesExcept<T>(this, styleKey, exceptNames);
    }

    protected void ApplyStyleTypes<T>(System.String styleKey, System.Type[] exceptTypes) where T : System.Windows.Controls.Control
    {
        WpfHelpers.ReplaceTemplatesExceptTypes<T>(this, styleKey, exceptTypes);
    }

    protected System.String LocalizeText(System.String text)
    {
        return Morph.CSContracts.Localization.Localizer.Localize(this, text);
    }

    /// <summary>
    /// Static, so it can be called without an instance; it does nothing while no reporter is set.
    /// </summary>
    protected static void ReportError(System.Exception exception, System.String message)
    {
        DialogWindowBase.GetErrorReporter()?.Invoke(exception, message, System.String.Empty);
    }
}
