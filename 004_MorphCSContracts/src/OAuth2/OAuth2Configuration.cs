/*
 * OAuth2 authorization settings for a connection: endpoints, client credentials, PKCE waiver,
 * scopes, extra parameters, flow type, response type and response mode. Read fills an existing
 * instance from the attributes and child elements of an XElement, and Save writes the reverse
 * under an element name chosen by the caller. Clone makes an independent copy, and
 * GenerateDocumentation renders the settings into a documentation subsection. Read and Save leave
 * out response type and response mode, so those carry over only in memory and through Clone.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using static Morph.CSContracts.Util.ContractsUtil;
using static Morph.CSContracts.Util.XmlUtil;

namespace Morph.CSContracts.OAuth2
{
  public class OAuth2Configuration
  {
    private string _authorizationUrl = string.Empty;

    private string _tokenUrl = string.Empty;

    private string _redirectUri = string.Empty;

    private string _clientId = string.Empty;

    private string _clientSecret = string.Empty;

    /// <summary>
    /// This is false by default, so a configuration without a waive-pkce attribute reads back as
    /// not waiving PKCE.
    /// </summary>
    private bool _dontUsePkce;

    private StringCollection _scopes = new StringCollection();

    private KeyValuePairCollection _parameters = new KeyValuePairCollection();

    private OAuth2ResponseType _oAuth2ResponseType;

    private OAuth2ResponseMode _oAuth2ResponseMode;

    private OAuth2FlowType _oAuth2FlowType;

    public OAuth2Configuration()
    {
    }

    public string AuthorizationUrl
    {
      get => _authorizationUrl;
      set => _authorizationUrl = value;
    }

    public string TokenUrl
    {
      get => _tokenUrl;
      set => _tokenUrl = value;
    }

    public string RedirectUri
    {
      get => _redirectUri;
      set => _redirectUri = value;
    }

    public string ClientId
    {
      get => _clientId;
      set => _clientId = value;
    }

    public string ClientSecret
    {
      get => _clientSecret;
      set => _clientSecret = value;
    }

    public bool DontUsePkce
    {
      get => _dontUsePkce;
      set => _dontUsePkce = value;
    }

    public StringCollection Scopes
    {
      get => _scopes;
      set => _scopes = value;
    }

    public KeyValuePairCollection Parameters
    {
      get => _parameters;
      set => _parameters = value;
    }

    public OAuth2ResponseType OAuth2ResponseType
    {
      get => _oAuth2ResponseType;
      set => _oAuth2ResponseType = value;
    }

    public OAuth2ResponseMode OAuth2ResponseMode
    {
      get => _oAuth2ResponseMode;
      set => _oAuth2ResponseMode = value;
    }

    public OAuth2FlowType OAuth2FlowType
    {
      get => _oAuth2FlowType;
      set => _oAuth2FlowType = value;
    }

    public void Read(XElement data)
    {
      this.AuthorizationUrl = GetXAttributeValue(data, "authorization-url");
      this.TokenUrl = GetXAttributeValue(data, "token-url");
      this.RedirectUri = GetXAttributeValue(data, "redirect-uri");
      this.ClientId = GetXAttributeValue(data, "client-id");
      // The secret comes from either the plain client-secret attribute or client-secret-dpapi, the
      // same pair Save writes through AddStringOrDpapiAttribute.
      this.ClientSecret = GetStringOrDpapiValue(data, "client-secret", "client-secret-dpapi");
      this.DontUsePkce = GetXAttributeBoolValue(data, "waive-pkce", false);
      // When an element is absent the current collection is kept unchanged. Save omits empty
      // scopes and parameters, so reading into an already used instance does not clear them.
      if (data.Element("scopes") != null) this.Scopes.Read(data.Element("scopes"));
      if (data.Element("parameters") != null) this.Parameters.Read(data.Element("parameters"));
      // A missing flow-type, which gives null from the helper, falls back to
      // default(OAuth2FlowType), the enum's zero value.
      this.OAuth2FlowType = GetXAttributeNullableEnumValue<OAuth2FlowType>(data, "flow-type") ?? default(OAuth2FlowType);
    }

    public XElement Save(string name)
    {
      var configRoot = new XElement(name);
      // These six attributes are written even when their values are empty; only the secret, scopes
      // and parameters below are conditional.
      configRoot.Add(CreateAttribute("authorization-url", this.AuthorizationUrl),
        CreateAttribute("token-url", this.TokenUrl),
        CreateAttribute("redirect-uri", this.RedirectUri),
        CreateAttribute("waive-pkce", this.DontUsePkce),
        CreateAttribute("client-id", this.ClientId),
        CreateAttribute("flow-type", this.OAuth2FlowType));

      // An empty secret leaves both client-secret attributes out of the element.
      if (!string.IsNullOrEmpty(this.ClientSecret))
        XmlUtil.AddStringOrDpapiAttribute(configRoot, "client-secret", this.ClientSecret, "client-secret-dpapi");
      if (!CollectionUtil.IsListNullOrEmpty(this.Scopes))
        configRoot.Add(this.Scopes.Save("scopes"));
      if (!CollectionUtil.IsListNullOrEmpty(this.Parameters))
        configRoot.Add(this.Parameters.Save("parameters"));

      return configRoot;
    }

    public OAuth2Configuration Clone()
    {
      OAuth2Configuration configuration = new OAuth2Configuration();
      configuration.AuthorizationUrl = this.AuthorizationUrl;
      configuration.TokenUrl = this.TokenUrl;
      configuration.RedirectUri = this.RedirectUri;
      configuration.ClientId = this.ClientId;
      configuration.ClientSecret = this.ClientSecret;
      configuration.DontUsePkce = this.DontUsePkce;
      configuration.OAuth2FlowType = this.OAuth2FlowType;
      configuration.OAuth2ResponseType = this.OAuth2ResponseType;
      configuration.OAuth2ResponseMode = this.OAuth2ResponseMode;
      // Strings are immutable, so only the two collections need their own Clone to keep the copy
      // from sharing lists with this instance.
      configuration.Scopes = this.Scopes.Clone();
      configuration.Parameters = this.Parameters.Clone();
      return configuration;
    }

    /// <summary>
    /// Adds a two-column table of the settings without the client secret. Scopes become an
    /// unordered list and parameters a second table with a Name/Value header row, each only when
    /// non-empty.
    /// </summary>
    public void GenerateDocumentation(Subsection subsection)
    {
      subsection.AddParagraph("The connection is configured as follows:");
      Documentation.Table table1 = new Documentation.Table(2);
      subsection.Items.Add(table1);
      table1.AddRow("Authorization URL", this.AuthorizationUrl);
      table1.AddRow("Token URL", this.TokenUrl);
      table1.AddRow("Redirect URI", this.RedirectUri);
      table1.AddRow("Client ID", this.ClientId);
      table1.AddRow("Oauth2 flow type", LocalizedEnumUtil.GetEnumDescription(this.OAuth2FlowType));
      table1.AddRow("Waive PKCE requirement", BoolToYesNo(this.DontUsePkce));
      if (!CollectionUtil.IsListNullOrEmpty(this.Scopes))
      {
        subsection.AddParagraph("The connection requests the following scopes from the authorization server:");
        subsection.Items.Add(new Morph.CSContracts.Documentation.List(ListType.Unordered, this.Scopes));
      }
      // Returning here skips both the parameter paragraph and its table when there are no
      // parameters.
      if (CollectionUtil.IsListNullOrEmpty(this.Parameters))
        return;
      subsection.AddParagraph("The connection sends the following parameters to the authorization server:");
      Documentation.Table table2 = new Documentation.Table(2);
      subsection.Items.Add(table2);
      table2.AddRow("Name", "Value");
      foreach (KeyValuePair keyValuePair in this.Parameters)
        table2.AddRow(keyValuePair.Key, keyValuePair.Value);
    }
  }
}
