/*
 * Holds, validates and persists the settings of a workflow step that sends a series of uniform
 * HTTP requests built from input columns and parameters, then ignores, returns or saves the
 * responses. The setters only store values. The logic lives in methods that branch on three
 * switches: whether Method carries a body (BodyType then picks which body settings count),
 * ResponseMode (which response settings count), and SendRequestsInParallel. ValidateProperties,
 * CollectColumnNames, CollectParameterNames, ReadOverride, Save and GenerateDocumentation mostly
 * follow the same branch tree, while Clone copies every setting regardless of branch. ReadOverride
 * and Save share element and attribute names and must be changed together.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using System.Xml.Linq;

namespace Morph.CSContracts.Actions;

[Morph.CSContracts.Attributes.DisplayName("Iterate Web request")]
[HelpTopic("iteratewebrequest")]
[MiniHelp("Send multiple uniform HTTP requests to an endpoint and capture the responses.")]
[ActionCategory("Workflow", ["App/Cloud", "External"])]
[Capabilities.ActionCapability(Capabilities.ActionCapability.ManageWorkflow)]
[Capabilities.ActionCapability(Capabilities.ActionCapability.SendWebRequest)]
[Capabilities.ActionCapability(Capabilities.ActionCapability.Loop)]
[Capabilities.ActionCapability(Capabilities.ActionCapability.SendWebRequest)]
[Capabilities.ActionCapability(Capabilities.ActionCapability.ImportData)]
[Capabilities.ActionCapability(Capabilities.ActionCapability.ExportData)]
[Capabilities.ActionCapability(Capabilities.ActionCapability.SendMessage)]
[Morph.CSContracts.Capabilities.System(SystemAttributeMode.Exclude, [KnownSystem.OData])]
[LogicOwner(CodeOwners.Constantin_Bridarix)]
public class IterateWebRequestAction : ActionBase, IActionWithDataConnector<Morph.CSContracts.DataConnectors.WebLocationDataConnector>
{
	/// <summary>
	/// Replaced wholesale by Clone and by the setter, but ReadOverride and
	/// SetDataConnectorReference mutate the existing instance in place.
	/// </summary>
	private WebLocationDefinition _webLocationDefinition = new WebLocationDefinition();

	private WebRequestMethod _method;

	private TypifiedText _path = new TypifiedText(TypifiedTextType.Text);

	private bool _addUrlParameters;

	/// <summary>
	/// Unlike the other pair collections, this one starts with a single empty pair, so a new action
	/// already shows one URL parameter row.
	/// </summary>
	private TypifiedTextPairCollection _urlParameters = new TypifiedTextPairCollection([new TypifiedTextPair()], "url parameters", Morph.CSContracts.CSContractsConsts.FormValueName, Morph.CSContracts.CSContractsConsts.FormValueTypeName, "JSON property");

	private HttpHeaderCollection _headers = new HttpHeaderCollection();

	private IterateWebRequestBodyType _bodyType;

	private TypifiedTextPairCollection _json = new TypifiedTextPairCollection("Form property", Morph.CSContracts.CSContractsConsts.FormValueName, Morph.CSContracts.CSContractsConsts.FormValueTypeName, "JSON property");

	private CharsetDefinition _jsonCharsetDefinition = new CharsetDefinition();

	private string _columnName = string.Empty;

	private CharsetDefinition _columnCharsetDefinition = new CharsetDefinition();

	private TypifiedTextPairCollection _form = new TypifiedTextPairCollection("Form property", Morph.CSContracts.CSContractsConsts.FormValueName, Morph.CSContracts.CSContractsConsts.FormValueTypeName, "JSON property");

	private string _fileColumnName = string.Empty;

	private CharsetDefinition _fileCharsetDefinition = new CharsetDefinition();

	private bool _uploadFileAsIs;

	/// <summary>
	/// Starts at the shared default form-file field name; ReadOverride falls back to the same
	/// constant when the attribute is absent.
	/// </summary>
	private string _fieldName = Morph.CSContracts.CSContractsConsts.DefaultFormFileFieldName;

	private bool _useFileParameters;

	private TypifiedTextPairCollection _fileParameters = new TypifiedTextPairCollection("Form property", Morph.CSContracts.CSContractsConsts.FormValueName, Morph.CSContracts.CSContractsConsts.FormValueTypeName, "JSON property");

	private WebResponseMode _responseMode;

	private bool _keepColumnsFromInputDataset;

	private bool _addResponseColumnsToResult;

	private bool _addRequestColumnsToResult;

	private TypifiedPath _responseFolderPath = new TypifiedPath();

	private IterateWebResponseFileNameMode _responseFileNameMode;

	private string _responseFileColumnName = string.Empty;

	private bool _sendRequestsInParallel;

	/// <summary>
	/// The initial value 2 matches the first entry of DegreesOfParallelism. ReadOverride only
	/// overwrites it when parallel sending is on, and then uses 0 if the attribute is missing.
	/// </summary>
	private int _degreeOfParallelism = 2;

	public WebLocationDefinition WebLocationDefinition
	{
		get
		{
			return _webLocationDefinition;
		}
		set
		{
			_webLocationDefinition = value;
		}
	}

	/// <summary>
	/// Yields null unless the web location is of connector type, so callers can test for a
	/// connector dependency without checking the location type themselves.
	/// </summary>
	public Morph.CSContracts.DataConnectors.DataConnectorDefinition DataConnectorDefinition
	{
		get
		{
			if (WebLocationDefinition.Type != WebLocationType.DataConnector)
			{
				return null;
			}
			return WebLocationDefinition.DataConnectorDefinition;
		}
	}

	/// <summary>
	/// The type is switched first so that the DataConnectorDefinition getter stops returning null
	/// once the reference is set.
	/// </summary>
	public void SetDataConnectorReference(string name, bool isShared)
	{
		WebLocationDefinition.Type = WebLocationType.DataConnector;
		WebLocationDefinition.DataConnectorDefinition.SetReference(name, isShared);
	}

	/// <summary>
	/// Read-only methods (GET, HEAD, OPTIONS) count as inbound and every other method as outbound;
	/// CausesSideEffects uses the same three-method test.
	/// </summary>
	public DependencyKind DependencyKind
	{
		get
		{
			if (Morph.CSContracts.Util.HelperUtil.IsOneOf(Method, WebRequestMethod.Get, WebRequestMethod.Head, WebRequestMethod.Options))
			{
				return DependencyKind.Inbound;
			}
			return DependencyKind.Outbound;
		}
	}

	public WebRequestMethod Method
	{
		get
		{
			return _method;
		}
		set
		{
			_method = value;
		}
	}

	public TypifiedText Path
	{
		get
		{
			return _path;
		}
		set
		{
			_path = value;
		}
	}

	public bool AddUrlParameters
	{
		get
		{
			return _addUrlParameters;
		}
		set
		{
			_addUrlParameters = value;
		}
	}

	public TypifiedTextPairCollection UrlParameters
	{
		get
		{
			return _urlParameters;
		}
		set
		{
			_urlParameters = value;
		}
	}

	public HttpHeaderCollection Headers
	{
		get
		{
			return _headers;
		}
		set
		{
			_headers = value;
		}
	}

	public IterateWebRequestBodyType BodyType
	{
		get
		{
			return _bodyType;
		}
		set
		{
			_bodyType = value;
		}
	}

	public TypifiedTextPairCollection Json
	{
		get
		{
			return _json;
		}
		set
		{
			_json = value;
		}
	}

	public CharsetDefinition JsonCharsetDefinition
	{
		get
		{
			return _jsonCharsetDefinition;
		}
		set
		{
			_jsonCharsetDefinition = value;
		}
	}

	public string ColumnName
	{
		get
		{
			return _columnName;
		}
		set
		{
			_columnName = value;
		}
	}

	public CharsetDefinition ColumnCharsetDefinition
	{
		get
		{
			return _columnCharsetDefinition;
		}
		set
		{
			_columnCharsetDefinition = value;
		}
	}

	public TypifiedTextPairCollection Form
	{
		get
		{
			return _form;
		}
		set
		{
			_form = value;
		}
	}

	public string FileColumnName
	{
		get
		{
			return _fileColumnName;
		}
		set
		{
			_fileColumnName = value;
		}
	}

	public CharsetDefinition FileCharsetDefinition
	{
		get
		{
			return _fileCharsetDefinition;
		}
		set
		{
			_fileCharsetDefinition = value;
		}
	}

	public bool UploadFileAsIs
	{
		get
		{
			return _uploadFileAsIs;
		}
		set
		{
			_uploadFileAsIs = value;
		}
	}

	public string FieldName
	{
		get
		{
			return _fieldName;
		}
		set
		{
			_fieldName = value;
		}
	}

	public bool UseFileParameters
	{
		get
		{
			return _useFileParameters;
		}
		set
		{
			_useFileParameters = value;
		}
	}

	public TypifiedTextPairCollection FileParameters
	{
		get
		{
			return _fileParameters;
		}
		set
		{
			_fileParameters = value;
		}
	}

	public WebResponseMode ResponseMode
	{
		get
		{
			return _responseMode;
		}
		set
		{
			_responseMode = value;
		}
	}

	public bool KeepColumnsFromInputDataset
	{
		get
		{
			return _keepColumnsFromInputDataset;
		}
		set
		{
			_keepColumnsFromInputDataset = value;
		}
	}

	public bool AddResponseColumnsToResult
	{
		get
		{
			return _addResponseColumnsToResult;
		}
		set
		{
			_addResponseColumnsToResult = value;
		}
	}

	public bool AddRequestColumnsToResult
	{
		get
		{
			return _addRequestColumnsToResult;
		}
		set
		{
			_addRequestColumnsToResult = value;
		}
	}

	public TypifiedPath ResponseFolderPath
	{
		get
		{
			return _responseFolderPath;
		}
		set
		{
			_responseFolderPath = value;
		}
	}

	public IterateWebResponseFileNameMode ResponseFileNameMode
	{
		get
		{
			return _responseFileNameMode;
		}
		set
		{
			_responseFileNameMode = value;
		}
	}

	public string ResponseFileColumnName
	{
		get
		{
			return _responseFileColumnName;
		}
		set
		{
			_responseFileColumnName = value;
		}
	}

	public bool SendRequestsInParallel
	{
		get
		{
			return _sendRequestsInParallel;
		}
		set
		{
			_sendRequestsInParallel = value;
		}
	}

	public int DegreeOfParallelism
	{
		get
		{
			return _degreeOfParallelism;
		}
		set
		{
			_degreeOfParallelism = value;
		}
	}

	/// <summary>
	/// A new action starts in ReturnAsResult mode, whereas ReadOverride falls back to Ignore when
	/// the stored XML has no response-mode attribute.
	/// </summary>
	public IterateWebRequestAction()
		: base(1, 1)
	{
		ResponseMode = WebResponseMode.ReturnAsResult;
	}

	/// <summary>
	/// Adds errors to res and does not throw. Location, path and headers are always checked, URL
	/// parameters only when enabled, and the body settings only for the one BodyType selected when
	/// the method has a body. Settings for inactive body types are never validated, so they can
	/// hold stale values.
	/// </summary>
	public void ValidateProperties(ErrorCollection res, bool forPreview)
	{
		WebLocationDefinition.ValidateProperties(res, Module.Parameters, FirstInput);
		Path.ValidateProperties(res, "path", false, Module.Parameters, FirstInput);
		if (AddUrlParameters)
		{
			UrlParameters.ValidateProperties(res, Module.Parameters, FirstInput, Morph.CSContracts.CSContractsConsts.UrlParameterValueName, "url parameter");
		}
		Headers.ValidateProperties(res, Module.Parameters, FirstInput);
		// Body settings are only meaningful for methods that carry a body, so the whole body
		// branch is skipped for, e.g., GET.
		if (WebRequestAction.MethodHasBody(Method))
		{
			if (BodyType == IterateWebRequestBodyType.Json)
			{
				Json.ValidateProperties(res, Module.Parameters, FirstInput, Morph.CSContracts.CSContractsConsts.JsonValueName, Morph.CSContracts.CSContractsConsts.JsonValueTypeName);
			}
			else if (BodyType == IterateWebRequestBodyType.Column)
			{
				ValidationUtil.ValidateRequiredStringProperty(res, ColumnName, "Column", false);
			}
			else if (BodyType == IterateWebRequestBodyType.Form)
			{
				Form.ValidateProperties(res, Module.Parameters, FirstInput, Morph.CSContracts.CSContractsConsts.FormValueName, Morph.CSContracts.CSContractsConsts.FormValueTypeName);
			}
			else if (BodyType == IterateWebRequestBodyType.File)
			{
				ValidationUtil.ValidateRequiredStringProperty(res, FileColumnName, "File column", false);
				// Field name and file parameters apply only when the file is uploaded as is;
				// otherwise only the file column is required.
				if (UploadFileAsIs)
				{
					ValidationUtil.ValidateRequiredStringProperty(res, FieldName, "Field name", false);
					if (UseFileParameters)
					{
						FileParameters.ValidateProperties(res, Module.Parameters, FirstInput, Morph.CSContracts.CSContractsConsts.FormValueName, Morph.CSContracts.CSContractsConsts.FormValueTypeName);
					}
				}
			}
		}
		// A preview checks only what is needed to build requests. The response destination checks
		// below are skipped because a preview writes no files.
		if (forPreview)
		{
			return;
		}
		if (ResponseMode == WebResponseMode.SaveToFile)
		{
			ResponseFolderPath.ValidateProperties(res, "Response folder path", true, Project, Module.Parameters, FirstInput, false);
			if (ResponseFileNameMode == IterateWebResponseFileNameMode.Column)
			{
				ValidationUtil.ValidateRequiredStringProperty(res, ResponseFileColumnName, "Response file name", false);
				// Column existence can only be checked once the first input's dataset is known;
				// before that only the non-empty name rule applies.
				if (IsFirstInputCalculated)
				{
					ValidationUtil.ValidateColumnExistence(res, FirstInput!.Dataset, ResponseFileColumnName, null);
				}
			}
		}
	}

	protected override void ValidatePropertiesOverride(ErrorCollection res)
	{
		ValidateProperties(res, forPreview: false);
	}

	/// <summary>
	/// Returns null while properties are invalid, so no half-built summary is shown. Otherwise it
	/// joins the method description, the path when set, and the location description, e.g. method
	/// text, then " to " plus the path, then " using web server " plus the location.
	/// </summary>
	public override string? Description
	{
		get
		{
			if (ArePropertiesValid)
			{
				string text = "Send " + EnumUtil.GetEnumDescription(Method) + " web request";
				if (Path.HasValue)
				{
					text = text + " to " + Path.ToString(string.Empty, "(not defined)", false);
				}
				text = text + " using web server " + WebLocationDefinition.Description;
				return text;
			}
			return null;
		}
	}

	/// <summary>
	/// A request is treated as side-effect free only when it uses GET, HEAD or OPTIONS and does not
	/// write files. E.g. GET with ReturnAsResult yields false, GET with SaveToFile yields true, and
	/// POST yields true in any mode.
	/// </summary>
	public override bool CausesSideEffects
	{
		get
		{
			if (!Morph.CSContracts.Util.HelperUtil.IsOneOf(Method, WebRequestMethod.Get, WebRequestMethod.Head, WebRequestMethod.Options) || ResponseMode == WebResponseMode.SaveToFile)
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Gathers every input column this configuration refers to into RefColumnNames, following the
	/// same body-type branches as validation so that only the active body's columns are listed.
	/// </summary>
	public override void CollectColumnNames()
	{
		WebLocationDefinition.CollectColumnNames(RefColumnNames);
		// Column references inside the path are only gathered when the path is literal text; a
		// parameter-typed path contributes none.
		if (Path.Type == TypifiedTextType.Text)
		{
			CollectColumnNames(Path.Value);
		}
		if (AddUrlParameters)
		{
			UrlParameters.CollectColumnNames(RefColumnNames);
		}
		if (WebRequestAction.MethodHasBody(Method))
		{
			if (BodyType == IterateWebRequestBodyType.Json)
			{
				Json.CollectColumnNames(RefColumnNames);
			}
			else if (BodyType == IterateWebRequestBodyType.Column)
			{
				RefColumnNames.Add(ColumnName);
			}
			else if (BodyType == IterateWebRequestBodyType.Form)
			{
				Form.CollectColumnNames(RefColumnNames);
			}
			else if (BodyType == IterateWebRequestBodyType.File)
			{
				RefColumnNames.Add(FileColumnName);
				if (UploadFileAsIs && UseFileParameters)
				{
					FileParameters.CollectColumnNames(RefColumnNames);
				}
			}
		}
		Headers.CollectColumnNames(RefColumnNames);
		// This check depends only on the file-name mode and not on ResponseMode, so a Column
		// file-name mode adds its column even when responses are not saved to files.
		if (ResponseFileNameMode == IterateWebResponseFileNameMode.Column)
		{
			RefColumnNames.Add(ResponseFileColumnName);
		}
		if (ResponseMode == WebResponseMode.SaveToFile)
		{
			ResponseFolderPath.CollectColumnNames(RefColumnNames);
		}
	}

	/// <summary>
	/// Mirrors CollectColumnNames for parameter references. The Column body type and the file
	/// column add nothing here because they name columns, not parameters.
	/// </summary>
	public override void CollectParameterNames()
	{
		WebLocationDefinition.CollectParameterNames(RefParameterNames);
		if (Path.HasValue)
		{
			// A text path may embed parameter placeholders, which are parsed out of the template;
			// a parameter-typed path stores the parameter name directly as its value.
			if (Path.Type == TypifiedTextType.Text)
			{
				RefParameterNames.AddRange(Morph.DataServices.ParameterTextTemplate.CollectParamNamesFromText(Path.Value));
			}
			else if (Path.Type == TypifiedTextType.Parameter)
			{
				RefParameterNames.Add(Path.Value);
			}
		}
		if (AddUrlParameters)
		{
			UrlParameters.CollectParameterNames(RefParameterNames);
		}
		Headers.CollectParameterNames(RefParameterNames);
		if (WebRequestAction.MethodHasBody(Method))
		{
			if (BodyType == IterateWebRequestBodyType.Json)
			{
				Json.CollectParameterNames(RefParameterNames);
			}
			else if (BodyType == IterateWebRequestBodyType.Form)
			{
				Form.CollectParameterNames(RefParameterNames);
			}
			else if (BodyType == IterateWebRequestBodyType.File && UploadFileAsIs && UseFileParameters)
			{
				FileParameters.CollectParameterNames(RefParameterNames);
			}
		}
		if (ResponseMode == WebResponseMode.SaveToFile)
		{
			ResponseFolderPath.CollectParameterNames(RefParameterNames);
		}
	}

	/// <summary>
	/// Loads settings from XML written by Save. Each group is read only under the same condition
	/// under which Save wrote it, so settings for inactive branches keep whatever values the object
	/// already had. The Method must be read before the body branch because it decides whether any
	/// body data exists.
	/// </summary>
	public override void ReadOverride(XElement data)
	{
		WebLocationDefinition.Read(data.Element("loc"));
		// GET is the fallback method, which makes MethodHasBody false for XML lacking the
		// attribute, so no body settings are read.
		Method = data.GetXAttributeEnumValue<WebRequestMethod>("method", WebRequestMethod.Get);
		Path.Read(data.Element("path"));
		AddUrlParameters = data.GetXAttributeBoolValue("addparams", defaultValue: false);
		if (AddUrlParameters)
		{
			UrlParameters.Read(data.Element("params"));
		}
		Headers.Read(data.Element("headers"));
		if (WebRequestAction.MethodHasBody(Method))
		{
			BodyType = data.GetXAttributeEnumValue("bodytype", IterateWebRequestBodyType.Json);
			if (BodyType == IterateWebRequestBodyType.Json)
			{
				Json.Read(data.Element("json"));
				JsonCharsetDefinition.Read(data.Element("jsoncs"));
			}
			else if (BodyType == IterateWebRequestBodyType.Column)
			{
				ColumnName = data.GetXAttributeValue("column");
				ColumnCharsetDefinition.Read(data.Element("columncs"));
			}
			else if (BodyType == IterateWebRequestBodyType.Form)
			{
				Form.Read(data.Element("form"));
			}
			else if (BodyType == IterateWebRequestBodyType.File)
			{
				FileColumnName = data.GetXAttributeValue("filecol");
				FileCharsetDefinition.Read(data.Element("filecs"));
				UploadFileAsIs = data.GetXAttributeBoolValue("uploadfile", defaultValue: false);
				if (UploadFileAsIs)
				{
					FieldName = data.GetXAttributeValue("fieldname", Morph.CSContracts.CSContractsConsts.DefaultFormFileFieldName);
					UseFileParameters = data.GetXAttributeBoolValue("filepars", defaultValue: false);
					if (UseFileParameters)
					{
						FileParameters.Read(data.Element("filepars"));
					}
				}
			}
		}
		// Response settings are read per mode: the column flags only for ReturnAsResult, the
		// folder and file-name settings only for SaveToFile, and nothing extra for Ignore.
		ResponseMode = data.GetXAttributeEnumValue<WebResponseMode>("rsp", WebResponseMode.Ignore);
		if (ResponseMode == WebResponseMode.ReturnAsResult)
		{
			KeepColumnsFromInputDataset = data.GetXAttributeBoolValue("respants", defaultValue: false);
			// Response columns default to on while input and request columns default to off when
			// their attributes are missing.
			AddResponseColumnsToResult = data.GetXAttributeBoolValue("respcols", defaultValue: true);
			AddRequestColumnsToResult = data.GetXAttributeBoolValue("rqpcols", defaultValue: false);
		}
		else if (ResponseMode == WebResponseMode.SaveToFile)
		{
			ResponseFolderPath.Read(data.Element("fpath"));
			ResponseFileNameMode = data.GetXAttributeEnumValue("filenm", IterateWebResponseFileNameMode.Automatic);
			if (ResponseFileNameMode == IterateWebResponseFileNameMode.Column)
			{
				ResponseFileColumnName = data.GetXAttributeValue("fcol");
			}
		}
		SendRequestsInParallel = data.GetXAttributeBoolValue("sendp", defaultValue: false);
		if (SendRequestsInParallel)
		{
			// Falls back to 0 when parallel sending is on but no degree was stored.
			DegreeOfParallelism = data.GetXAttributeIntValue("degp", 0);
		}
	}

	/// <summary>
	/// Appends this action's settings to the element built by the base class. The branch structure
	/// matches ReadOverride exactly, and boolean switches such as addparams, uploadfile, filepars
	/// and sendp are always written when their branch is reached, so the reader knows whether the
	/// dependent data follows.
	/// </summary>
	public override XElement Save(string name)
	{
		XElement result = base.Save(name);
		// The addparams flag is saved even when false, while the parameter collection itself is
		// added only when the flag is on.
		result.Add(WebLocationDefinition.Save("loc"), Morph.CSContracts.Util.XmlUtil.CreateAttribute("method", Method), Path.Save("path"), Morph.CSContracts.Util.XmlUtil.CreateAttribute("addparams", AddUrlParameters));
		if (AddUrlParameters)
		{
			result.Add(UrlParameters.Save("params"));
		}
		result.Add(Headers.Save("headers"));
		// The body type is only written for methods with a body, so switching Method to GET and
		// saving discards all body settings from the XML.
		if (WebRequestAction.MethodHasBody(Method))
		{
			result.Add(Morph.CSContracts.Util.XmlUtil.CreateAttribute("bodytype", BodyType));
			if (BodyType == IterateWebRequestBodyType.Json)
			{
				result.Add(Json.Save("json"), JsonCharsetDefinition.Save("jsoncs"));
			}
			else if (BodyType == IterateWebRequestBodyType.Column)
			{
				// An empty column name is omitted instead of written as an empty attribute.
				Morph.CSContracts.Util.XmlUtil.AddStringAttributeIfNotEmpty(result, "column", ColumnName, false);
				result.Add(ColumnCharsetDefinition.Save("columncs"));
			}
			else if (BodyType == IterateWebRequestBodyType.Form)
			{
				result.Add(Form.Save("form"));
			}
			else if (BodyType == IterateWebRequestBodyType.File)
			{
				Morph.CSContracts.Util.XmlUtil.AddStringAttributeIfNotEmpty(result, "filecol", FileColumnName, false);
				result.Add(FileCharsetDefinition.Save("filecs"), Morph.CSContracts.Util.XmlUtil.CreateAttribute("uploadfile", UploadFileAsIs));
				if (UploadFileAsIs)
				{
					result.Add(Morph.CSContracts.Util.XmlUtil.CreateAttribute("fieldname", FieldName), Morph.CSContracts.Util.XmlUtil.CreateAttribute("filepars", UseFileParameters));
					if (UseFileParameters)
					{
						result.Add(FileParameters.Save("filepars"));
					}
				}
			}
		}
		result.Add(Morph.CSContracts.Util.XmlUtil.CreateAttribute("rsp", ResponseMode));
		if (ResponseMode == WebResponseMode.ReturnAsResult)
		{
			result.Add(Morph.CSContracts.Util.XmlUtil.CreateAttribute("respants", KeepColumnsFromInputDataset), Morph.CSContracts.Util.XmlUtil.CreateAttribute("respcols", AddResponseColumnsToResult), Morph.CSContracts.Util.XmlUtil.CreateAttribute("rqpcols", AddRequestColumnsToResult));
		}
		else if (ResponseMode == WebResponseMode.SaveToFile)
		{
			result.Add(ResponseFolderPath.Save("fpath"), Morph.CSContracts.Util.XmlUtil.CreateAttribute("filenm", ResponseFileNameMode));
			if (ResponseFileNameMode == IterateWebResponseFileNameMode.Column)
			{
				result.Add(Morph.CSContracts.Util.XmlUtil.CreateAttribute("fcol", ResponseFileColumnName));
			}
		}
		result.Add(Morph.CSContracts.Util.XmlUtil.CreateAttribute("sendp", SendRequestsInParallel));
		if (SendRequestsInParallel)
		{
			result.Add(Morph.CSContracts.Util.XmlUtil.CreateAttribute("degp", DegreeOfParallelism));
		}
		return result;
	}

	/// <summary>
	/// Deep-copies every setting, including those for inactive body types and response modes, so a
	/// clone keeps them even though Save would drop them. Reference-typed settings are cloned so
	/// edits to the copy do not reach this instance.
	/// </summary>
	public override ActionBase Clone()
	{
		IterateWebRequestAction iterateWebRequestAction = base.Clone<IterateWebRequestAction>();
		iterateWebRequestAction.WebLocationDefinition = WebLocationDefinition.Clone();
		iterateWebRequestAction.Method = Method;
		iterateWebRequestAction.Path = Path.Clone();
		iterateWebRequestAction.AddUrlParameters = AddUrlParameters;
		iterateWebRequestAction.UrlParameters = UrlParameters.Clone();
		iterateWebRequestAction.Headers = Headers.Clone();
		iterateWebRequestAction.BodyType = BodyType;
		iterateWebRequestAction.Json = Json.Clone();
		iterateWebRequestAction.JsonCharsetDefinition = JsonCharsetDefinition.Clone();
		iterateWebRequestAction.ColumnName = ColumnName;
		iterateWebRequestAction.ColumnCharsetDefinition = ColumnCharsetDefinition.Clone();
		iterateWebRequestAction.Form = Form.Clone();
		iterateWebRequestAction.FileColumnName = FileColumnName;
		iterateWebRequestAction.FileCharsetDefinition = FileCharsetDefinition.Clone();
		iterateWebRequestAction.UploadFileAsIs = UploadFileAsIs;
		iterateWebRequestAction.FieldName = FieldName;
		iterateWebRequestAction.UseFileParameters = UseFileParameters;
		iterateWebRequestAction.FileParameters = FileParameters.Clone();
		iterateWebRequestAction.ResponseMode = ResponseMode;
		iterateWebRequestAction.KeepColumnsFromInputDataset = KeepColumnsFromInputDataset;
		iterateWebRequestAction.AddResponseColumnsToResult = AddResponseColumnsToResult;
		iterateWebRequestAction.AddRequestColumnsToResult = AddRequestColumnsToResult;
		iterateWebRequestAction.ResponseFolderPath = ResponseFolderPath.Clone();
		iterateWebRequestAction.ResponseFileNameMode = ResponseFileNameMode;
		iterateWebRequestAction.ResponseFileColumnName = ResponseFileColumnName;
		iterateWebRequestAction.SendRequestsInParallel = SendRequestsInParallel;
		iterateWebRequestAction.DegreeOfParallelism = DegreeOfParallelism;
		return iterateWebRequestAction;
	}

	/// <summary>
	/// Writes a prose description of the step. Each section is added only when its setting is
	/// active and non-empty, in a fixed order: location and path, URL parameters, headers, body,
	/// response handling, and parallelism.
	/// </summary>
	public override void GenerateDocumentation(Step step, Appendices appendices, Morph.CSContracts.DataConnectors.DataConnectorCollection sharedDataConnectors)
	{
		string text = "Send " + EnumUtil.GetEnumDescription(Method) + " web request";
		if (Path.HasValue)
		{
			// " using web server " is appended only when a path exists; without a path the lead-in
			// passed to the location documentation is just "Send … web request".
			text = text + " to " + Path.ToString(string.Empty, "(not defined)", false) + " using web server ";
		}
		WebLocationDefinition.GenerateDocumentation(step.Description, Project, sharedDataConnectors, Module.Parameters, text, ".");
		// An enabled but empty parameter list produces no heading, so the document never shows a
		// heading without entries.
		if (AddUrlParameters && !Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(UrlParameters))
		{
			step.AddParagraph("Web request's URL is to contain the following parameters:");
			UrlParameters.GenerateDocumentation(step, Morph.CSContracts.CSContractsConsts.UrlParameterValueName, Morph.CSContracts.CSContractsConsts.UrlParameterNameName, true);
		}
		if (!Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(Headers))
		{
			step.AddParagraph("Web request's headers are:");
			Headers.GenerateDocumentation(step);
		}
		if (WebRequestAction.MethodHasBody(Method))
		{
			// Picks the body wording by BodyType's numeric value, so the order of these four
			// strings must follow the enum's order.
			step.AddParagraph("Web request's body contains " + Morph.CSContracts.Util.HelperUtil.Choose((int)BodyType, "JSON", "binary data", "form data", "data read from a file") + ".");
			if (BodyType == IterateWebRequestBodyType.Json && !Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(Json))
			{
				step.AddParagraph("JSON is:");
				Json.GenerateDocumentation(step, Morph.CSContracts.CSContractsConsts.JsonValueName, Morph.CSContracts.CSContractsConsts.JsonValueTypeName, true);
				JsonCharsetDefinition.GenerateDocumentation(step);
				step.AddParagraph("When sending the web request, JSON is serialized.");
			}
			else if (BodyType == IterateWebRequestBodyType.Column && !string.IsNullOrEmpty(ColumnName))
			{
				step.AddParagraph("The value of the data from column " + ContractsUtil.ColumnName(ColumnName) + " of the input data set is transmitted as text in the body of the request.");
				ColumnCharsetDefinition.GenerateDocumentation(step);
			}
			else if (BodyType == IterateWebRequestBodyType.Form && !Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(Form))
			{
				step.AddParagraph("Form uses name-value pairs that are:");
				Form.GenerateDocumentation(step, Morph.CSContracts.CSContractsConsts.FormValueName, Morph.CSContracts.CSContractsConsts.FormValueTypeName, true);
				step.AddParagraph("When sending the web request, the form data is serialized URL-encoded.");
			}
			else if (BodyType == IterateWebRequestBodyType.File && !string.IsNullOrEmpty(FileColumnName))
			{
				Paragraph paragraph = step.AddParagraph("The file for which the path is read from column " + ContractsUtil.ColumnName(FileColumnName) + ".");
				FileCharsetDefinition.GenerateDocumentation(paragraph);
				if (UploadFileAsIs)
				{
					paragraph.AddText(" as", null);
					paragraph.AddText(" file content. The file is transmitted with the default content type (" + StringUtil.InDoubleQuotes(FieldName) + ".", null);
					if (UseFileParameters)
					{
						step.AddParagraph("File parameters are:");
						FileParameters.GenerateDocumentation(step, Morph.CSContracts.CSContractsConsts.FormValueName, Morph.CSContracts.CSContractsConsts.FormValueTypeName, true);
					}
				}
				else
				{
					paragraph.AddText(" as a file content.", null);
				}
			}
		}
		if (ResponseMode == WebResponseMode.Ignore)
		{
			step.AddParagraph("Web request's response is not used.");
		}
		else if (ResponseMode == WebResponseMode.ReturnAsResult)
		{
			string text2 = "Action returns the web request's response";
			// Empty unless input columns are kept; it is spliced into the column sentences below.
			string text3 = (KeepColumnsFromInputDataset ? " of each input row" : string.Empty);
			// Having both flags produces the same sentence as having request columns only. Input
			// rows are mentioned separately only when neither column flag is on.
			if (AddResponseColumnsToResult && AddRequestColumnsToResult)
			{
				text2 = text2 + " with additional columns for each" + text3 + " web request sent.";
			}
			else if (AddResponseColumnsToResult)
			{
				text2 = text2 + " with additional columns for each" + text3 + " web request response.";
			}
			else if (AddRequestColumnsToResult)
			{
				text2 = text2 + " with additional columns for each" + text3 + " web request sent.";
			}
			else if (KeepColumnsFromInputDataset)
			{
				text2 += " together with the input rows.";
			}
			step.AddParagraph(text2 + " If errors occur, such as a timeout, the result of the action will be an error.");
		}
		else if (ResponseMode == WebResponseMode.SaveToFile && ResponseFolderPath.HasValue)
		{
			Paragraph paragraph2 = step.AddParagraph("Web request's response is saved as a file at a path defined by a folder ");
			ResponseFolderPath.AddToDocumentation(paragraph2, "at path", string.Empty);
			// The name part is either a fixed description of generated names or the column the
			// names are read from, decided by ResponseFileNameMode.
			paragraph2.AddText(" and a file name " + ((ResponseFileNameMode == IterateWebResponseFileNameMode.Automatic) ? "that is automatically generated (something like remote_file_name.txt, local_file_name.txt, ..., remote_file_name_NNN.txt, local_file_name_NNN.txt)." : ("read from a column named " + ContractsUtil.ColumnName(ResponseFileColumnName) + ".")), null);
		}
		if (SendRequestsInParallel)
		{
			step.AddParagraph($"Web requests are sent in parallel. The degree of parallelism is {DegreeOfParallelism}.");
		}
	}

	/// <summary>
	/// A fresh array on every call, so callers can change it without affecting others; the default
	/// degree of 2 is its first entry.
	/// </summary>
	public static int[] DegreesOfParallelism
	{
		get
		{
			return [2, 4, 5, 6, 8, 10, 15, 20];
		}
	}
}
