/*
 * Holds the settings for a OneDrive connector that signs in through MSAL. These cover the app
 * client ID, the tenant, two optional write-permission flags, and the cached sign-in result (the
 * MSAL string, user principal and issue date). Scopes builds the requested permission list from
 * the flags. AuthVersion hashes the settings that shape authorization, so changing any of them
 * gives a new value. Reset discards the cached sign-in, and WasAuthorized reports whether one is
 * held. Read, Save and Clone carry every settable field through XML and copies.
 */
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Interfaces;
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Morph.CSContracts.DataConnectors;

[DisplayName("OneDrive")]
[DataConnectorClass(ClassName, "OneDrive connector", CategoryName, true)]
[SystemAttribute(KnownSystem.OneDrive)]
[CapsuleCapableConnector(typeof(OneDriveCapsuleRouter))]
public class OneDriveDataConnector
	: DataConnectorBase, IMsalDataConnector, IHasAuthVersion
{
	private bool filesReadWrite;
	private bool filesReadWriteAll;
	private string clientId = DefaultClientId;
	private string tenant = string.Empty;
	/// <summary>
	/// Read access is always requested. The field has no setter and is not saved, read or copied.
	/// </summary>
	private readonly bool filesRead = true;
	private string msalString = string.Empty;
	private string userPrincipalName = string.Empty;
	private DateTime? issueDate;

	public const string ClassName = "OneDrive";
	public const string CategoryName = "Microsoft";

	/// <summary>
	/// ClientId starts with this value, and Read falls back to it when client_id is absent.
	/// IsDefaultClientId compares against it, ignoring case.
	/// </summary>
	public const string DefaultClientId = "00000000-0000-0000-0000-000000000000";

	public OneDriveDataConnector() : base()
	{
		UseMutableState = true;
	}

	public string ClientId
	{
		get
		{
			return this.clientId;
		}
		set
		{
			this.clientId = value;
		}
	}

	public string Tenant
	{
		get
		{
			return this.tenant;
		}
		set
		{
			this.tenant = value;
		}
	}

	public bool FilesRead
	{
		get
		{
			return this.filesRead;
		}
	}

	public bool FilesReadWrite
	{
		get
		{
			return this.filesReadWrite;
		}
		set
		{
			this.filesReadWrite = value;
		}
	}

	public bool FilesReadWriteAll
	{
		get
		{
			return this.filesReadWriteAll;
		}
		set
		{
			this.filesReadWriteAll = value;
		}
	}

	public string MsalString
	{
		get
		{
			return this.msalString;
		}
		set
		{
			this.msalString = value;
		}
	}

	public string UserPrincipalName
	{
		get
		{
			return this.userPrincipalName;
		}
		set
		{
			this.userPrincipalName = value;
		}
	}

	public DateTime? IssueDate
	{
		get
		{
			return this.issueDate;
		}
		set
		{
			this.issueDate = value;
		}
	}

	/// <summary>
	/// Clears only the cached sign-in, so WasAuthorized becomes false. Client, tenant and
	/// permission flags stay as they are. AuthVersion also changes, because the issue date becomes
	/// null.
	/// </summary>
	public void Reset()
	{
		MsalString = string.Empty;
		UserPrincipalName = string.Empty;
		IssueDate = null;
	}

	public bool WasAuthorized
	{
		get
		{
			return !string.IsNullOrEmpty(MsalString);
		}
	}

	public bool IsDefaultClientId
	{
		get
		{
			return StringUtil.AreStringsEqualCaseInsensitive(ClientId, DefaultClientId);
		}
	}

	/// <summary>
	/// Files.Create and Files.Read are always included and each flag appends one scope. With both
	/// flags set the result is Files.Create, Files.Read, Files.ReadWrite, Files.ReadWrite.All, in
	/// that order.
	/// </summary>
	public string[] Scopes
	{
		get
		{
			var defaultScopes = new List<string>([
				"Files.Create",
				"Files.Read",
			]);
			if (FilesReadWrite)
			{
				defaultScopes.Add("Files.ReadWrite");
			}
			if (FilesReadWriteAll)
			{
				defaultScopes.Add("Files.ReadWrite.All");
			}
			return [.. defaultScopes];
		}
	}

	/// <summary>
	/// The hash input leaves out the MSAL string and the user principal. Flags enter as literal
	/// "true" or "false", and the issue date uses the round-trip "o" format, or null when unset.
	/// </summary>
	public string AuthVersion
	{
		get
		{
			string[] authValues =
			[
				ClientId,
				Tenant,
				FilesReadWrite ? "true" : "false",
				FilesReadWriteAll ? "true" : "false",
				IssueDate?.ToString("o"),
			];
			return DataConnectorHelpers.ComputeAuthHash(authValues);
		}
	}

	/// <summary>
	/// A missing client_id restores the default client ID, and missing flags read as false.
	/// IssueDate stays null when issue_date is absent.
	/// </summary>
	public override void Read(XElement data)
	{
		base.Read(data);

		ClientId = XmlUtil.GetXAttributeValue(data, "client_id", DefaultClientId);
		Tenant = XmlUtil.GetXAttributeValue(data, "tenant");
		FilesReadWrite = XmlUtil.GetXAttributeBoolValue(data, "files_read_write", false);
		FilesReadWriteAll = XmlUtil.GetXAttributeBoolValue(data, "files_read_write_all", false);
		MsalString = XmlUtil.lsc(data, "msal_string", ConstData.VariableDataConnectorMsalString);
		UserPrincipalName = XmlUtil.lsd(data, "user_principal", ConstData.AttributeDataConnectorUserPrincipalName);
		IssueDate = XmlUtil.GetXAttributeNullableDateTimeValue(data, "issue_date");
	}

	public override XElement Save(string name)
	{
		XElement xElement = base.Save(name);
		XmlUtil.AddStringAttributeIfNotEmpty(xElement, "client_id", ClientId);
		XmlUtil.AddStringAttributeIfNotEmpty(xElement, "tenant", Tenant);
		xElement.Add(
				XmlUtil.CreateAttribute("files_read_write", FilesReadWrite),
				XmlUtil.CreateAttribute("files_read_write_all", FilesReadWriteAll)
			);
		XmlUtil.lsc(xElement, "msal_string", MsalString, ConstData.VariableDataConnectorMsalString);
		XmlUtil.lsd(xElement, "user_principal", UserPrincipalName, ConstData.AttributeDataConnectorUserPrincipalName);
		// The issue date is written only when set, in the "o" format, so an unset date leaves no
		// attribute behind.
		if (IssueDate.HasValue)
		{
			xElement.Add(XmlUtil.CreateAttribute("issue_date", IssueDate.Value.ToString("o")));
		}
		return xElement;
	}

	/// <summary>
	/// The cached sign-in is copied too, so the clone reports WasAuthorized exactly as the source
	/// does.
	/// </summary>
	public override DataConnectorBase Clone()
	{
		var connectorBase = Clone<OneDriveDataConnector>();
		connectorBase.ClientId = this.ClientId;
		connectorBase.Tenant = this.Tenant;
		connectorBase.FilesReadWrite = this.FilesReadWrite;
		connectorBase.FilesReadWriteAll = this.FilesReadWriteAll;
		connectorBase.MsalString = this.MsalString;
		connectorBase.UserPrincipalName = this.UserPrincipalName;
		connectorBase.IssueDate = this.IssueDate;
		return connectorBase;
	}

    /// <summary>
    /// The permissions text lists the same scopes in the same order as Scopes. The MSAL string and
    /// user principal are not shown.
    /// </summary>
    protected override void GenerateDocumentationOverride(Subsection subsection)
    {
        var table = new Documentation.Table(2);
        subsection.Items.Add(table);

        table.AddRow("Property", "Value");
        string clientId = ClientId;
        if (IsDefaultClientId)
        {
            clientId += " (default)";
        }
        table.AddRow("Client ID", clientId);
        table.AddRow("Tenant", Tenant);
        string permissions = "Files.Create, Files.Read";
        if (FilesReadWrite)
        {
            permissions += ", Files.ReadWrite";
        }
        if (FilesReadWriteAll)
        {
            permissions += ", Files.ReadWrite.All";
        }
        table.AddRow("OneDrive permissions", permissions);
    }
}
