/*
 * Holds the settings for a BigQuery connection and turns the stored service-account key into a
 * Google credential. Those settings are the key file's name, bytes and date, the project id, the
 * schema filter and the export timeout. Read and Save map the settings to and from XML; the key
 * bytes and date are handled only when the file name is non-empty. Clone copies the settings into
 * a new instance.
 */
using System.Xml.Linq;
using Google.Apis.Auth.OAuth2;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.DataConnectors;

[DisplayName("BigQuery (export only)")]
[DataConnectorClass(ClassName, "BigQuery connector", CategoryName, true)]
[SystemAttribute(KnownSystem.BigQuery)]
[LogicOwner(CodeOwners.BelriRo)]
public class BigQueryDataConnector : DataConnectorBase, IDataConnectorWithSchemas
{
	public const string ClassName = "BigQuery";
	public const string CategoryName = "Google";
	/// <summary>
	/// Used both as the field's initial value and as Read's fallback when the attribute is missing.
	/// </summary>
	public const int DefaultExportTimeout = 1800;

	private string privateKeyFileName = string.Empty;
	/// <summary>
	/// Null until a key is loaded; both GetGoogleCredential overloads reject null.
	/// </summary>
	private byte[] privateKeyContent;
	private DateTime? privateKeyDate;
	private string projectId = string.Empty;
	private bool filterSchemas;
	private FilterSchemasMode filterSchemasMode;
	private StringCollection schemas = new StringCollection();
	private int exportTimeout = DefaultExportTimeout;

	public string PrivateKeyFileName { get => this.privateKeyFileName; set => this.privateKeyFileName = value; }
	public byte[] PrivateKeyContent { get => this.privateKeyContent; set => this.privateKeyContent = value; }
	public DateTime? PrivateKeyDate { get => this.privateKeyDate; set => this.privateKeyDate = value; }
	public string ProjectId { get => this.projectId; set => this.projectId = value; }
	public bool FilterSchemas { get => this.filterSchemas; set => this.filterSchemas = value; }
	public FilterSchemasMode FilterSchemasMode { get => this.filterSchemasMode; set => this.filterSchemasMode = value; }
	public StringCollection Schemas { get => this.schemas; set => this.schemas = value; }
	public int ExportTimeout { get => this.exportTimeout; set => this.exportTimeout = value; }

	/// <summary>
	/// The bytes are wrapped in a stream that is disposed when the method returns; the Google
	/// library parses the service-account data during the call, so the returned credential does not
	/// need the stream afterwards.
	/// </summary>
	public static GoogleCredential GetGoogleCredential(byte[] privateKeyContent)
	{
		ArgumentNullException.ThrowIfNull(privateKeyContent, dw.alr(14719536));
		using var stream = new MemoryStream(privateKeyContent);
		return GoogleCredential.FromServiceAccountCredential(ServiceAccountCredential.FromServiceAccountData(stream));
	} //GetGoogleCredential

	public GoogleCredential GetGoogleCredential()
	{
		// Checked here so that a connector without a key fails with a message starting with its
		// display name, instead of the argument exception from the static overload.
		if (this.PrivateKeyContent == null)
			throw new Exception($"{this.DisplayName}{dw.alr(14719547)}");

		return GetGoogleCredential(this.PrivateKeyContent);
	} //GetGoogleCredential

	public override void Read(XElement data)
	{
		base.Read(data);
		this.PrivateKeyFileName = data.GetXAttributeValue(dw.alr(14719607), true, false);

		// Key bytes and date are read only when a file name is present; otherwise both keep the
		// values this instance already had, which is null on a new connector.
		if (!string.IsNullOrEmpty(this.PrivateKeyFileName))
			this.PrivateKeyContent = data.SecureBytesAttribute(dw.alr(14719568), dw.alr(14719656));

		if (!string.IsNullOrEmpty(this.PrivateKeyFileName))
			this.PrivateKeyDate = data.GetXAttributeNullableDateTimeValue(dw.alr(14719635));

		this.ProjectId = data.GetXAttributeValue(dw.alr(14742058), true, false);
		// A missing filter flag means false and a missing mode means Blacklist.
		this.FilterSchemas = data.GetXAttributeBoolValue(dw.alr(14719720), false);
		this.FilterSchemasMode = data.GetXAttributeEnumValue<FilterSchemasMode>(dw.alr(14719740), CSContracts.FilterSchemasMode.Blacklist);

		// The schemas element is optional; when it is absent the existing collection is left as it
		// is, matching Save, which omits it for an empty list.
		if (data.Element(dw.alr(14719700)) != null)
			this.Schemas.Read(data.Element(dw.alr(14719700))!);

		this.ExportTimeout = data.GetXAttributeIntValue(dw.alr(14741473), DefaultExportTimeout);
	} //Read

	public override XElement Save(string name)
	{
		var result = base.Save(name);
		// Always written, even when empty, because Read uses it to decide whether the key
		// attributes are there.
		result.Add(XmlUtil.CreateAttribute(dw.alr(14719607), this.PrivateKeyFileName));

		if (!string.IsNullOrEmpty(this.PrivateKeyFileName))
			result.SecureAttribute(dw.alr(14719568), this.PrivateKeyContent, dw.alr(14719656));
		// Written under the same condition as the key, so the conditions in Read and Save stay
		// matched.
		if (!string.IsNullOrEmpty(this.PrivateKeyFileName))
			result.Add(XmlUtil.CreateAttribute(dw.alr(14719635), this.PrivateKeyDate!.Value.ToString(dw.alr(14789776))));
		
		result.Add(XmlUtil.CreateAttribute(dw.alr(14742058), this.ProjectId));
		result.Add(XmlUtil.CreateAttribute(dw.alr(14719720), this.FilterSchemas),
		           XmlUtil.CreateAttribute(dw.alr(14719740), this.FilterSchemasMode));
		
		if (!this.Schemas.IsListNullOrEmpty())
			result.Add(this.Schemas.Save(dw.alr(14719700)));

		result.Add(XmlUtil.CreateAttribute(dw.alr(14741473), this.ExportTimeout));
		return result;
	} //Save

	public override DataConnectorBase Clone()
	{
		// Schemas is cloned, while PrivateKeyContent is assigned, so the clone and the original
		// refer to the same byte array.
		var result = this.Clone<BigQueryDataConnector>();
		result.PrivateKeyFileName = this.PrivateKeyFileName;
		result.PrivateKeyContent = this.PrivateKeyContent;
		result.PrivateKeyDate = this.PrivateKeyDate;
		result.ProjectId = this.ProjectId;
		result.FilterSchemas = this.FilterSchemas;
		result.FilterSchemasMode = this.FilterSchemasMode;
		result.Schemas = this.Schemas.Clone();
		result.ExportTimeout = this.ExportTimeout;
		return result;
	} //Clone

	protected override void GenerateDocumentationOverride(Subsection subsection)
	{
		var table = new Documentation.Table(2);
		subsection.Items.Add(table);

		table.AddRow(dw.alr(14713487), dw.alr(14769767));
		table.AddRow(dw.alr(14719778), this.PrivateKeyFileName);
		// Only the date part is shown, and a missing date gives an empty cell.
		table.AddRow(dw.alr(14719796), this.PrivateKeyDate?.Date.ToString() ?? string.Empty);
		// ProjectId and the schema filter are not listed; the timeout is shown with a fixed suffix
		// appended.
		table.AddRow(dw.alr(14719760), $"{this.ExportTimeout}{dw.alr(14719850)}");
	} //GenerateDocumentationOverride
} //BigQueryDataConnector
