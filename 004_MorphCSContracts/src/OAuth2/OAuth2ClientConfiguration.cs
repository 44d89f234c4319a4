/*
 * Settings for an OAuth2 client's HTTP calls: a timeout that defaults to 100 seconds and an F#
 * option proxy that starts as None.
 */
using System;
using Microsoft.FSharp.Core;

namespace Morph.CSContracts.OAuth2
{
  public class OAuth2ClientConfiguration
  {
    private TimeSpan _timeout = TimeSpan.FromSeconds(100);

    private FSharpOption<ProxyConfiguration> _proxyConfiguration = FSharpOption<ProxyConfiguration>.None;

    public OAuth2ClientConfiguration()
    {
    }

    public TimeSpan Timeout
    {
      get => _timeout;
      set => _timeout = value;
    }

    public FSharpOption<ProxyConfiguration> ProxyConfiguration
    {
      get => _proxyConfiguration;
      set => _proxyConfiguration = value;
    }
  }
}
