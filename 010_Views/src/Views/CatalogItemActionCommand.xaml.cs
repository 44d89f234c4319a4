/*
 * Links a catalog item command to two toggles. The primary toggle holds the reload-on-completion
 * flag and the secondary toggle holds the always-prompt flag, and each flag is cleared whenever
 * its toggle is disabled.
 */
using Morph.CSContracts.Catalog.Commands;
using Morph.Wpf.Common.Utils;

namespace Views;

/// <summary>
///     Interaction logic for CatalogItemActionCommand.xaml
/// </summary>
internal sealed partial class CatalogItemCommandView : CatalogCommandControl
{
    public CatalogItemCommandView( CatalogItemCommandBase commandBase ) : base( commandBase )
    {
        InitializeComponent();
    }

    protected override void SetIsRunCommand( bool isEnabled )
    {
        WpfUtil.EnableControls( isEnabled, PrimaryToggle );

        if( !isEnabled )
        {
            // A disabled toggle can't stay checked
            SetReloadOnCompletion( false );
        }
    }

    /// <summary>
    /// Does for the secondary toggle what SetIsRunCommand does for the primary one: disabling it
    /// also unchecks it, so the always-prompt setting can't stay on while the toggle can't be
    /// changed.
    /// </summary>
    protected override void SetIsRefreshable( bool isEnabled )
    {
        WpfUtil.EnableControls( isEnabled, SecondaryToggle );

        if( !isEnabled )
        {
            SetAlwaysPrompt( false );
        }
    }

    protected override bool GetReloadOnCompletion()
    {
        // Reading .Value requires the toggle to be checked or unchecked, never in the
        // indeterminate (null) state.
        return PrimaryToggle.IsChecked.Value;
    }

    protected override void SetReloadOnCompletion( bool value )
    {
        PrimaryToggle.IsChecked = value;
    }

    protected override bool GetAlwaysPrompt()
    {
        return SecondaryToggle.IsChecked.Value;
    }

    protected override void SetAlwaysPrompt( bool value )
    {
        SecondaryToggle.IsChecked = value;
    }
}
