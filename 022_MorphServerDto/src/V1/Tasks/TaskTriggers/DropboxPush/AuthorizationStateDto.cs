/*
 * Reports an authorization status as a state enum with optional info and an optional error
 * message. Four static factories build it, one per state. Null optional members are omitted from
 * the JSON.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Morph.Server.Dto.V1.Tasks.TaskTriggers.DropboxPush;

public class AuthorizationStateDto
{
	[JsonProperty("state")]
	[JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]
	public AuthorizationStateType State { get; set; }

	[JsonProperty("authorizationInfo", NullValueHandling = NullValueHandling.Ignore)]
	public AuthorizationInfoDto? AuthorizationInfo { get; set; }

	[JsonProperty("errorMessage", NullValueHandling = NullValueHandling.Ignore)]
	public string? ErrorMessage { get; set; }

	/// <summary>
	/// Only State is set, so both optional members are null and omitted.
	/// </summary>
	public static AuthorizationStateDto NotAuthorized() => new() { State = AuthorizationStateType.NotAuthorized };

	public static AuthorizationStateDto Authorized(AuthorizationInfoDto authorizationInfo) =>
		new()
		{
			State = AuthorizationStateType.Authorized,
			AuthorizationInfo = authorizationInfo,
		};

	/// <summary>
	/// A null message is replaced with a placeholder, so this state always carries some text.
	/// </summary>
	public static AuthorizationStateDto AuthorizationFailed(string errorMessage, AuthorizationInfoDto? authorizationInfo = null) =>
		new()
		{
			State = AuthorizationStateType.AuthorizationFailed,
			ErrorMessage = errorMessage ?? "Error message not provided",
			AuthorizationInfo = authorizationInfo,
		};

	/// <summary>
	/// Unlike AuthorizationFailed, this factory throws on a null message. An empty string is still
	/// accepted.
	/// </summary>
	public static AuthorizationStateDto Failure(string message, AuthorizationInfoDto? authorizationInfo = null)
	{
		_ = message ?? throw new ArgumentNullException(nameof(message));
		return new AuthorizationStateDto
		{
			ErrorMessage = message,
			State = AuthorizationStateType.Failure,
			AuthorizationInfo = authorizationInfo,
		};
	}
}
