/*
 * Holds the settings for an Azure Blob Storage connection and maps them to and from an XML
 * element. AuthenticationType chooses one of two sets of settings. Interactive MSAL uses client
 * id, tenant, account, default partition and a stored sign-in state; ContainerSas uses a single
 * SAS URL. Read and Save both switch on that type and touch only the chosen set's attributes, so
 * fields of the other set are neither loaded nor written, and any other type value throws.
 * WasAuthorized and AuthVersion are worked out from the current fields, and Reset clears only the
 * MSAL sign-in state.
 */
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.DataConnectors;

[DisplayName(ClassName)]
[DataConnectorClass(ClassName, "Azure Blob Storage connector", CategoryName, true)]
[SystemAttribute(KnownSystem.AzureBlobStorage)]
public class AzureBlobStorageDataConnector : DataConnectorBase, IMsalDataConnector, IHasDefaultPartition, IRequiresPartition, IHasAuthVersion
{
	public const string ClassName = "Azure Blob Storage";
	public const string CategoryName = "Microsoft";
	public const string DefaultClientId = "00000000-0000-0000-0000-000000000000";

	private AzureBlobStorageAuthenticationType authenticationType;

	/// <summary>
	/// Starts as the same expression that IsDefaultClientId compares against and that Read falls
	/// back to, so a new connector counts as using the default client id until ClientId is changed.
	/// </summary>
	private string clientId = dw.alr(14714788);
	private string tenant = string.Empty;
	private string accountName = string.Empty;
	private string defaultPartition = string.Empty;
	/// <summary>
	/// True here and also in Read when the attribute is absent, so XML without it keeps this
	/// setting on.
	/// </summary>
	private bool useHierarchicalNamespace = true;
	
	private string msalString = string.Empty;

	//properties used for MSAL authentication
	private string userPrincipalName = string.Empty;
	
	private DateTime? issueDate;

	/// <summary>
	/// Unlike the other strings this starts as null; WasAuthorized uses IsNullOrWhiteSpace, so null
	/// counts as not authorized.
	/// </summary>
	private string sasUrl;

	public AzureBlobStorageDataConnector()
	{
		this.UseMutableState = true;
	} //.ctor

	public AzureBlobStorageAuthenticationType AuthenticationType
	{
		get => this.authenticationType;
		set => this.authenticationType = value;
	}

	//e.g. from https://entra.microsoft.com
	public string ClientId
	{
		get => this.clientId;
		set => this.clientId = value;
	}

	//e.g. tenant domain or Tenant GUID.
	public string Tenant
	{
		get => this.tenant;
		set => this.tenant = value;
	}

	public string AccountName
	{
		get => this.accountName;
		set => this.accountName = value;
	}

	public string DefaultPartition
	{
		get => this.defaultPartition;
		set => this.defaultPartition = value;
	}

	public bool UseHierarchicalNamespace
	{
		get => this.useHierarchicalNamespace;
		set => this.useHierarchicalNamespace = value;
	}

	//Variable length string that contains sensitive info on tokens to stay connected
	//THIS PROPERTY SHOULD NEVER BE SERIALIZED TO LOG FILES, ERROR MESSAGES OR OTHER
	//UNTRUSTED DESTINATIONS.
	public string MsalString
	{
		get => this.msalString;
		set => this.msalString = value;
	}

	//Non-sensitive.
	public string UserPrincipalName
	{
		get => this.userPrincipalName;
		set => this.userPrincipalName = value;
	}

	public DateTime? IssueDate
	{
		get => this.issueDate;
		set => this.issueDate = value;
	}

	public string SasUrl
	{
		get => this.sasUrl;
		set => this.sasUrl = value;
	}

	/// <summary>
	/// Client id, tenant, account and SAS URL are left as they are; afterwards WasAuthorized is
	/// false for InteractiveMsal because MsalString is empty.
	/// </summary>
	public void Reset()
	{
		this.MsalString = string.Empty;
		this.UserPrincipalName = string.Empty;
		this.IssueDate = null;
	} //Reset

	/// <summary>
	/// Checks only that the credential for the chosen type is present, not that it works; for
	/// example ContainerSas with a SasUrl of three spaces gives false, and any other enum value
	/// also gives false.
	/// </summary>
	public bool WasAuthorized => this.AuthenticationType switch
	{
		AzureBlobStorageAuthenticationType.InteractiveMsal => !string.IsNullOrWhiteSpace(this.MsalString),
		AzureBlobStorageAuthenticationType.ContainerSas => !string.IsNullOrWhiteSpace(this.SasUrl),
		_ => false
	};

	public bool IsDefaultClientId => StringUtil.AreStringsEqualCaseInsensitive(this.ClientId, dw.alr(14714788));
	public string[] Scopes => [dw.alr(14714767)];

	/// <summary>
	/// UserPrincipalName and IssueDate are inputs, so Reset or a new sign-in changes what is passed
	/// in; SasUrl and AuthenticationType are not inputs, and a null IssueDate contributes an empty
	/// string.
	/// </summary>
	public string AuthVersion => DataConnectorHelpers.ComputeAuthHash(this.ClientId, this.Tenant, this.UserPrincipalName,
			this.AccountName, this.IssueDate?.ToString(dw.alr(14691839)) ?? string.Empty);

