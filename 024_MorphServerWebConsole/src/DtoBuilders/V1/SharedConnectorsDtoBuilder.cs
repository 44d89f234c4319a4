/*
 * Projects shared data connectors into versioned DTOs (V4, V5, V6) and builds the catalog of
 * capsule form profiles. V6 output comes from a ProjectedSharedConnector, which supplies connector
 * XML that may replace the stored XML, plus the editor policy. Private helpers render the policy
 * enums and form field kinds as fixed strings, and most fall back to a default string for values
 * they don't list.
 */
using System.Linq;
using Morph.CSContracts.DataConnectors.Capsules;
using Morph.DataDrivers.RepositoryProviders.Model;
using Morph.Server.BusinessLogic.Capsules;
using Morph.Server.Dto.V1.SharedConnectors;

namespace Morph.Server.WebConsole.DtoBuilders.V1;

public static class SharedConnectorsDtoBuilder
{
	internal static SharedConnectorV5Dto ToDto(SharedConnector x)
	{
		return new SharedConnectorV5Dto
		{
			ConnectorData = { Class = x.ConnectorData.Class, Name = x.ConnectorData.Name, ProjectVersion = x.ConnectorData.ProjectVersion, XmlValue = x.ConnectorData.XmlValue },
			Id = x.Id,
			LastUpdated = x.LastUpdated,
			UserName = x.UserName
		};
	}

	internal static SharedConnectorV6Dto ToV6Dto(ProjectedSharedConnector projected)
	{
		global::System.ArgumentNullException.ThrowIfNull(projected, "projected");
		SharedConnector sharedConnector = projected.Original;
		return new SharedConnectorV6Dto
		{
			Id = sharedConnector.Id,
			UserName = sharedConnector.UserName,
			LastUpdated = sharedConnector.LastUpdated,
			ConnectorData = 
			{
				Class = sharedConnector.ConnectorData.Class,
				Name = sharedConnector.ConnectorData.Name,
				ProjectVersion = sharedConnector.ConnectorData.ProjectVersion,
				XmlValue = (projected.ProjectedConnectorXml ?? sharedConnector.ConnectorData.XmlValue)
			},
			EditorPolicy = ToEditorPolicyDto(projected)
		};
	}

	/// <summary>
	/// Only form-shaped profiles from KnownUiProfiles.All are included, each turned into its key
	/// plus its field list in FormFields order. A new list is built on every call.
	/// </summary>
	public static global::System.Collections.Generic.IReadOnlyList<CapsuleProfileDto> GetCapsuleProfileCatalog()
	{
		return (from p in KnownUiProfiles.All.Values
			where p.IsFormShaped
			select ToCapsuleProfileDto(p)).ToList();
	}

	private static CapsuleProfileDto ToCapsuleProfileDto(CapsuleUiProfile profile)
	{
		return new CapsuleProfileDto
		{
			Key = profile.Key,
			Fields = profile.FormFields.Select(ToCapsuleFormFieldDto).ToList()
		};
	}

	private static CapsuleFormFieldDto ToCapsuleFormFieldDto(CapsuleFormField field)
	{
		return new CapsuleFormFieldDto
		{
			Name = field.Name,
			Kind = ToFormFieldKindString(field.Kind),
			Label = field.Label
		};
	}

	/// <summary>
	/// Unlike the status and editor-mode helpers, an unrecognized kind throws
	/// InvalidOperationException instead of falling back to a default string.
	/// </summary>
	private static string ToFormFieldKindString(FormFieldKind kind)
	{
		string result;
		switch (kind)
		{
		case FormFieldKind.Text:
			result = "text";
			break;
		case FormFieldKind.Secret:
			result = "secret";
			break;
		default:
			throw new global::System.InvalidOperationException($"Unknown form field kind: {kind}");
		}
		return result;
	}

	/// <summary>
	/// Flags, the UI profile key and both save tokens pass through unchanged; only the scope,
	/// status and editor mode are converted to strings.
	/// </summary>
	internal static ConnectorEditorPolicyDto ToEditorPolicyDto(ProjectedSharedConnector projected)
	{
		global::System.ArgumentNullException.ThrowIfNull(projected, "projected");
		return new ConnectorEditorPolicyDto
		{
			CredentialScope = ToScopeString(projected.CredentialScope),
			CapsuleStatus = ToStatusString(projected.CapsuleStatus),
			EditorMode = ToEditorModeString(projected.EditorMode),
			CanEditBase = projected.CanEditBase,
			CanAuthorizePerSpace = projected.CanAuthorizePerSpace,
			CanAuthorizePerUser = projected.CanAuthorizePerUser,
			CapsuleUiProfileKey = projected.CapsuleUiProfileKey,
			SharedSaveToken = projected.SharedSaveToken,
			CapsuleSaveToken = projected.CapsuleSaveToken
		};
	}

	/// <summary>
	/// The legacy shape always reports Id 0, whatever the connector's real Id is.
	/// </summary>
	internal static SharedConnectorV4Dto ToLegacyDto(SharedConnector x)
	{
		return new SharedConnectorV4Dto
		{
			ConnectorData = { Class = x.ConnectorData.Class, Name = x.ConnectorData.Name, ProjectVersion = x.ConnectorData.ProjectVersion, XmlValue = x.ConnectorData.XmlValue },
			Id = 0L,
			LastUpdated = x.LastUpdated,
			UserName = x.UserName
		};
	}

	/// <summary>
	/// Every scope other than PerUser maps to "Shared".
	/// </summary>
	private static string ToScopeString(ConnectorCredentialScope scope)
	{
		return (scope == ConnectorCredentialScope.PerUser) ? "PerUser" : "Shared";
	}

	/// <summary>
	/// Any status not listed here, including unknown values, becomes "NotApplicable".
	/// </summary>
	private static string ToStatusString(CapsuleStatus status)
	{
		string result;
		switch (status)
		{
		case CapsuleStatus.AuthorizationRequired:
			result = "AuthorizationRequired";
			break;
		case CapsuleStatus.Resolved:
			result = "Resolved";
			break;
		case CapsuleStatus.Stale:
			result = "Stale";
			break;
		default:
			result = "NotApplicable";
			break;
		}
		return result;
	}

	/// <summary>
	/// Any mode other than CapsuleOnly and ReadOnly, including unknown values, becomes
	/// "FullConnector".
	/// </summary>
	private static string ToEditorModeString(ConnectorEditorMode mode)
	{
		string result;
		switch (mode)
		{
		case ConnectorEditorMode.CapsuleOnly:
			result = "CapsuleOnly";
			break;
		case ConnectorEditorMode.ReadOnly:
			result = "ReadOnly";
			break;
		default:
			result = "FullConnector";
			break;
		}
		return result;
	}
}
