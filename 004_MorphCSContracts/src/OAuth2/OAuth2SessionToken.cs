/*
 * OAuth2 token set for an authorized session, with who authorized it and when.
 * IsTokenRefreshRequired decides from the access token and its expiry whether a refresh is due.
 * Read and Save move the tokens, expiry, authorizing user and time to and from an XElement,
 * writing token values through the plain-or-DPAPI attribute helpers. Scope and CustomFields are
 * not part of that XML. Clone gives a copy with its own CustomFields dictionary.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Util;
using static Morph.CSContracts.Util.XmlUtil;

namespace Morph.CSContracts.OAuth2
{
  public class OAuth2SessionToken : IHasOAuth2SessionAuthorizedByInfo
  {
    private string _accessToken = string.Empty;

    private string _tokenType = string.Empty;

    private string _identityToken = string.Empty;

    private string _refreshToken = string.Empty;
    
    /// <summary>
    /// Null means no known expiry, which IsTokenRefreshRequired treats as never needing a refresh.
    /// </summary>
    private DateTime? _accessTokenExpiration;
    
    private DateTime _authorizedOn;

    private string _scope;

    private Dictionary<string, string> _customFields = new Dictionary<string, string>();
    
    public OAuth2SessionToken()
    {
    }

    public string AccessToken
    {
      get => _accessToken;
      set => _accessToken = value;
    }

    public string TokenType
    {
      get => _tokenType;
      set => _tokenType = value;
    }

    public string IdentityToken
    {
      get => _identityToken;
      set => _identityToken = value;
    }

    public string RefreshToken
    {
      get => _refreshToken;
      set => _refreshToken = value;
    }

    public DateTime? AccessTokenExpiration
    {
      get => _accessTokenExpiration;
      set => _accessTokenExpiration = value;
    }
    
    public string AuthorizedBy { get; set; } = string.Empty;

    public DateTime AuthorizedOn
    {
      get => _authorizedOn;
      set => _authorizedOn = value;
    }

    public Dictionary<string, string> CustomFields
    {
      get => _customFields;
      set => _customFields = value;
    }

    public string Scope
    {
      get => _scope;
      set => _scope = value;
    }

    /// <summary>
    /// A missing access token always needs a refresh. Otherwise the threshold is 3,000,000,000
    /// ticks of 100 ns, which is 300 seconds. An expiry 4 minutes away gives 2.4e9 ticks, under the
    /// threshold, so the result is true; 10 minutes away gives 6e9, so false. An expiry already
    /// passed gives a negative difference and also returns true.
    /// </summary>
    public bool IsTokenRefreshRequired()
    {
      if (string.IsNullOrEmpty(AccessToken))
      {
        return true;
      }

      if (!AccessTokenExpiration.HasValue)
      {
        return false;
      }
      
      // The expiry is compared against UtcNow in UTC: Read gives it back as a local time.
      return (AccessTokenExpiration.Value.ToUniversalTime().Ticks - DateTime.UtcNow.Ticks) < 3000000000;
    }
    
    //For secure storage
    
    public void Read(XElement data)
    {
      this.TokenType = GetXAttributeValue(data, "token-type");

      // Save always writes encrypted="true", so its own output takes this branch; the other branch
      // reads plain attributes only.
      if (GetXAttributeBoolValue(data, "encrypted", false))
      {
        this.AccessToken = GetStringOrDpapiValue(data, "access-token", "access-token-dpapi");
        this.IdentityToken = GetStringOrDpapiValue(data, "identity-token", "identity-token-dpapi");
        this.RefreshToken = GetStringOrDpapiValue(data, "refresh-token", "refresh-token-dpapi");
      }
      else
      {
        this.AccessToken = GetXAttributeValue(data, "access-token");
        this.IdentityToken = GetXAttributeValue(data, "identity-token");
        this.RefreshToken = GetXAttributeValue(data, "refresh-token");
      }
      
      // An absent expiration reads back as null, matching Save, which writes it only when it has a
      // value.
      this.AccessTokenExpiration = GetXAttributeNullableDateTimeValue(data, "access-token-expiration");
      this.AuthorizedBy = GetXAttributeValue(data, "authorized-by");
      this.AuthorizedOn = GetXAttributeDateTimeValue(data, "authorized-on");
    }

    public XElement Save(string name)
    {
      var configRoot = new XElement(name, CreateAttribute("encrypted", true));
      XmlUtil.AddStringAttributeIfNotEmpty(configRoot, "token-type", this.TokenType);
      XmlUtil.AddStringOrDpapiAttribute(configRoot, "access-token", this.AccessToken, "access-token-dpapi");
      XmlUtil.AddStringOrDpapiAttribute(configRoot, "identity-token", this.IdentityToken, "identity-token-dpapi");
      XmlUtil.AddStringOrDpapiAttribute(configRoot, "refresh-token", this.RefreshToken, "refresh-token-dpapi");
      if(AccessTokenExpiration.HasValue) XmlUtil.AddDateTimeAttribute(configRoot, "access-token-expiration", AccessTokenExpiration.Value);
      XmlUtil.AddStringAttributeIfNotEmpty(configRoot, "authorized-by", this.AuthorizedBy);
      XmlUtil.AddDateTimeAttribute(configRoot, "authorized-on", this.AuthorizedOn);
      return configRoot;
    }

    public OAuth2SessionToken Clone()
    {
      // MemberwiseClone shares the strings and copies the dates and the nullable expiry by value.
      // Only the dictionary is rebuilt, so edits to the copy's CustomFields do not reach this
      // instance; a null dictionary stays null.
      OAuth2SessionToken sessionToken = (OAuth2SessionToken) MemberwiseClone();
      Dictionary<string, string> dictionary = this.CustomFields;
      sessionToken.CustomFields = dictionary != null ? dictionary.ToDictionary(x => x.Key, x => x.Value) : null;
      return sessionToken;
    }
  }
}