	public override void Read(XElement data)
	{
		base.Read(data);
		// Type and namespace flag are read before the switch because the switch depends on the
		// type; a missing type attribute selects InteractiveMsal.
		this.AuthenticationType = data.GetXAttributeEnumValue<AzureBlobStorageAuthenticationType>(dw.alr(14714818), AzureBlobStorageAuthenticationType.InteractiveMsal);
		this.UseHierarchicalNamespace = data.GetXAttributeBoolValue(dw.alr(14714843), true);
		
		switch (this.AuthenticationType)
		{
			case AzureBlobStorageAuthenticationType.InteractiveMsal:
				this.ClientId = data.GetXAttributeValue(dw.alr(14719034), dw.alr(14714788));
				this.Tenant = data.GetXAttributeValue(dw.alr(14718985), true, false);
				this.DefaultPartition = data.GetXAttributeValue(dw.alr(14713862), true, false);
				this.AccountName = data.GetXAttributeValue(dw.alr(14718998), true, false);
				this.MsalString = data.SecureAttribute(dw.alr(14719080), dw.alr(14719097));
				this.UserPrincipalName = data.ObscuredAttribute(dw.alr(14719140), dw.alr(14719164));
				this.IssueDate = data.GetXAttributeNullableDateTimeValue(dw.alr(14719207));
				break;
			
			// In SAS mode only the URL is loaded; ClientId, Tenant and the MSAL fields keep
			// whatever values this instance already held.
			case AzureBlobStorageAuthenticationType.ContainerSas:
				this.SasUrl = data.ObscuredAttribute(dw.alr(14719223), dw.alr(14719172));
				break;
			
			default: 
				throw new ArgumentOutOfRangeException(); 
		}
	} //Read

	public override XElement Save(string name)
	{
		var result = base.Save(name);

		// Written for every type so that Read can pick the same branch on reload.
		result.Add(XmlUtil.CreateAttribute(dw.alr(14714818), this.AuthenticationType));
		result.Add(XmlUtil.CreateAttribute(dw.alr(14714843), this.UseHierarchicalNamespace));
		
		switch (this.AuthenticationType)
		{
			case AzureBlobStorageAuthenticationType.InteractiveMsal:
				// Empty strings are left out; an absent ClientId attribute makes Read fall back to
				// the same expression the field starts with.
				result.AddStringAttributeIfNotEmpty(dw.alr(14719034), this.ClientId);
				result.AddStringAttributeIfNotEmpty(dw.alr(14718985), this.Tenant);
				result.AddStringAttributeIfNotEmpty(dw.alr(14713862), this.DefaultPartition);
				result.AddStringAttributeIfNotEmpty(dw.alr(14718998), this.AccountName);
				result.SecureAttribute(dw.alr(14719080), this.MsalString, dw.alr(14719097));
				result.ObscuredAttribute(dw.alr(14719140), this.UserPrincipalName, dw.alr(14719164));
				
				// Written only when set, matching Read, which loads a nullable value.
				if (this.IssueDate != null)
					result.Add(XmlUtil.CreateAttribute(dw.alr(14719207), this.IssueDate.Value.ToString(dw.alr(14789776))));
				
				break;
			
			case AzureBlobStorageAuthenticationType.ContainerSas:
				// Only the SAS URL is stored for this type, so MSAL fields held in memory are not
				// persisted while the type is ContainerSas.
				result.ObscuredAttribute(dw.alr(14719223), this.SasUrl, dw.alr(14719172));
				break;
			
			default: 
				throw new ArgumentOutOfRangeException(); 
		} //switch

		return result;
	} //Save

	public override DataConnectorBase Clone()
	{
		// After the base copy, every field of this class is copied explicitly, including both sets
		// of settings, so a clone keeps values that Save would drop for the current type.
		var result = this.Clone<AzureBlobStorageDataConnector>();
		result.AuthenticationType = this.AuthenticationType;
		result.ClientId = this.ClientId;
		result.Tenant = this.Tenant;
		result.MsalString = this.MsalString;
		result.UserPrincipalName = this.UserPrincipalName;
		result.IssueDate = this.IssueDate;
		result.DefaultPartition = this.DefaultPartition;
		result.AccountName = this.AccountName;
		result.SasUrl = this.SasUrl;
		result.UseHierarchicalNamespace = this.UseHierarchicalNamespace;
		
		return result;
	} //Clone

	protected override void GenerateDocumentationOverride(Subsection subsection)
	{
		var table = new Documentation.Table(2);
		subsection.Items.Add(table);

		table.AddRow(dw.alr(14713487), dw.alr(14769767));

		// Copied to a local so that the suffix for the default client id appears only in the
		// documentation, not in ClientId itself.
		var clientId = this.ClientId;
		if (this.IsDefaultClientId)
			clientId += dw.alr(14719279);

		if (!string.IsNullOrEmpty(this.DefaultPartition))
			table.AddRow(dw.alr(14719333), this.DefaultPartition);

		// These rows are added for both authentication types, and the SAS URL is never listed.
		table.AddRow(dw.alr(14719357), this.UseHierarchicalNamespace.BoolToYesNo());
		table.AddRow(dw.alr(14719326), this.AccountName);
		table.AddRow(dw.alr(14719417), clientId);
		table.AddRow(dw.alr(14718985), this.Tenant);
		table.AddRow(dw.alr(14719383), dw.alr(14714767));
	} //GenerateDocumentationOverride
} //AzureBlobStorageDataConnector
