/*
 * Edits a play-sound action, letting the user pick either a custom sound file or a built-in system
 * sound with two radio buttons. ShowPropertiesOverride loads the action's values into the
 * controls, GetPropertyChangesOverride records each differing value as a named old/new pair, and
 * Apply writes the controls back into the action. Only the value for the selected mode is compared
 * or written, so the other mode's stored value is left untouched. The file picker and system sound
 * list are shown or hidden to match the selected radio button.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using System;
using System.IO;
using System.Windows;
using Morph.Wpf.Common.Utils;

namespace Morph.Actions;

/// <summary>
/// Interaction logic for PlaySoundActionControl.xaml
/// </summary>
internal partial class PlaySoundActionControl
{
    public PlaySoundActionControl()
    {
        InitializeComponent();
        // The file picker opens in the Media folder under the Windows directory, and only when
        // that folder exists; otherwise the picker keeps its own default.
        var systemSoundDirPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Media");
        if (Directory.Exists(systemSoundDirPath))
        {
            ctlFilePath.DefaultInitialPath = systemSoundDirPath;
        }
    }



    public new PlaySoundAction CastedAction => (PlaySoundAction)Action;

    public override void ShowPropertiesOverride()
    {
        CustomSound = CastedAction.CustomSound;
        FilePath = CastedAction.FilePath.Clone();
        SystemSound = CastedAction.SystemSound;
        // Radio buttons set above don't refresh visibility while isRefreshing, so it is done
        // once here.
        SetAvailabilityOfControls();
    }

    public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
    {
        if (CustomSound != CastedAction.CustomSound)
        {
            propertyChanges.AddItem(nameof(PlaySoundAction.CustomSound), CastedAction.CustomSound, CustomSound);
        }
        // The path is compared only in custom-file mode, matching Apply, so an edited path while a
        // system sound is selected is not reported.
        if (CustomSound && !FilePath.Equals(CastedAction.FilePath))
        {
            propertyChanges.AddItem(nameof(PlaySoundAction.FilePath), CastedAction.FilePath, FilePath);
        }
        if (!CustomSound && SystemSound != CastedAction.SystemSound)
        {
            propertyChanges.AddItem(nameof(PlaySoundAction.SystemSound), CastedAction.SystemSound, SystemSound);
        }
    }

    public override void Apply()
    {
        CastedAction.CustomSound = CustomSound;
        if (CustomSound)
        {
            CastedAction.FilePath = FilePath;
        }
        else
        {
            CastedAction.SystemSound = SystemSound;
        }
    }



    //
    //  Controls
    //

    private void SetAvailabilityOfControls()
    {
        WpfUtil.SetVisibility(CustomSound, ctlFilePath);
        WpfUtil.SetVisibility(!CustomSound, cboSystemSound);
        Container.Resize();
    }

    public bool CustomSound
    {
        get => rbFile.IsChecked!.Value;
        // Both buttons are set so exactly one is checked, keeping the getter's reading of rbFile
        // alone consistent.
        set
        {
            rbFile.IsChecked = value;
            rbSystem.IsChecked = !value;
        }
    }

    public SystemSoundType SystemSound
    {
        get => cboSystemSound.SelectedEnumValue<SystemSoundType>();
        set => cboSystemSound.Initialize(value);
    }

    private TypifiedPath FilePath
    {
        get => ctlFilePath.TypifiedPath;
        set => ctlFilePath.SetTypifiedPathWithColumnNames(value, GetFirstInput());
    }

    /// <summary>
    /// Both handlers skip work while isRefreshing is set; ShowPropertiesOverride updates visibility
    /// once afterwards instead.
    /// </summary>
    private void rbSystem_Checked(object sender, RoutedEventArgs e)
    {
        if (!isRefreshing)
        {
            SetAvailabilityOfControls();
        }
    }

    private void rbFile_Checked(object sender, RoutedEventArgs e)
    {
        if (!isRefreshing)
        {
            SetAvailabilityOfControls();
        }
    }
}
