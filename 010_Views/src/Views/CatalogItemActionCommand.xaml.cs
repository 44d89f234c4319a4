using Morph.CSContracts.Catalog.Commands;
using Morph.Wpf.Common.Utils;

namespace Views;

/// <summary>
///     Interaction logic for CatalogItemActionCommand.xaml
/// </summary>
internal sealed partial class CatalogItemCommandView : CommandPageBase
{
    /// <summary>
    /// Wraps a catalog item command so its two flags show as the primary and secondary toggles.
    /// </summary>
    public CatalogItemCommandView( CatalogItemCommandBase commandBase ) : base( commandBase )
    {
        InitializeComponent();
    }

    protected override void OnPrimaryEnabledChanged( bool isEnabled )
    {
        WpfUtil.EnableControls( isEnabled, PrimaryToggle );

        if( !isEnabled )
        {
            // A disabled toggle can't stay checked
            SetPrimaryChecked( false );
        }
    }

    /// <summary>
    /// Disabling also unchecks, so a disabled secondary toggle never reports checked.
    /// </summary>
    protected override void OnSecondaryEnabledChanged( bool isEnabled )
    {
        WpfUtil.EnableControls( isEnabled, SecondaryToggle );

        if( !isEnabled )
        {
            SetSecondaryChecked( false );
        }
    }

    /// <summary>
    /// IsChecked is read as non-null, so the toggles must never be put in the indeterminate state.
    /// </summary>
    protected override bool GetPrimaryChecked()
    {
        return PrimaryToggle.IsChecked.Value;
    }

    protected override void SetPrimaryChecked( bool value )
    {
        PrimaryToggle.IsChecked = value;
    }

    protected override bool GetSecondaryChecked()
    {
        return SecondaryToggle.IsChecked.Value;
    }

    protected override void SetSecondaryChecked( bool value )
    {
        SecondaryToggle.IsChecked = value;
    }
}
