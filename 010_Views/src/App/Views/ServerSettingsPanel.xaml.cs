/*
 * A WPF panel edits a ServerLink's host, HTTPS flag, port and spaces, and also starts license
 * leasing and the switch to the server repository. SetServerLink copies the link into the controls
 * and loads its spaces. On Connect, LoadSpaces fetches the server's spaces and shows them in
 * SpaceList; a forbidden answer falls back to the hand-edited SpaceSelector, and any other error
 * shows ErrorPanel. ApplyToServerLink writes the controls back only after validation. All spaces
 * requests share one cancellation source, and CancelPending stops both it and any lease in
 * progress.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts.ServerLink;
using Morph.CSContracts.Util;

namespace App.Views {
  internal sealed partial class ServerSettingsPanel : System.Windows.Controls.UserControl {
    /// <summary>
    /// Shared by LoadSpaces, ShowSpaceEditor and AddSpaceAsync. Each of them cancels the previous
    /// source before replacing it, so only the newest request holds a live token.
    /// </summary>
    private System.Threading.CancellationTokenSource _spacesCancellation;

    /// <summary>
    /// True when spaces come from SpaceSelector rather than SpaceList. ApplyToServerLink,
    /// ValidateInput and HasChanges use it to pick which control to read.
    /// </summary>
    private bool _useSpaceEditor;

    /// <summary>
    /// True between BeginBusy and EndBusy. UpdateControls disables the connect and space controls
    /// while it is set.
    /// </summary>
    private bool _isBusy;

    private ServerLink _serverLink;

    /// <summary>
    /// Only SetLicenseActionVisible changes this value; UpdateLicenseState reads it to decide
    /// whether LeaseTab is shown.
    /// </summary>
    private bool _licenseActionVisible;

    private CancellationTokenSource _leaseCancellation;

    public
    ServerSettingsPanel() {
      InitializeComponent();
      SpaceSelector.SetValidator(AddSpaceAsync);
    }

    /// <summary>
    /// With no link set, only the control states are refreshed. Otherwise the fields are filled
    /// before LoadSpaces runs, so LoadSpaces reads the new host and port.
    /// </summary>
    public void ShowServerLink() {
      if (!ReferenceEquals(this._serverLink, null)) {
        SetHost(GetServerLink().Host);
        SetUseHttps(GetServerLink().UseHttps);
        SetPort(GetServerLink().Port);
        LoadSpaces();
      }
      UpdateControls();
    }

    /// <summary>
    /// Returns false and writes nothing when no link is set or validation fails. The spaces are
    /// taken from whichever control is active.
    /// </summary>
    public bool ApplyToServerLink() {
      if (!ReferenceEquals(this._serverLink, null) && ValidateInput(true)) {
        _serverLink.Host = GetHost();
        _serverLink.UseHttps = GetUseHttps();
        _serverLink.Port = GetPort();
        _serverLink.Spaces = _useSpaceEditor ? SpaceSelector.GetSpaces() : SpaceList.abbj();
        return true;
      }
      return false;
    }

    public void CancelPending() {
      _spacesCancellation?.Cancel();

      _leaseCancellation?.Cancel();
    }

    /// <summary>
    /// Connect passes false here, so only the host and port are checked before spaces are fetched.
    /// </summary>
    private bool ValidateInput(bool validateSpaces) {
      if (!HostBox.qaa(StringLookup.beh( -1811267899), false, null)) {
        return false;
      }

      if (!PortBox.qrv(StringLookup.beh( -1811269894), null)) {
        return false;
      }

      if (validateSpaces) {
        if (!this._useSpaceEditor) {
          if (!SpaceList.abbe()) {
            return false;
          }
        }
        else if (!SpaceSelector.Validate()) {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Runs as async void, so callers don't wait for it and every exception is handled inside. With
    /// a blank host or a port of zero or less, nothing is requested and both space views are
    /// cleared.
    /// </summary>
    private async void LoadSpaces() {
      _useSpaceEditor = false;

      if (string.IsNullOrWhiteSpace(GetHost()) || GetPort() <= 0) {
        WpfUtil.SetVisibility(false, new UIElement[] {ErrorPanel});

        SpaceList.abbd();

        SpaceSelector.ClearSpaces();

        return;
      }

      try {
        BeginBusy(true);

        // Cancel the older request before replacing the source, so two Connect clicks never leave
        // two live tokens.
        _spacesCancellation?.Cancel();

        _spacesCancellation = new CancellationTokenSource();

        ServerSpaceCollection spaces = await LicenseEvents.jvm(
            ServerLink.GetServerUrl(GetHost(), GetPort(), GetUseHttps()),
            _spacesCancellation.Token);

        SpaceList.abbc(GetServerLink().Spaces, spaces);

        WpfUtil.SetVisibility(true, new UIElement[] {SpaceList});

        WpfUtil.SetVisibility(false, new UIElement[] {ErrorPanel, SpaceSelector});
      }
      catch (System.OperationCanceledException) { }
      catch (Morph.Server.Sdk.Exceptions.MorphApiForbiddenException) {
        // A forbidden answer switches to entering spaces by hand instead of showing an error.
        ShowSpaceEditor();
      }
      catch (System.Exception ex) {
        ErrorPanel.aeyv(ex, null);

        WpfUtil.SetVisibility(false, new UIElement[] {SpaceList, SpaceSelector});

        WpfUtil.SetVisibility(true, new UIElement[] {ErrorPanel});
      }
      finally {
        EndBusy();
      }
    }

    /// <summary>
    /// LoadSpaces does not await this method, and it does no busy handling of its own. It calls jvn
    /// with the link's stored spaces and then shows those spaces in SpaceSelector.
    /// </summary>
    private async void ShowSpaceEditor() {
      _useSpaceEditor = true;

      try {
        _spacesCancellation?.Cancel();

        _spacesCancellation = new CancellationTokenSource();

        await LicenseEvents.jvn(
            ServerLink.GetServerUrl(GetHost(), GetPort(), GetUseHttps()),
            GetServerLink().Spaces, _spacesCancellation.Token);

        SpaceSelector.SetSpaces(GetServerLink().Spaces);

        WpfUtil.SetVisibility(true, new UIElement[] {SpaceSelector});

        WpfUtil.SetVisibility(false, new UIElement[] {ErrorPanel, SpaceList});
      }
      catch (System.OperationCanceledException) { }
      catch (System.Exception ex) {
        ErrorPanel.aeyv(ex, null);

        WpfUtil.SetVisibility(false, new UIElement[] {SpaceList, SpaceSelector});

        WpfUtil.SetVisibility(true, new UIElement[] {ErrorPanel});
      }
    }

    /// <summary>
    /// Returns true only when jvn completes. On cancellation it returns false without a message; on
    /// any other error it reports the exception message through ErrorReporter.jqt and returns
    /// false. It passes false to BeginBusy, so no connect progress is shown.
    /// </summary>
    private async System.Threading.Tasks.Task<bool> AddSpaceAsync(ServerSpace space) {
      try {
        BeginBusy(false);

        _spacesCancellation?.Cancel();

        _spacesCancellation = new CancellationTokenSource();

        var spaces = new ServerSpaceCollection(new[] {space});

        await LicenseEvents.jvn(
            ServerLink.GetServerUrl(GetHost(), GetPort(), GetUseHttps()), spaces,
            _spacesCancellation.Token);

        // EndBusy is called in each path rather than in a finally block, so it runs before each
        // return.
        EndBusy();

        return true;
      }
      catch (System.OperationCanceledException) {
        EndBusy();

        return false;
      }
      catch (System.Exception ex) {
        EndBusy();

        ErrorReporter.jqt(ex.Message, this);

        return false;
      }
    }

    /// <summary>
    /// The flag is set before UpdateControls runs, so the controls are disabled at once.
    /// </summary>
    private void BeginBusy(bool showConnectProgress) {
      _isBusy = true;
      UpdateControls();
      System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

      if (showConnectProgress) {
        ConnectButton.pfu();
      }
    }

    /// <summary>
    /// pfv is called every time, even when BeginBusy skipped pfu.
    /// </summary>
    private void EndBusy() {
      ConnectButton.pfv();
      System.Windows.Input.Mouse.OverrideCursor = null;

      _isBusy = false;
      UpdateControls();
    }

    private void UpdateControls() {
      WpfUtil.EnableControls(!_isBusy, new UIElement[] {ConnectButton, SpaceSelector, SpaceList});

      System.Windows.UIElement[] connectControls = new System.Windows.UIElement[] {ConnectButton};

      // This second call decides ConnectButton's state. For example, a host of "  " with port 80
      // leaves Connect disabled even when the panel is not busy.
      WpfUtil.EnableControls(
          !_isBusy && !string.IsNullOrWhiteSpace(GetHost()) && GetPort() > 0, connectControls);

      UpdateLicenseState();
      UpdateRepositoryState();
    }

    private void OnHostTextChanged(object sender, TextChangedEventArgs e) {
      UpdateControls();
    }

    private void OnPortTextChanged(object sender, TextChangedEventArgs e) {
      UpdateControls();
    }

    private void OnConnectClick(object sender, RoutedEventArgs e) {
      if (!ValidateInput(false)) {
        return;
      }

      LoadSpaces();
    }

    /// <summary>
    /// The value is trimmed, so a whitespace-only host counts as empty. HasChanges also sees " srv
    /// " and a stored "srv" as equal.
    /// </summary>
    public string GetHost() => HostBox.Text.Trim();

    public void SetHost(string host) {
      HostBox.Text = host;
    }

    public bool GetUseHttps() => HttpsCheckBox.IsChecked.Value;

    public void SetUseHttps(bool useHttps) {
      HttpsCheckBox.IsChecked = new System.Nullable<bool>(useHttps);
    }

    /// <summary>
    /// A null Value converts to 0, which fails every port &gt; 0 check. Decimals round to the
    /// nearest integer with ties to even: 80.5 becomes 80 and 81.5 becomes 82.
    /// </summary>
    public int GetPort() => Convert.ToInt32(PortBox.Value);

    public void SetPort(int port) {
      PortBox.Value = new System.Nullable<decimal>(port);
    }

    public ServerSpaceCollection GetSpaces() => SpaceList.abbj();

    public ServerLink GetServerLink() => _serverLink;

    public void SetServerLink(ServerLink serverLink) {
      _serverLink = serverLink;
      ShowServerLink();
    }

    public bool HasChanges() {
      // With no link there is nothing to compare, so no changes are reported.
      if (ReferenceEquals(this._serverLink, null)) {
        return false;
      }

      // Edited connection fields always count as changes.
      if (GetHost() != _serverLink.Host || GetPort() != _serverLink.Port || GetUseHttps() != _serverLink.UseHttps) {
        return true;
      }

      // When spaces are being edited by hand, the answer comes from the space editor; otherwise
      // it comes from the loaded list.
      if (GetHost() != _serverLink.Host || GetPort() != _serverLink.Port || GetUseHttps() != _serverLink.UseHttps || _useSpaceEditor) {
        return SpaceSelector.HasChanges();
      }

      return SpaceList.abbf();
    }

    /// <summary>
    /// The fzu result shows LicenseStatusText and hides LicenseSetupPanel with the repository
    /// button, or the reverse.
    /// </summary>
    private void UpdateRepositoryState() {
      WpfUtil.SetVisibility(ConnectorCatalog.fzu(), new UIElement[] {LicenseStatusText});
      WpfUtil.SetVisibility(!ConnectorCatalog.fzu(), new UIElement[] {LicenseSetupPanel});
      WpfUtil.EnableControls(!ConnectorCatalog.fzu(), new UIElement[] {UseRepositoryButton});
    }

    private async void OnUseRepositoryClick(object sender, RoutedEventArgs e) {
      await EnableServerRepositoryAsync();
    }

    /// <summary>
    /// The steps run in this order: set the setting, call ksb, then fzv(true). The lease is renewed
    /// through jvo only when the current state is Lease, and nothing here can cancel that call.
    /// Afterwards fys runs and the visibility is refreshed.
    /// </summary>
    private async System.Threading.Tasks.Task EnableServerRepositoryAsync() {
      AppShell.kqv().UseServerRepository = true;

      AppShell.ksb();

      ConnectorCatalog.fzv(true);

      if (LicenseEvents.jvw() == LicenseState.Lease) {
        await LicenseEvents.jvo(CancellationToken.None);
      }

      ConnectorCatalog.fys();

      UpdateRepositoryState();
    }

    public bool IsLicenseActionVisible() => _licenseActionVisible;

    public void SetLicenseActionVisible(bool visible) {
      _licenseActionVisible = visible;
    }

    private void UpdateLicenseState() {
      // LeaseTab is shown only when a license mode is set and the owner has enabled the license
      // action.
      WpfUtil.SetVisibility(AppShell.kqv().LicenseMode != LicenseMode.None && IsLicenseActionVisible(), new UIElement[] {LeaseTab});
      WpfUtil.SetVisibility(AppShell.kqv().LicenseMode == LicenseMode.Lease, new UIElement[] {LeaseText});
      WpfUtil.SetVisibility(AppShell.kqv().LicenseMode == LicenseMode.UseKey, new UIElement[] {UseKeyPanel});
      WpfUtil.EnableControls(!(AppShell.kqv().LicenseMode == LicenseMode.Lease), new UIElement[] {ActivateButton});
    }

    private async void OnActivateClick(object sender, RoutedEventArgs e) {
      await LeaseLicenseAsync();
    }

    /// <summary>
    /// Each path resets the cursor, and the finally block always refreshes the license controls.
    /// ipw gets CancellationToken.None, so a cancel does not cut it short.
    /// </summary>
    private async System.Threading.Tasks.Task LeaseLicenseAsync() {
      try {
        _leaseCancellation?.Cancel();

        _leaseCancellation = new CancellationTokenSource();

        Mouse.OverrideCursor = Cursors.Wait;

        Morph.FSContracts.LicensingTypes.LicenseConfiguration configuration =
            LicenseService2.iqb(LicenseMode.Lease, null);

        LicenseResult result = await LicenseResult.irw(configuration, _leaseCancellation.Token);

        await LicenseService2.ipw(configuration, CancellationToken.None);

        Mouse.OverrideCursor = null;

        // If the token was cancelled during the awaits, for example by CancelPending or by a newer
        // click, the result report and the refresh are skipped.
        if (_leaseCancellation.Token.IsCancellationRequested) {
          return;
        }

        if (result.irz()) {
          // The message is a looked-up prefix followed by the result's isc text.
          ErrorReporter.jqt(StringLookup.beh( -1811240105) + result.isc(), this);
        }

        AppShell.ksf().xsb();

        ApplicationRefresher.bil();
      }
      catch (System.OperationCanceledException) {
        Mouse.OverrideCursor = null;
      }
      catch (System.Exception ex) {
        Mouse.OverrideCursor = null;
        AppShell.ktc(ex, null);
      }
      finally {
        UpdateLicenseState();
      }
    }
  }
}
