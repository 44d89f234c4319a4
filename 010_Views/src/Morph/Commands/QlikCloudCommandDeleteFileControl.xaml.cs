/*
 * Edits the settings of a Qlik Cloud file command: an optional space, an optional app, a remote
 * file path and an option for when the file is not found. ShowProperties fills the controls from
 * the command, GetPropertyChanges records each property whose control value differs, and Apply
 * writes the control values back. The two checkboxes decide which space and app controls are
 * visible and whether their values are loaded, compared and applied. The browse button lists
 * remote files through QlikCloudDriver for the chosen space and app, and lets the user pick one.
 * _ctsFiles holds the cancellation source of the latest listing, and Dispose cancels it.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.Wpf.Common.Utils;
using Morph.Wpf.Common.Globals;
using Morph.DataDrivers.Qlik;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Commands;
using Views;

namespace Morph.Commands;

/// <summary>
/// Interaction logic for QlikCloudCommandDeleteFileControl.xaml
/// </summary>
internal partial class QlikCloudCommandDeleteFileControl : QlikCloudPropertyPanel
{
    // ====================================================== Attribute(s).
    CancellationTokenSource _ctsFiles;

    // ======================================================= Constructor(s).
    public QlikCloudCommandDeleteFileControl()
    {
        InitializeComponent();

        // The space control keeps only its list picker, and clearing it reloads the spaces.
        ctlSpaceName.HideTextOption();
        ctlSpaceName.HideFilterOption();
        ctlSpaceName.SetClearAction(ShowSpaces);

        ctlRemoteFilePath.HideListOption();
        // The browse picker awaits ShowFileBrowserDialog, which returns an empty string whenever
        // no file is picked.
        ctlRemoteFilePath.ShowAsyncInputPicker(Global.GetImageSource("file_browse.png"), Localize("Browse"), ShowFileBrowserDialog);

        // The FileNotFoundOption property casts SelectedIndex straight to the enum, so the listed
        // options must line up with the enum values by position.
        rsFileNotFoundOption.SetEnumOptionsExcept<QlikCloudFileNotFoundOption>(null);
    }

    public QlikCloudCommandDeleteFile CastedCommand
    {
        // The cast throws if the panel is attached to a command of another type.
        get { return (QlikCloudCommandDeleteFile)this.GetCommandBase(); }
    }

    public override void ShowProperties()
    {
        this.InSpace = this.CastedCommand.InSpace;
        this.SpaceName = this.CastedCommand.SpaceName.Clone();

        this.BoundToApp = this.CastedCommand.BoundToApp;

        this.RemoteFilePath = this.CastedCommand.RemoteFilePath.Clone();
        this.FileNotFoundOption = this.CastedCommand.FileNotFoundOption;

        // Visibility is set first; ShowSpaces and SetAppDefinition are async void, so this method
        // returns before spaces or the app definition finish loading.
        this.SetAvailabilityOfControls();
        this.ShowSpaces();
        this.SetAppDefinition();
    }

    public override void GetPropertyChanges(NamedItemCollection propertyChanges)
    {
            if (this.CastedCommand.InSpace != this.InSpace)
            {
                propertyChanges.AddItem(this.CastedCommand, "InSpace", this.CastedCommand.InSpace, this.InSpace);
            }
            // SpaceName counts as changed only while the space checkbox is on, which matches Apply
            // leaving the stored space name untouched when it is off.
            if (this.InSpace && (!this.CastedCommand.SpaceName.Equals(this.SpaceName)))
            {
                propertyChanges.AddItem(this.CastedCommand, "SpaceName", this.CastedCommand.SpaceName, this.SpaceName);
            }

            if (this.CastedCommand.BoundToApp != this.BoundToApp)
            {
                propertyChanges.AddItem(this.CastedCommand, "BoundToApp", this.CastedCommand.BoundToApp, this.BoundToApp);
            }
            // AppDefinition is compared under the same rule as SpaceName, gated by the app
            // checkbox.
            if (this.BoundToApp && (!this.CastedCommand.AppDefinition.Equals(this.AppDefinition)))
            {
                propertyChanges.AddItem(this.CastedCommand, "AppDefinition", this.CastedCommand.AppDefinition, this.AppDefinition);
            }

            if (!this.CastedCommand.RemoteFilePath.Equals(this.RemoteFilePath))
            {
                propertyChanges.AddItem(this.CastedCommand, "RemoteFilePath", this.CastedCommand.RemoteFilePath, this.RemoteFilePath);
            }

            if ((this.CastedCommand.FileNotFoundOption != this.FileNotFoundOption))
            {
                propertyChanges.AddItem(this.CastedCommand, "FileNotFoundOption", this.CastedCommand.FileNotFoundOption, this.FileNotFoundOption);
            }
    }

    public override void Apply()
    {
        this.CastedCommand.InSpace = this.InSpace;
        // With the checkbox off, the command keeps its previous space name rather than taking the
        // control's value.
        if (this.InSpace)
        {
            this.CastedCommand.SpaceName = this.SpaceName;
        }

        this.CastedCommand.BoundToApp = this.BoundToApp;
        if (this.BoundToApp)
        {
            this.CastedCommand.AppDefinition = this.AppDefinition;
        }

        this.CastedCommand.RemoteFilePath = this.RemoteFilePath;

        this.CastedCommand.FileNotFoundOption = this.FileNotFoundOption;
    }

    public override void Dispose()
    {
        // Call base class' Dispose:
        base.Dispose();

        // The null check covers the case where no file listing was ever started.
        _ctsFiles?.Cancel();

        this.ctlApp.Dispose();
    }

    public override QlikCloudDataConnector DataConnector
    {
        get { return base.DataConnector; }
        set 
        { 
            base.DataConnector = value;
            // Setting the connector passes false as the second argument, while UpdateDataConnector
            // passes the current BoundToApp value.
            this.ctlApp.SetDataConnector(value, false);
        }
    }

    public override void UpdateDataConnector()
    {
        this.ctlApp.SetDataConnector(this.DataConnector, this.BoundToApp);
        this.ShowSpaces();
    }

    // ====================================================== Private method(s).
    private void SetAvailabilityOfControls()
    {
        // Each message label shows only when its section is enabled and the label holds text; an
        // empty message hides it.
        WpfUtil.SetVisibility(this.BoundToApp && !string.IsNullOrEmpty(this.lblAppMessage.Text), this.lblAppMessage);
        WpfUtil.SetVisibility(this.InSpace && !string.IsNullOrEmpty(this.lblSpaceMessage.Text), this.lblSpaceMessage);

        WpfUtil.SetVisibility(this.InSpace, this.ctlSpaceName);
        WpfUtil.SetVisibility(this.BoundToApp, this.ctlApp);

        // Resize the control, in case contents have changed:
        GetActionContainer().Resize();
    }

    /// <summary>
    /// Visibility is refreshed after the await, so a message written to lblSpaceMessage during
    /// loading is shown. With InSpace off, only the refresh runs.
    /// </summary>
    private async void ShowSpaces()
    {
        if (this.InSpace)
        {
            await LoadSpacesAsync(this.ctlSpaceName, this.lblSpaceMessage);
        }

        SetAvailabilityOfControls();
    }

    private async void SetAppDefinition()
    {
        if (this.BoundToApp)
        {
            // The app control is loaded from a clone of the command's stored definition, not from
            // the control's current value.
            await this.ctlApp.SetAppDefinition(this.CastedCommand.AppDefinition.Clone());
        }
    }

    private bool InSpace
    {
        // Nullable<bool>.Value throws if the checkbox is ever in the indeterminate (null) state.
        get { return this.chkInSpace.IsChecked.Value; }
        set { this.chkInSpace.IsChecked = value; }
    }

    private TypifiedText SpaceName
    {
        get { return this.ctlSpaceName.TypifiedText; }
        set { this.ctlSpaceName.TypifiedText = value; }
    }

    private bool BoundToApp
    {
        get { return this.chkBoundToApp.IsChecked.Value; }
        set { this.chkBoundToApp.IsChecked = value; }
    }

    private QlikCloudAppDefinition AppDefinition
    {
        get { return this.ctlApp.AppDefinition; }
    }

    private TypifiedText RemoteFilePath
    {
        get { return this.ctlRemoteFilePath.TypifiedText; }
        // The path is shown together with the columns of the first input, so it may refer to them.
        set { this.ctlRemoteFilePath.SetValueWithColumns(value, GetFirstInput()); }
    }

    private QlikCloudFileNotFoundOption FileNotFoundOption
    {
        get { return (QlikCloudFileNotFoundOption)this.rsFileNotFoundOption.SelectedIndex; }
        set { this.rsFileNotFoundOption.SelectedIndex = (int)value; }
    }

    private void ctlApp_ShowAppsSuccess(object sender, EventArgs e)
    {
        this.lblAppMessage.Text = string.Empty;
        SetAvailabilityOfControls();
    }

    private void ctlApp_ShowAppsError(object sender, ExceptionEventArgs e)
    {
        // The exception is shown as the error text, and SetAvailabilityOfControls then makes the
        // label visible if the app section is on.
        this.lblAppMessage.SetTextAsError(e.GetException(), window: null, string.Empty);
        SetAvailabilityOfControls();
    }

    private void chkInSpace_CheckedUnchecked(object sender, RoutedEventArgs e)
    {
        SetAvailabilityOfControls();
        // Spaces are loaded on each check or uncheck; when unchecked, ShowSpaces only refreshes
        // visibility.
        ShowSpaces();
    }

    private void chkBoundToApp_CheckedUnchecked(object sender, RoutedEventArgs e)
    {
        SetAvailabilityOfControls();
        SetAppDefinition();
    }

    /// <summary>
    /// Returns the picked file name. It returns an empty string when there is no connector, when
    /// the space or app fails validation, when the picker is dismissed, when the listing is
    /// cancelled, or when an error occurs.
    /// </summary>
    private async Task<string> ShowFileBrowserDialog(string path)
    {
        if (this.DataConnector == null)
        {
            return string.Empty;
        }

        try
        {
            // Validate parentId for Space/App:
            if (this.InSpace)
            {
                if (!this.ctlSpaceName.ValidateValue(Localize("Select Qlik Cloud space"), null))
                {
                    return string.Empty;
                }
            }

            if (this.BoundToApp)
            {
                if (!this.ctlApp.Validate())
                {
                    return string.Empty;
                }
            }

            // Set cursor to notify user of change of this thread:
            Mouse.OverrideCursor = Cursors.Wait;

            // Each browse replaces the previous source, so Dispose can cancel only the latest
            // listing.
            this._ctsFiles = new();

            // Create an instance of QlikCloudDriver:
            QlikCloudDriver driver = new QlikCloudDriver(this.DataConnector);

            // Define the Space entity (null most of the times);
            QlikCloudDriver.EntityDefinition spaceEntity = null;
            if (this.InSpace)
            {
                // A literal space name is used as is; any other type is evaluated against the
                // parameters and the first input, without escaping.
                spaceEntity = new QlikCloudDriver.EntityDefinition.ByName(this.SpaceName.Type ==  TypifiedTextType.CharacterString
                    ? this.SpaceName.Value
                    : this.SpaceName.GetTextValue(this.GetParameters(), this.GetFirstInput(), escape: false));
            }

            // Get the App entity:
            QlikCloudDriver.EntityDefinition appEntity = null;
            if (this.BoundToApp)
            {
                // Only the Id and NameParameter types yield an app entity; any other type leaves
                // appEntity null, and the listing is then not limited to an app.
                if (this.AppDefinition.Type == QlikCloudAppDefinitionType.Id)
                {
                    appEntity = 
                        new QlikCloudDriver.EntityDefinition.ById(this.AppDefinition.App.Id);
                }
                else if (this.AppDefinition.Type == QlikCloudAppDefinitionType.NameParameter)
                {
                    appEntity = 
                        new QlikCloudDriver.EntityDefinition.ByName(this.AppDefinition.GetNameFromParameter(this.GetParameters()));
                }
            }

            // Get the files:
            var files = await driver.ListFiles(spaceEntity, appEntity, this._ctsFiles.Token);

            // Only the file names are offered to the picker.
            var filePaths = files.Select(l => l.Name).ToList();

            // Reset cursor:
            Mouse.OverrideCursor = null;

            // The current path is passed in as the preselection, and the picker writes the chosen
            // item back through the ref argument.
            object selectedValue = path;
            if (PickerDialogs.ShowPicker(filePaths, ref selectedValue, null, Localize("Qlik files"), Window.GetWindow(this)))
            {
                return selectedValue.ToString();
            }
            else
            {
                return string.Empty;
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation, for example from Dispose, ends the browse without showing an error.
            return string.Empty;
        }
        catch (Exception exc)
        {
            MessageDialogs.ShowError(string.Format(Localize("There was an error:\n{0}"), exc.Message), this);
            return string.Empty;
        }
        finally
        {
            // Resets the wait cursor if an exception left it set; on the normal path it was
            // already cleared before the picker opened.
            if (Mouse.OverrideCursor != null)
            {
                Mouse.OverrideCursor = null;
            }
        }
    }
}
