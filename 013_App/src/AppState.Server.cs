/// <summary>
/// The server side of the launcher start-up (split out of AppBootstrap.cs, the text unchanged): the device management
/// configuration read from the server, the SSL configuration taken from it or from the local network settings, and
/// the licence configuration applied to the licensing service.
/// </summary>
internal static partial class AppState
{
  /// <summary>
  /// Loads the device management configuration from the server.
  /// </summary>
  public static async System.Threading.Tasks.Task<Microsoft.FSharp.Core.FSharpResult<Morph.CSContracts.Network.DeviceManagementConfiguration, System.Exception>> LoadDeviceManagementConfigurationAsync()
  {
    // Any exception, including connection failures, becomes an Error result instead of
    // propagating.
    try
    {
      var connection = await ServerConnectionHolder.GetConnectionService().GetOrOpenConnectionAsync(ConnectionRequest.GetCurrent(), System.Threading.CancellationToken.None);
      return await connection.ApiClient.GetDeviceManagementConfiguration(connection.ApiSession, ConnectionRequest.GetServerConfiguration().SelectedSpaceName, System.Threading.CancellationToken.None);
    }
    catch (System.Exception ex)
    {
      return Microsoft.FSharp.Core.FSharpResult<Morph.CSContracts.Network.DeviceManagementConfiguration, System.Exception>.NewError(ex);
    }
  }

  /// <summary>
  /// Applies the license configuration to the licensing service.
  /// </summary>
  public static async System.Threading.Tasks.Task ChangeLicenseConfigurationAsync()
  {
    Morph.FSContracts.LicensingTypes.LicenseConfiguration licenseConfiguration = CreateLicenseConfiguration(GetServerConfigurationReader().ReadLicenseKey(), GetServerConfigurationReader().ReadServerLink());
    await Morph.Engine.Licensing.LicensingService.GetInstance().ChangeConfigurationAsync(licenseConfiguration, System.Threading.CancellationToken.None);
  }

  /// <summary>
  /// Updates the SSL configuration, from the server when one is configured.
  /// </summary>
  public static async System.Threading.Tasks.Task UpdateSslConfigurationAsync()
  {
    // With no server configuration, or when the server call fails, SSL settings fall back to the
    // local network settings.
    if (ConnectionRequest.GetServerConfiguration() != null)
    {
      var result = await LoadDeviceManagementConfigurationAsync();
      if (result.IsOk)
      {
        SetSslConfiguration(result.ResultValue.SslManagerConfiguration);
      }
      else
      {
        SetSslConfiguration(GetServerConfigurationReader().ReadNetworkSettings().ToSslConfiguration());
      }
    }
    else
    {
      SetSslConfiguration(GetServerConfigurationReader().ReadNetworkSettings().ToSslConfiguration());
    }

    // The chosen configuration is pushed to the SSL manager on every path.
    Morph.CSContracts.Network.SslManager.Instance.Update(GetSslConfiguration());
  }
}
