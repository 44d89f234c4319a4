namespace Morph.DataConnectors;

/// <summary>
/// The texts the Microsoft OData connector editor reads as Labels.&lt;name&gt; (its access scope, field names,
/// messages and sign-in status). No resource set holds them; each text is read off its name and, where the name is
/// numbered, off its call site (the status lines take the user name and the sign-in date, as the Dataverse editor's
/// beside it do).
/// </summary>
internal static class Labels
{
    /// <summary>The id and title of the one access scope the editor lists.</summary>
    public static string General_Office365 => "Office 365";

    public static string AzureAd_SharePoint_Sign => "Sign in to SharePoint with your Azure AD account";

    public static string AzureAd_ClientId => "Client ID";

    /// <summary>The message when a custom client ID is no GUID.</summary>
    public static string ValidationMsg_1151 => "The client ID must be a valid GUID";

    public static string MicrosoftODataConnectorNotAuthorized_0055 => "Test aborted, as the Microsoft OData connector is not yet authorized";

    public static string MicrosoftODataConnectorAuthorizing_0056 => "Authorizing the Microsoft OData connector…";

    public static string MicrosoftODataConnectorShouldWork_0057 => "The Microsoft OData connector works";

    public static string MicrosoftODataConnectorNotWorking_0059 => "The Microsoft OData connector does not work";

    public static string AzureOAuth2_AuthenticationFail_0051 => "Authentication failed";

    /// <summary>The title of the error when the sign-in cannot be reset (its token revoked).</summary>
    public static string AzureAd_CannotTokenAuthenticate_0547 => "Cannot authenticate the token";

    /// <summary>The status line: {0} is the user name, {1} the date of the sign-in.</summary>
    public static string AzureOAuth2_Status2_0053 => "You are signed in as {0} ({1})";

    /// <summary>The status line when no sign-in date is known: {0} is the user name.</summary>
    public static string AzureOAuth2_Status1_0054 => "You are signed in as {0}";

    public static string AzureOAuth2_Status3_0055 => "You are signed out";
}
