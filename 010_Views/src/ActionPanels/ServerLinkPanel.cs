/*
 * A WPF control edits a ServerLink's host, port, HTTPS flag and spaces. LoadLink stores the link,
 * copies its settings into the inputs and starts LoadSpaces, which lists the server's spaces into
 * spaceList. If listing is forbidden, it falls back to SelectAllSpaces, which authorizes the
 * link's own spaces and shows them in spaceSelector. _isAddServerMode records which of the two
 * controls is active, and ApplyToLink, ValidateUserInput and HasChanges read it. ShowProgress and
 * OnValidationCompletion bracket each request, switching the wait cursor, the overlay and control
 * enabling.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts.ServerLink;
using Morph.CSContracts.Util;
using Morph.Server.Sdk.Exceptions;

namespace ActionPanels;

/// <summary>
/// Interaction logic for ServerLinkPanel.xaml
/// </summary>
internal sealed partial class ServerLinkPanel : UserControl
{
    /// <summary>
    /// Replaced by every request, so CancelRequest cancels only the most recent one.
    /// </summary>
    private CancellationTokenSource _validationTaskCancellationTokenSource;
    /// <summary>
    /// True after the forbidden fallback; LoadSpaces resets it to false at the start of every
    /// attempt.
    /// </summary>
    private bool _isAddServerMode;
    private bool _isValidationTaskInProgress;

    private ServerLink _serverLink;

    public ServerLinkPanel()
    {
        InitializeComponent();

        // spaceSelector calls AddSpaceAsync for a newly added space; it returns true once the
        // space is authorized, or false after showing the error.
        spaceSelector.SetValidationFunction(AddSpaceAsync);
    }

    public void RefreshFromLink()
    {
        // With no link loaded, only the control state is refreshed.
        if (_serverLink != null)
        {
            SetHost(GetServerLink().Host);
            SetUseHttps(GetServerLink().UseHttps);
            SetPort(GetServerLink().Port);
            // Fire off a validation task.
            LoadSpaces();
        }

        SetControlState();
    }

    public bool ApplyToLink()
    {
        // Passing true also checks the space selection; if any check fails, nothing is written to
        // the link and false is returned.
        if (_serverLink != null && ValidateUserInput(true))
        {
            // Commit the settings to our server link object.
            _serverLink.Host = GetHost();
            _serverLink.UseHttps = GetUseHttps();
            _serverLink.Port = GetPort();
            // Takes the spaces from whichever control the last load made active.
            _serverLink.Spaces = _isAddServerMode ? spaceSelector.GetTargetSpaces() : spaceList.GetTargetSpaces();

            return true;
        }

        return false;
    }

    public void CancelRequest()
    {
        _validationTaskCancellationTokenSource?.Cancel();
    }

    // Ensures server/port are valid and, if requested, the space selection too.
    private bool ValidateUserInput(bool useSelectedSpacesListValidation)
    {
        // Checks host, then port, then spaces, and stops at the first failure.
        if (!InputValidator.ValidateText(hostBox, "Server", false, null))
        {
            return false;
        }

        if (!portBox.ValidateText(ResourceStrings.Get(-1450388994), null))
        {
            return false;
        }

        // Validate the selected spaces.
        if (useSelectedSpacesListValidation)
        {
            if (!_isAddServerMode)
            {
                if (!spaceList.ValidateSelectedSpaces())
                {
                    return false;
                }
            }
            else
            {
                if (!spaceSelector.ValidateTargetSpaces())
                {
                    return false;
                }
            }
        }

        return true;
    }

    // Loads the spaces available on the server.
    private async void LoadSpaces()
    {
        _isAddServerMode = false;

        // Example: a port of 0 clears both lists and hides the error, with no request and no
        // progress shown.
        if (string.IsNullOrWhiteSpace(GetHost()) || GetPort() <= 0)
        {
            // Skip validation if host and port are empty.
            WpfUtil.SetVisibility(false, errorPanel);
            spaceList.Clear();
            spaceSelector.Clear();
            return;
        }

        bool isFallbackStarted = false;

        try
        {
            // Hide/show necessary controls.
            ShowProgress(true);

            // Create a cancellation token so we can cancel any active connection attempts if the user closes the server credentials window.
            _validationTaskCancellationTokenSource = new CancellationTokenSource();

            ServerSpaceCollection currentSpaces = await AppState.GetSpacesAsync(ServerLink.GetServerUrl(GetHost(), GetPort(), GetUseHttps()), _validationTaskCancellationTokenSource.Token);

            // Populate the selection list.
            spaceList.ShowSelectionList(GetServerLink().Spaces, currentSpaces);

            WpfUtil.SetVisibility(true, spaceList);
            WpfUtil.SetVisibility(false, errorPanel, spaceSelector);
        }
        catch (MorphApiForbiddenException)
        {
            // SelectAllSpaces does not call ShowProgress itself; it relies on the progress state
            // started here and ends it in its own finally.
            isFallbackStarted = true;
            SelectAllSpaces();
        }
        catch (Exception ex)
        {
            errorPanel.Populate(ex, null);

            WpfUtil.SetVisibility(false, spaceList, spaceSelector);
            WpfUtil.SetVisibility(true, errorPanel);
        }
        finally
        {
            // Undoes ShowProgress on success and on error; the forbidden fallback undoes it when it finishes.
            if (!isFallbackStarted)
            {
                OnValidationCompletion();
            }
        }
    }

    // Used when the space list may not be read: authorizes the linked spaces directly.
    private async void SelectAllSpaces()
    {
        // Set before the await, so ApplyToLink and HasChanges use the selector even if
        // authorization then fails.
        _isAddServerMode = true;

        try
        {
            _validationTaskCancellationTokenSource = new CancellationTokenSource();

            await AppState.AuthorizeSpacesAsync(ServerLink.GetServerUrl(GetHost(), GetPort(), GetUseHttps()), GetServerLink().Spaces, _validationTaskCancellationTokenSource.Token);

            // Populate and display the selection list.
            spaceSelector.ShowSelectionList(GetServerLink().Spaces);

            WpfUtil.SetVisibility(true, spaceSelector);
            WpfUtil.SetVisibility(false, errorPanel, spaceList);
        }
        catch (Exception ex)
        {
            errorPanel.Populate(ex, null);

            WpfUtil.SetVisibility(false, spaceList, spaceSelector);
            WpfUtil.SetVisibility(true, errorPanel);
        }
        finally
        {
            OnValidationCompletion();
        }
    }

    // Authorizes a single space that the user adds to the selection.
    private async Task<bool> AddSpaceAsync(ServerSpace space)
    {
        try
        {
            // Adding a single space shows no overlay, only the wait cursor and disabled controls.
            ShowProgress(false);

            _validationTaskCancellationTokenSource = new CancellationTokenSource();

            ServerSpaceCollection spaces = new ServerSpaceCollection(new ServerSpace[] { space });
            await AppState.AuthorizeSpacesAsync(ServerLink.GetServerUrl(GetHost(), GetPort(), GetUseHttps()), spaces, _validationTaskCancellationTokenSource.Token);

            // Both paths end the progress state before returning their result.
            OnValidationCompletion();
            return true;
        }
        catch (Exception ex)
        {
            OnValidationCompletion();
            Notifier.ShowError(ex.Message, Window.GetWindow(this));
            return false;
        }
    }

    // Fires when the validation process starts.
    private void ShowProgress(bool showOverlay)
    {
        _isValidationTaskInProgress = true;
        SetControlState();

        Mouse.OverrideCursor = Cursors.Wait;

        if (showOverlay)
        {
            busyOverlay.Show();
        }
    }

    // Fires after the validation process finishes regardless of outcome.
    private void OnValidationCompletion()
    {
        busyOverlay.Hide();

        // Clear the current cursor.
        Mouse.OverrideCursor = null;

        _isValidationTaskInProgress = false;
        SetControlState();
    }

    private void SetControlState()
    {
        // Disables the overlay, selector and list while a request runs.
        WpfUtil.EnableControls(!_isValidationTaskInProgress, busyOverlay, spaceSelector, spaceList);

        // The second call leaves busyOverlay enabled only with a non-blank host and a positive
        // port; for example, host "srv" with port 0 disables it.
        WpfUtil.EnableControls(!_isValidationTaskInProgress && !string.IsNullOrWhiteSpace(GetHost()) && GetPort() > 0, busyOverlay);
    }

    private void UserInput_TextChanged(object sender, TextChangedEventArgs e)
    {
        SetControlState();
    }

    private void PortBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        SetControlState();
    }

    private void Validate_Click(object sender, RoutedEventArgs e)
    {
        if (!ValidateUserInput(false))
        {
            return;
        }

        LoadSpaces();
    }

    public string GetHost()
    {
        return hostBox.Text.Trim();
    }

    public void SetHost(string host)
    {
        hostBox.Text = host;
    }

    public bool GetUseHttps()
    {
        return httpsBox.IsChecked.Value;
    }

    public void SetUseHttps(bool useHttps)
    {
        httpsBox.IsChecked = useHttps;
    }

    public int GetPort()
    {
        // A null Value converts to 0, which LoadSpaces treats as no port.
        return Convert.ToInt32((object)portBox.Value);
    }

    public void SetPort(int port)
    {
        portBox.Value = port;
    }

    public ServerSpaceCollection GetSpaces()
    {
        // Always reads spaceList, whatever the current mode.
        return spaceList.GetTargetSpaces();
    }

    public ServerLink GetServerLink()
    {
        return _serverLink;
    }

    public void LoadLink(ServerLink serverLink)
    {
        _serverLink = serverLink;
        RefreshFromLink();
    }

    public bool HasChanges()
    {
        if (_serverLink == null)
        {
            return false;
        }

        // Edited connection settings always count as changes.
        if ((GetHost() != _serverLink.Host) || (GetPort() != _serverLink.Port) || (GetUseHttps() != _serverLink.UseHttps))
        {
            return true;
        }

        // The list's changes count only while listing succeeded; otherwise the selector decides.
        if ((GetHost() == _serverLink.Host) && (GetPort() == _serverLink.Port) && (GetUseHttps() == _serverLink.UseHttps) && !_isAddServerMode)
        {
            return spaceList.HasModifiedSpaces();
        }
        else
        {
            return spaceSelector.HasModifiedSpaces();
        }
    }
}
