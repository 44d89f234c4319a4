namespace Views
{
    /// <summary>
    /// The desktop's base dialog window (013 App.Controls.BaseWindow) under the name the 010 pages place it by.
    /// </summary>
    internal class BaseWindow : App.Controls.BaseWindow
    {
    }
}
