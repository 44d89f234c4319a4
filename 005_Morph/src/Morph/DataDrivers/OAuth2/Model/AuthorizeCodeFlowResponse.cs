/*
 * Parses an OAuth2 redirect string into key/value pairs once, at construction, and exposes the
 * common OAuth2 fields through TryGet, which URL-decodes each value as it is read.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Morph.DataDrivers.OAuth2.Model;

public class AuthorizeCodeFlowResponse
{
    private readonly string raw;

    /// <summary>
    /// Values are kept still URL-encoded; decoding happens only in TryGet.
    /// </summary>
    private readonly Dictionary<string, string> values =
        new Dictionary<string, string>();

    public AuthorizeCodeFlowResponse(string raw)
    {
        this.raw = raw;
        // Parsing runs in the constructor, so a malformed string makes construction itself throw.
        parse();
    }

    public string Raw => this.raw;

    public Dictionary<string, string> Values => this.values;

    public string Code => TryGet("code");

    public string AccessToken => TryGet("access_token");

    public string IdentityToken => TryGet("id_token");

    public string Error => TryGet("error");

    public string Scope => TryGet("scope");

    public string TokenType => TryGet("token_type");

    public string State => TryGet("state");

    public string ErrorDescription => TryGet("error_description");

    public bool IsError => TextExtensions.IsNotBlank(this.Error);

    public int ExpiresIn
    {
        get
        {
            int result;
            // A missing or non-numeric expires_in leaves result at its default of 0.
            int.TryParse(this.TryGet("expires_in"), out result);
            return result;
        }
    }

    private void parse()
    {
        // if the string contains a question mark then
        // the code is in the query string
        string[] _fragments;
        if (this.Raw.Contains("?"))
        {
            _fragments = this.Raw.Split('?');
            var frag = _fragments[1];
            var hashIndex = frag.IndexOf('#');
            if (hashIndex >= 0)
            {
                _fragments[1] = frag.Substring(0, hashIndex);
            }
        }
        else if (this.Raw.Contains("#"))
        {
            _fragments = this.Raw.Split('#');
        }
        else
        {
            // With no '?' or '#', the whole string is treated as the parameter list, so an empty
            // string yields no values.
            _fragments = new string[] { string.Empty, this.Raw };
        }

        //extract values
        foreach (var arg in _fragments[1].Split(new char[] { '&' },
                     StringSplitOptions.RemoveEmptyEntries))
        {
            // Each pair must hold exactly one '=': a value containing '=' or a bare key throws,
            // and a repeated key makes Add throw.
            var currParam = arg.Split('=');
            if (currParam.Length == 2)
                this.Values.Add(currParam[0], currParam[1]);
            else
                throw new InvalidOperationException("Malformed request");
        }
    }

    public string TryGet(string type)
    {
        // Returns null for an absent key, so each named property above is null when its key was
        // not sent.
        if (this.Values.TryGetValue(type, out var result))
            return WebUtility.UrlDecode(result);
        return null;
    }
}
