using System;
using System.Windows;
using Views;

namespace Morph;

/// <summary>
/// Dialog used to show the user the application version a project was created with and the current application version
/// </summary>
internal partial class ProjectEarlierVersionDialog : DialogWindowBase
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ProjectEarlierVersionDialog"/> class.
    /// </summary>
    public ProjectEarlierVersionDialog()
    {
        InitializeComponent();
    }

    protected override void OnInitialized(EventArgs e)
    {
        // Unlike in PreferencesDialog, the size mode is set before base initialization runs.
        SizeToContent = SizeToContent.Height;
        base.OnInitialized(e);
    }

    private void window_Loaded(object sender, RoutedEventArgs e)
    {
        // Only major, minor and build are shown, so 2.5.3.1200 is displayed as "2.5.3". Both
        // versions must be set before Loaded fires, otherwise this throws on null.
        tbProjectAppVersion.Text = $"{ProjectAppVersion.Major}.{ProjectAppVersion.Minor}.{ProjectAppVersion.Build}";
        tbCurrentAppVersion.Text = $"{CurrentAppVersion.Major}.{CurrentAppVersion.Minor}.{CurrentAppVersion.Build}";
    }

    private void btnSave_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }

    /// <summary>
    /// Shows the specified dialog
    /// </summary>
    public static bool ShowDialog(Version projectAppVersion, Version currentAppVersion, Window owner = null)
    {
        // The versions are set through the initializer because the property setters are private.
        // Only this factory method can supply them.
        var dlg = new ProjectEarlierVersionDialog {ProjectAppVersion = projectAppVersion, CurrentAppVersion = currentAppVersion, Owner = owner};
        // Cancel or the window close button leave DialogResult null, which is returned as false.
        // Only Save returns true.
        return dlg.ShowDialog().GetValueOrDefault();
    }

    /// <summary>
    /// Gets the version of the app which was used to create the project
    /// </summary>
    public Version ProjectAppVersion {get; private set;}

    /// <summary>
    /// Gets the version of the app which is used to load the project
    /// </summary>
    public Version CurrentAppVersion {get; private set;}
}
