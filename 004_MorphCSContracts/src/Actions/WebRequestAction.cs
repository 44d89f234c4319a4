/*
 * Defines a workflow step that sends an HTTP request to a configured web location and then ignores
 * the response, returns it as a result dataset, or saves it to a file. The request method gates
 * everything body-related: only methods accepted by MethodHasBody carry a JSON, text, form or file
 * body. Validation, column and parameter collection, persistence and documentation all branch on
 * that check and then on BodyType. The same nested conditions (URL parameters on, upload as is,
 * file parameters on, response mode) recur in each of those methods, so a new setting must be
 * threaded through all of them and through Clone. ReadOverride depends on its order, since later
 * branches test the Method, BodyType and ResponseMode values it read earlier.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Parameters;
using Morph.DataServices;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    [DisplayName("Web request")]
    [HelpTopic("webrequest")]
    [MiniHelp("Send an HTTP request and capture the response.")]
    [ActionCategory("Workflow", "App/Cloud", "External")]
    [ActionCapability(ActionCapability.SendWebRequest)]
    [ActionCapability(ActionCapability.ImportData)]
    [ActionCapability(ActionCapability.ExportData)]
    [ActionCapability(ActionCapability.SendMessage)]
    [ActionCapability(ActionCapability.SendWebhook)]
    [System(SystemAttributeMode.Exclude, KnownSystem.OData)]
    [LogicOwner(CodeOwners.Caldanex_Bridarix)]
    public partial class WebRequestAction : ActionBase, IActionWithDataConnector<WebLocationDataConnector>, IActionWithPathDependencies
    {
        public const string DefaultFieldName = "file";

        /// <summary>
        /// Holds where the request is sent; the setter replaces it wholesale, while ReadOverride
        /// and SetDataConnectorReference update the existing instance in place.
        /// </summary>
        private WebLocationDefinition webLocationDefinition = new WebLocationDefinition();

        private WebRequestMethod method;
        /// <summary>
        /// Starts as plain text, so CollectParameterNames scans it as a template until ReadOverride
        /// or the setter changes its type.
        /// </summary>
        private TypifiedText path = new TypifiedText(TypifiedTextType.Text);

        private bool addUrlParameters;
        /// <summary>
        /// The only pair collection created with one initial empty pair; it is validated, saved and
        /// read only while addUrlParameters is true.
        /// </summary>
        private TypifiedTextPairCollection urlParameters = new TypifiedTextPairCollection(new TypifiedTextPair[] { new TypifiedTextPair() }, eWEBREQUESTACTION0[11], eWEBREQUESTACTION0[12], eWEBREQUESTACTION0[13], eWEBREQUESTACTION0[20]);

        /// <summary>
        /// Headers are always validated, collected, saved and read, whatever the method or body
        /// type.
        /// </summary>
        private HttpHeaderCollection headers = new HttpHeaderCollection();

        private WebRequestBodyType bodyType;
        /// <summary>
        /// Used only when the method carries a body and bodyType is Json; otherwise it is neither
        /// validated, saved nor read, though Clone still copies it.
        /// </summary>
        private TypifiedTextPairCollection json = new TypifiedTextPairCollection(eWEBREQUESTACTION0[17], eWEBREQUESTACTION0[18], eWEBREQUESTACTION0[19], eWEBREQUESTACTION0[20]);

        private CharsetDefinition jsonCharsetDefinition = new CharsetDefinition();

        /// <summary>
        /// Raw body for the Text body type; Save writes it as a CDATA element only when it is
        /// non-empty, and ReadOverride falls back to an empty string when that element is absent.
        /// </summary>
        private string text = string.Empty;
        private CharsetDefinition textCharsetDefinition = new CharsetDefinition();

        private TypifiedTextPairCollection form = new TypifiedTextPairCollection(eWEBREQUESTACTION0[25], eWEBREQUESTACTION0[26], eWEBREQUESTACTION0[27], eWEBREQUESTACTION0[28]);

        /// <summary>
        /// Source file for the File body type; it becomes a read dependency in
        /// CollectPathDependencies when the method carries a body.
        /// </summary>
        private TypifiedPath filePath = new TypifiedPath();

        private CharsetDefinition fileCharsetDefinition = new CharsetDefinition();

        private bool uploadFileAsIs;
        /// <summary>
        /// Name of the form field used when uploading the file as is; it is saved and read only
        /// while uploadFileAsIs is true.
        /// </summary>
        private string fieldName = eWEBREQUESTACTION0[32];
        private bool useFileParameters;

        private TypifiedTextPairCollection fileParameters = new TypifiedTextPairCollection(eWEBREQUESTACTION0[35], eWEBREQUESTACTION0[36], eWEBREQUESTACTION0[37], eWEBREQUESTACTION0[20]);

        /// <summary>
        /// Left at the enum default here and set to ReturnAsResult by the constructor.
        /// </summary>
        private WebResponseMode responseMode;
        /// <summary>
        /// This flag and the two below shape the result dataset and are saved and read only in
        /// ReturnAsResult mode.
        /// </summary>
        private bool keepColumnsFromInputDataset;

        private bool addResponseColumnsToResult;

        private bool addRequestColumnsToResult;
        /// <summary>
        /// Destination of the response body in SaveToFile mode, where it also counts as a write
        /// dependency and makes the step side-effecting.
        /// </summary>
        private TypifiedPath responseFilePath = new TypifiedPath();

        public WebRequestAction() : base(1,1)
        {
            // New steps return the response as a result by default, whereas XML lacking the
            // response mode attribute reads back as Ignore, so the two defaults differ.
            ResponseMode = WebResponseMode.ReturnAsResult;
        }

        /// <summary>
        /// Web location definition.
        /// </summary>
        public WebLocationDefinition WebLocationDefinition
        {
            get
            {
                return webLocationDefinition;
            }
            set
            {
                webLocationDefinition = value;
            }
        }

        /// <summary>
        /// Data connector definition.
        /// </summary>
        public DataConnectorDefinition DataConnectorDefinition
        {
            get
            {
                // Yields null for any other location type, so callers must check for null before
                // using the connector definition.
                return this.WebLocationDefinition.Type == WebLocationType.DataConnector ? this.WebLocationDefinition.DataConnectorDefinition : null;
            }
        }

        /// <summary>
        /// Sets web location definition to data connector of specified kind.
        /// </summary>
        /// <param name="name">DataConnector name.</param>
        /// <param name="isShared">DataConnector shared.</param>
        public void SetDataConnectorReference(string name, bool isShared)
        {
            // The type is switched before the reference is set, so the DataConnectorDefinition
            // getter returns the updated definition right afterwards; the existing definition
            // object is changed in place rather than replaced.
            this.WebLocationDefinition.Type = WebLocationType.DataConnector;
            this.WebLocationDefinition.DataConnectorDefinition.SetReference(name, isShared);
        }

        public DependencyKind DependencyKind
        {
            get
            {
                // GET, HEAD and OPTIONS count as inbound and every other method as outbound. For
                // example PUT yields Outbound and OPTIONS yields Inbound.
                return this.Method.IsOneOf(WebRequestMethod.Get, WebRequestMethod.Head, WebRequestMethod.Options) ?
                    DependencyKind.Inbound : DependencyKind.Outbound;
            }
        }

        /// <summary>
        /// HTTP request method.
        /// </summary>
        public WebRequestMethod Method
        {
            get
            {
                return method;
            }
            set
            {
                method = value;
            }
        }

        /// <summary>
        /// Web path.
        /// </summary>
        public TypifiedText Path
        {
            get
            {
                return path;
            }
            set
            {
                path = value;
            }
        }

        /// <summary>
        /// Add URL parameters from variables.
        /// </summary>
        public bool AddUrlParameters
        {
            get
            {
                return addUrlParameters;
            }
            set
            {
                addUrlParameters = value;
            }
        }

        /// <summary>
        /// URL parameters.
        /// </summary>
        public TypifiedTextPairCollection UrlParameters
        {
            get
            {
                return urlParameters;
            }
            set
            {
                urlParameters = value;
            }
        }

        /// <summary>
        /// HTTP request headers.
        /// </summary>
        public HttpHeaderCollection Headers
        {
            get
            {
                return headers;
            }
            set
            {
                headers = value;
            }
        }

        /// <summary>
        /// Request body type.
        /// </summary>
        public WebRequestBodyType BodyType
        {
            get
            {
                return bodyType;
            }
            set
            {
                bodyType = value;
            }
        }

        /// <summary>
        /// JSON body.
        /// </summary>
        public TypifiedTextPairCollection Json
        {
            get
            {
                return json;
            }
            set
            {
                json = value;
            }
        }

        /// <summary>
        /// JSON body encoding.
        /// </summary>
        public CharsetDefinition JsonCharsetDefinition
        {
            get
            {
                return jsonCharsetDefinition;
            }
            set
            {
                jsonCharsetDefinition = value;
            }
        }

        /// <summary>
        /// Text body.
        /// </summary>
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
            }
        }

        /// <summary>
        /// Text body encoding.
        /// </summary>
        public CharsetDefinition TextCharsetDefinition
        {
            get
            {
                return textCharsetDefinition;
            }
            set
            {
                textCharsetDefinition = value;
            }
        }

        /// <summary>
        /// Form data.
        /// </summary>
        public TypifiedTextPairCollection Form
        {
            get
            {
                return form;
            }
            set
            {
                form = value;
            }
        }

        /// <summary>
        /// File path.
        /// </summary>
        public TypifiedPath FilePath
        {
            get
            {
                return filePath;
            }
            set
            {
                filePath = value;
            }
        }

        /// <summary>
        /// File charset definition.
        /// </summary>
        public CharsetDefinition FileCharsetDefinition
        {
            get
            {
                return fileCharsetDefinition;
            }
            set
            {
                fileCharsetDefinition = value;
            }
        }

        /// <summary>
        /// Upload file as-is.
        /// </summary>
        public bool UploadFileAsIs
        {
            get
            {
                return uploadFileAsIs;
            }
            set
            {
                uploadFileAsIs = value;
            }
        }

        /// <summary>
        /// Field name.
        /// </summary>
        public string FieldName
        {
            get
            {
                return fieldName;
            }
            set
            {
                fieldName = value;
            }
        }

        /// <summary>
        /// Use file parameters.
        /// </summary>
        public bool UseFileParameters
        {
            get
            {
                return useFileParameters;
            }
            set
            {
                useFileParameters = value;
            }
        }

        /// <summary>
        /// File parameters.
        /// </summary>
        public TypifiedTextPairCollection FileParameters
        {
            get
            {
                return fileParameters;
            }
            set
            {
                fileParameters = value;
            }
        }

        /// <summary>
        /// Response mode.
        /// </summary>
        public WebResponseMode ResponseMode
        {
            get
            {
                return responseMode;
            }
            set
            {
                responseMode = value;
            }
        }

        /// <summary>
        /// Keep columns from input data file.
        /// </summary>
        public bool KeepColumnsFromInputDataset
        {
            get
            {
                return keepColumnsFromInputDataset;
            }
            set
            {
                keepColumnsFromInputDataset = value;
            }
        }

        /// <summary>
        /// Add Response columns to result.
        /// </summary>
        public bool AddResponseColumnsToResult
        {
            get
            {
                return addResponseColumnsToResult;
            }
            set
            {
                addResponseColumnsToResult = value;
            }
        }

        /// <summary>
        /// Add Request columns to result.
        /// </summary>
        public bool AddRequestColumnsToResult
        {
            get
            {
                return addRequestColumnsToResult;
            }
            set
            {
                addRequestColumnsToResult = value;
            }
        }
        
        /// <summary>
        /// Response file path.
        /// </summary>
        public TypifiedPath ResponseFilePath
        {
            get
            {
                return responseFilePath;
            }
            set
            {
                responseFilePath = value;
            }
        }


        /// <summary>
        /// Appends errors to res rather than stopping at the first one, so all problems are
        /// reported together. Only settings that matter for the current configuration are checked:
        /// URL parameters when enabled, body settings when the method carries a body, and the
        /// response file outside preview. With forPreview true the response file path is skipped,
        /// so a step can be previewed before a valid save target is set.
        /// </summary>
        public void ValidateProperties(ErrorCollection res, bool forPreview)
        {
            // The location and path are checked against the module parameters and the first input,
            // so references to unknown parameters or input columns are reported here.
            this.WebLocationDefinition.ValidateProperties(res, this.Module.Parameters, this.FirstInput);
            this.Path.ValidateProperties(res, eWEBREQUESTACTION0[89], false, this.Module.Parameters, this.FirstInput);
            
            if (AddUrlParameters) {
                this.UrlParameters.ValidateProperties(res, this.Module.Parameters, this.FirstInput, eWEBREQUESTACTION0[90], eWEBREQUESTACTION0[91]);
            }
            
            this.Headers.ValidateProperties(res, this.Module.Parameters, this.FirstInput);
            // For GET, HEAD or OPTIONS the whole body block is skipped, so leftover body settings
            // from an earlier method raise no errors.
            if (MethodHasBody(Method))
            {
                if (BodyType == WebRequestBodyType.Json) {
                    this.Json.ValidateProperties(res, this.Module.Parameters, this.FirstInput, eWEBREQUESTACTION0[92], eWEBREQUESTACTION0[93]);
                } else if (BodyType == WebRequestBodyType.Form) {
                    this.Form.ValidateProperties(res, this.Module.Parameters, this.FirstInput, eWEBREQUESTACTION0[94], eWEBREQUESTACTION0[95]);
                } else if (BodyType == WebRequestBodyType.File) {
                    this.FilePath.ValidateProperties(res, eWEBREQUESTACTION0[96], true, this.Project, this.Module.Parameters, this.FirstInput, true);
                    // The field name is required only when the file is uploaded as is; file
                    // parameters are checked only when that mode and the parameter option are both
                    // on.
                    if (UploadFileAsIs)
                    {
                        ValidationUtil.ValidateRequiredStringProperty(res, FieldName, eWEBREQUESTACTION0[97], false);

                        if (UseFileParameters)
                        {
                            this.FileParameters.ValidateProperties(res, this.Module.Parameters, this.FirstInput, eWEBREQUESTACTION0[98], eWEBREQUESTACTION0[99]);
                        }
                    }
                }
            }

            // Preview validation stops here, before any check on where the response would be
            // written.
            if (forPreview)
            {
                return;
            }

            if (ResponseMode == WebResponseMode.SaveToFile)
            {
                this.ResponseFilePath.ValidateProperties(res, eWEBREQUESTACTION0[100], true, this.Project, this.Module.Parameters, this.FirstInput, true);
            }
        }

        /// <summary>
        /// Validates this item's properties.
        /// </summary>
        /// <param name="res">Error collection where errors are recorded.</param>
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // The base class validation path never runs in preview mode, so the response file path
            // is checked too.
            ValidateProperties(res, false);
        }

        /// <summary>
        /// Description of the web location. Only available if the step is valid.
        /// </summary>
        public override string Description
        {
            get
            {
                // Returns null until validation passes, so callers must handle a missing
                // description. A set path picks the format with method, path and location;
                // otherwise the second format omits the path.
                if (ArePropertiesValid)
                {
                    return Path.HasValue ? string.Format(eWEBREQUESTACTION0[101], Method.GetEnumDescription(), Path.ToString(string.Empty, eWEBREQUESTACTION0[178], false, string.Empty), WebLocationDefinition.Description) :
                         string.Format(eWEBREQUESTACTION0[102], Method.GetEnumDescription(), WebLocationDefinition.Description);
                }
                return null;
            }
        }

        /// <summary>
        /// Indicates whether this step produces side effects.
        /// </summary>
        public override bool CausesSideEffects
        {
            get
            {
                // A request has side effects unless it uses GET, HEAD or OPTIONS and does not save
                // the response. For example GET with SaveToFile counts as side-effecting because
                // it writes a file, while GET with ReturnAsResult does not.
                return !Method.IsOneOf(WebRequestMethod.Get, WebRequestMethod.Head, WebRequestMethod.Options) ||
                    ResponseMode == WebResponseMode.SaveToFile;
            }
        }

        /// <summary>
        /// Collect all paths were this action actively reads/writes project data.
        /// </summary>
        /// <param name="parameters">Parameters collection.</param>
        public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
        {
            // Returns at most two entries: the uploaded file as a read and the response file as a
            // write. A POST with a File body and SaveToFile yields both; a GET whose BodyType is
            // still File yields none for the body, since MethodHasBody is tested first.
            List<PathInfo> paths = new List<PathInfo>();

            if (MethodHasBody(Method) && BodyType == WebRequestBodyType.File)
                paths.Add(PathInfo.FromTypifiedPath(FilePath, this.Project, parameters, 
                    this.FirstInput, false, DependencyKind.Read));

            if (ResponseMode == WebResponseMode.SaveToFile)
                paths.Add(PathInfo.FromTypifiedPath(ResponseFilePath, this.Project, parameters, 
                    this.FirstInput, false, DependencyKind.Write));

            return paths.ToArray();
        }

        /// <summary>
        /// Collect column names.
        /// </summary>
        public override void CollectColumnNames()
        {
            // Columns are gathered only from active settings, following the same conditions as
            // ValidateProperties, so columns named by inactive settings do not count as
            // dependencies.
            this.WebLocationDefinition.CollectColumnNames(RefColumnNames);
            this.Path.CollectColumnNames(RefColumnNames);

            if (AddUrlParameters)
            {
                this.UrlParameters.CollectColumnNames(RefColumnNames);
            }

            this.Headers.CollectColumnNames(RefColumnNames);
            if (MethodHasBody(Method))
            {
                if (BodyType == WebRequestBodyType.Json) {
                    this.Json.CollectColumnNames(RefColumnNames);
                } else if (BodyType == WebRequestBodyType.Form) {
                    this.Form.CollectColumnNames(RefColumnNames);
                } else if (BodyType == WebRequestBodyType.File) {
                    this.FilePath.CollectColumnNames(RefColumnNames);
                    if (UploadFileAsIs)
                    {
                        if (UseFileParameters)
                        {
                            this.FileParameters.CollectColumnNames(RefColumnNames);
                        }
                    }
                }
            }

            if (ResponseMode == WebResponseMode.SaveToFile)
            {
                this.ResponseFilePath.CollectColumnNames(RefColumnNames);
            }
        }

        /// <summary>
        /// Collect parameter names.
        /// </summary>
        public override void CollectParameterNames()
        {
            this.WebLocationDefinition.CollectParameterNames(RefParameterNames);

            // The path is handled inline: a Text path is scanned as a template for embedded
            // parameter names, a Parameter path names one parameter directly, and any other path
            // type adds nothing.
            if (Path.HasValue)
            {
                if (Path.Type == TypifiedTextType.Text)
                {
                    RefParameterNames.AddRange(ParameterTextTemplate.CollectParamNamesFromText(Path.Value));
                }
                else if (Path.Type == TypifiedTextType.Parameter)
                {
                    RefParameterNames.Add(Path.Value);
                }
            }

            if (AddUrlParameters)
            {
                this.UrlParameters.CollectParameterNames(RefParameterNames);
            }

            this.Headers.CollectParameterNames(RefParameterNames);
            if (MethodHasBody(Method))
            {
                if (BodyType == WebRequestBodyType.Json) {
                    this.Json.CollectParameterNames(RefParameterNames);
                } else if (BodyType == WebRequestBodyType.Text) {
                    // The text body adds parameter names by scanning its content as a template.
                    RefParameterNames.AddRange(ParameterTextTemplate.CollectParamNamesFromText(Text));
                } else if (BodyType == WebRequestBodyType.Form) {
                    this.Form.CollectParameterNames(RefParameterNames);
                } else if (BodyType == WebRequestBodyType.File) {
                    this.FilePath.CollectParameterNames(RefParameterNames);
                    if (UploadFileAsIs)
                    {
                        if (UseFileParameters)
                        {
                            this.FileParameters.CollectParameterNames(RefParameterNames);
                        }
                    }
                }
            }

            if (ResponseMode == WebResponseMode.SaveToFile)
            {
                this.ResponseFilePath.CollectParameterNames(RefParameterNames);
            }
        }

        /// <summary>
        /// Reads the derived class properties from the specified element.
        /// </summary>
        /// <param name="data">XML element storing settings of the derived class.</param>
        public override void ReadOverride(XElement data)
        {
            // ReadOverride restores only what Save wrote under the same conditions; settings
            // skipped here keep their current values, so on a fresh instance they stay at the
            // field defaults.
            this.WebLocationDefinition.Read(data.Element(eWEBREQUESTACTION0[103]));

            // Method must be read before the MethodHasBody test below; when the attribute is
            // absent it falls back to GET, which carries no body, so the body block is then
            // skipped.
            Method = data.GetXAttributeEnumValue(eWEBREQUESTACTION0[104], WebRequestMethod.Get);
            Path.Read(data.Element(eWEBREQUESTACTION0[105]));
            AddUrlParameters = data.GetXAttributeBoolValue(eWEBREQUESTACTION0[106], false);

            if (AddUrlParameters)
            {
                UrlParameters.Read(data.Element(eWEBREQUESTACTION0[107]));
            }

            // Headers are always read, matching Save, which always writes them.
            Headers.Read(data.Element(eWEBREQUESTACTION0[108]));
            if (MethodHasBody(Method))
            {
                // BodyType is read only when the method carries a body and falls back to Json if
                // the attribute is absent.
                BodyType = data.GetXAttributeEnumValue(eWEBREQUESTACTION0[109], WebRequestBodyType.Json);
                if (BodyType == WebRequestBodyType.Json) {
                    Json.Read(data.Element(eWEBREQUESTACTION0[110]));
                    JsonCharsetDefinition.Read(data.Element(eWEBREQUESTACTION0[111]));
                } else if (BodyType == WebRequestBodyType.Text) {
                    Text = data.GetXElementValue(eWEBREQUESTACTION0[112], string.Empty);
                    TextCharsetDefinition.Read(data.Element(eWEBREQUESTACTION0[113]));
                } else if (BodyType == WebRequestBodyType.Form) {
                    Form.Read(data.Element(eWEBREQUESTACTION0[114]));
                } else if (BodyType == WebRequestBodyType.File) {
                    FilePath.Read(data.Element(eWEBREQUESTACTION0[115]));
                    FileCharsetDefinition.Read(data.Element(eWEBREQUESTACTION0[116]));
                    UploadFileAsIs = data.GetXAttributeBoolValue(eWEBREQUESTACTION0[117], false);
                    if (UploadFileAsIs)
                    {
                        // FieldName and UseFileParameters are present only when the file is
                        // uploaded as is, matching Save.
                        FieldName = data.GetXAttributeValue(eWEBREQUESTACTION0[118], eWEBREQUESTACTION0[119]);
                        UseFileParameters = data.GetXAttributeBoolValue(eWEBREQUESTACTION0[120], false);

                        if (UseFileParameters)
                        {
                            FileParameters.Read(data.Element(eWEBREQUESTACTION0[121]));
                        }
                    }
                }
            }

            // ResponseMode must be read before the branches below, which choose the extra settings
            // to load. Missing flags default to keeping input columns off, adding response columns
            // on and adding request columns off.
            ResponseMode = data.GetXAttributeEnumValue(eWEBREQUESTACTION0[122], WebResponseMode.Ignore);
            if (ResponseMode == WebResponseMode.ReturnAsResult)
            {
                KeepColumnsFromInputDataset = data.GetXAttributeBoolValue(eWEBREQUESTACTION0[123], false);
                AddResponseColumnsToResult = data.GetXAttributeBoolValue(eWEBREQUESTACTION0[124], true);
                AddRequestColumnsToResult = data.GetXAttributeBoolValue(eWEBREQUESTACTION0[125], false);
            }
            else if (ResponseMode == WebResponseMode.SaveToFile)
            {
                ResponseFilePath.Read(data.Element(eWEBREQUESTACTION0[126]));
            }
        }

        /// <summary>
        /// Saves step settings to XML element.
        /// </summary>
        /// <param name="name">Element name.</param>
        public override XElement Save(string name)
        {
            // The base element carries the common step settings; this method appends the action's
            // own elements and attributes to it.
            XElement res = base.Save(name);

            // Location, method, path and the URL parameter flag are always written; everything
            // after depends on flags or modes, and ReadOverride tests the same conditions in the
            // same order.
            res.Add(WebLocationDefinition.Save(eWEBREQUESTACTION0[127]),
                    XmlUtil.CreateAttribute(eWEBREQUESTACTION0[128], Method),
                    Path.Save(eWEBREQUESTACTION0[129]),
                    XmlUtil.CreateAttribute(eWEBREQUESTACTION0[130], AddUrlParameters));

            if (AddUrlParameters)
            {
                res.Add(UrlParameters.Save(eWEBREQUESTACTION0[131]));
            }

            res.Add(Headers.Save(eWEBREQUESTACTION0[132]));

            if (MethodHasBody(Method))
            {
                // BodyType is saved only for methods with a body, so a GET step stores no body
                // settings and reloading it leaves the body fields at their defaults.
                res.Add(XmlUtil.CreateAttribute(eWEBREQUESTACTION0[133], BodyType));
                if (BodyType == WebRequestBodyType.Json) {
                    res.Add(Json.Save(eWEBREQUESTACTION0[134]), JsonCharsetDefinition.Save(eWEBREQUESTACTION0[135]));
                } else if (BodyType == WebRequestBodyType.Text) {
                    // An empty text body writes no element; ReadOverride then reads it back as an
                    // empty string.
                    res.AddCDataElementIfNotEmpty(eWEBREQUESTACTION0[136], Text);
                    res.Add(TextCharsetDefinition.Save(eWEBREQUESTACTION0[137]));
                } else if (BodyType == WebRequestBodyType.Form) {
                    res.Add(Form.Save(eWEBREQUESTACTION0[138]));
                } else if (BodyType == WebRequestBodyType.File) {
                    res.Add(FilePath.Save(eWEBREQUESTACTION0[139]),
                            FileCharsetDefinition.Save(eWEBREQUESTACTION0[140]),
                            XmlUtil.CreateAttribute(eWEBREQUESTACTION0[141], UploadFileAsIs));

                    if (UploadFileAsIs)
                    {
                        res.Add(XmlUtil.CreateAttribute(eWEBREQUESTACTION0[142], FieldName), XmlUtil.CreateAttribute(eWEBREQUESTACTION0[143], UseFileParameters));
                        if (UseFileParameters)
                        {
                            res.Add(FileParameters.Save(eWEBREQUESTACTION0[144]));
                        }
                    }
                }
            }

            // The response mode is always written, so reading back never needs its Ignore fallback
            // for steps saved here.
            res.Add(XmlUtil.CreateAttribute(eWEBREQUESTACTION0[145], ResponseMode));

            if (ResponseMode == WebResponseMode.ReturnAsResult)
            {
                res.Add(XmlUtil.CreateAttribute(eWEBREQUESTACTION0[146], KeepColumnsFromInputDataset),
                        XmlUtil.CreateAttribute(eWEBREQUESTACTION0[147], AddResponseColumnsToResult),
                        XmlUtil.CreateAttribute(eWEBREQUESTACTION0[148], AddRequestColumnsToResult));
            }
            else if (ResponseMode == WebResponseMode.SaveToFile)
            {
                res.Add(ResponseFilePath.Save(eWEBREQUESTACTION0[149]));
            }
            
            return res;
        }

        /// <summary>
        /// Returns a copy of this step.
        /// </summary>
        public override ActionBase Clone()
        {
            // Unlike Save, Clone copies every setting including inactive ones, so switching the
            // copy's method or body type back restores the earlier values. Object-valued settings
            // are cloned rather than shared, so edits to the copy leave this step unchanged; Text
            // and FieldName are strings and need no copy.
            WebRequestAction clonedItem = base.Clone<WebRequestAction>();

            clonedItem.WebLocationDefinition = this.WebLocationDefinition.Clone();
            clonedItem.Method = Method;
            clonedItem.Path = Path.Clone();
            clonedItem.AddUrlParameters = AddUrlParameters;
            clonedItem.UrlParameters = UrlParameters.Clone();
            clonedItem.Headers = Headers.Clone();
            clonedItem.BodyType = BodyType;
            clonedItem.Json = Json.Clone();
            clonedItem.JsonCharsetDefinition = JsonCharsetDefinition.Clone();
            clonedItem.Text = this.Text;
            clonedItem.TextCharsetDefinition = TextCharsetDefinition.Clone();
            clonedItem.Form = Form.Clone();
            clonedItem.FilePath = FilePath.Clone();
            clonedItem.FileCharsetDefinition = FileCharsetDefinition.Clone();
            clonedItem.UploadFileAsIs = UploadFileAsIs;
            clonedItem.FieldName = FieldName;
            clonedItem.UseFileParameters = UseFileParameters;
            clonedItem.FileParameters = FileParameters.Clone();
            clonedItem.ResponseMode = ResponseMode;
            clonedItem.KeepColumnsFromInputDataset = KeepColumnsFromInputDataset;
            clonedItem.AddResponseColumnsToResult = AddResponseColumnsToResult;
            clonedItem.AddRequestColumnsToResult = AddRequestColumnsToResult;
            clonedItem.ResponseFilePath = ResponseFilePath.Clone();

            return clonedItem;
        }

        /// <summary>
        /// Generates and appends step documentation to the specified section.
        /// </summary>
        public override void GenerateDocumentation(Step step, Appendices appendices, 
            DataConnectorCollection sharedDataConnectors)
        {
            // The caption combines the method description with the path when one is set and is
            // passed on to the location's own documentation.
            string webLocationCaption = eWEBREQUESTACTION0[150] + Method.GetEnumDescription() + eWEBREQUESTACTION0[151];
            if (Path.HasValue)
            {
                webLocationCaption += eWEBREQUESTACTION0[152] + Path.ToString(string.Empty, eWEBREQUESTACTION0[153], false, string.Empty) + eWEBREQUESTACTION0[154];
            }

            WebLocationDefinition.GenerateDocumentation(step.Description, this.Project, sharedDataConnectors,
                this.Module.Parameters, webLocationCaption, eWEBREQUESTACTION0[155]);

            // Each section is documented only when its setting is active and has content, so empty
            // lists add no heading paragraph.
            if (AddUrlParameters && !UrlParameters.IsListNullOrEmpty())
            {
                step.AddParagraph(eWEBREQUESTACTION0[156]);
                UrlParameters.GenerateDocumentation(step, eWEBREQUESTACTION0[157], eWEBREQUESTACTION0[158], true);
            }

            if (!Headers.IsListNullOrEmpty())
            {
                step.AddParagraph(eWEBREQUESTACTION0[159]);
                Headers.GenerateDocumentation(step);
            }

            if (MethodHasBody(Method))
            {
                // HelperUtil.Choose picks one of four labels by the numeric value of BodyType.
                step.AddParagraph(eWEBREQUESTACTION0[160] + 
                    HelperUtil.Choose((int)BodyType, eWEBREQUESTACTION0[161], eWEBREQUESTACTION0[162], eWEBREQUESTACTION0[163], eWEBREQUESTACTION0[164]) + eWEBREQUESTACTION0[165]);
                if (BodyType == WebRequestBodyType.Json && !Json.IsListNullOrEmpty()) {
                    step.AddParagraph(eWEBREQUESTACTION0[166]);
                    Json.GenerateDocumentation(step, eWEBREQUESTACTION0[167], eWEBREQUESTACTION0[168], true);
                    JsonCharsetDefinition.GenerateDocumentation(step);
                    step.AddParagraph(eWEBREQUESTACTION0[169]);
                } else if (BodyType == WebRequestBodyType.Text && !string.IsNullOrEmpty(Text)) {
                    step.AddParagraph(eWEBREQUESTACTION0[170]);
                    Text.AddDocumentationTextBlockPreformatted(step, appendices, Project.DocumentationAppendixThreshold);
                    step.AddParagraph(eWEBREQUESTACTION0[171]);
                    TextCharsetDefinition.GenerateDocumentation(step);
                } else if (BodyType == WebRequestBodyType.Form && !Form.IsListNullOrEmpty()) {
                    step.AddParagraph(eWEBREQUESTACTION0[172]);
                    Form.GenerateDocumentation(step, eWEBREQUESTACTION0[173], eWEBREQUESTACTION0[174], true);
                    step.AddParagraph(eWEBREQUESTACTION0[175]);
                } else if (BodyType == WebRequestBodyType.File && FilePath.HasValue) {
                    // A file body gets one paragraph combining the path, the charset and how the
                    // file is sent; file parameters, when used, follow in a separate paragraph.
                    Paragraph fileParagraph = step.AddParagraph(eWEBREQUESTACTION0[176] + eWEBREQUESTACTION0[177]);
                    FilePath.AddToDocumentation(fileParagraph, eWEBREQUESTACTION0[178], string.Empty);
                    fileParagraph.AddText(eWEBREQUESTACTION0[179], null);
                    FileCharsetDefinition.GenerateDocumentation(fileParagraph);
                    if (UploadFileAsIs)
                    {
                        fileParagraph.AddText(eWEBREQUESTACTION0[180] + eWEBREQUESTACTION0[181], null);
                        fileParagraph.AddText(eWEBREQUESTACTION0[182] + FieldName.InDoubleQuotes() + eWEBREQUESTACTION0[183], null);
                        if (UseFileParameters)
                        {
                            step.AddParagraph(eWEBREQUESTACTION0[184]);
                            FileParameters.GenerateDocumentation(step, eWEBREQUESTACTION0[185], eWEBREQUESTACTION0[186], true);
                        }
                    }
                    else
                    {
                        fileParagraph.AddText(eWEBREQUESTACTION0[187] + eWEBREQUESTACTION0[188], null);
                    }
                }
            }

            // The response section ends the documentation; Ignore and ReturnAsResult return early
            // and SaveToFile is handled last, so at most one response paragraph is added.
            if (ResponseMode == WebResponseMode.Ignore)
            {
                step.AddParagraph(eWEBREQUESTACTION0[189]);
                return;
            }

            if (ResponseMode == WebResponseMode.ReturnAsResult)
            {
                // The additions text is chosen from the three flags in order of precedence. With
                // both column flags on, the first branch applies and the keep text is inserted
                // only if input columns are kept; with response on and request off, the second
                // branch applies. With both column flags off, the keep text alone is appended when
                // input columns are kept, and with all three off the base text stands alone.
                string additions = eWEBREQUESTACTION0[190];
                string keep = KeepColumnsFromInputDataset ? eWEBREQUESTACTION0[191] : string.Empty;
                if (AddResponseColumnsToResult && AddRequestColumnsToResult)
                {
                    additions += eWEBREQUESTACTION0[192] + keep + eWEBREQUESTACTION0[193];
                }
                else if (AddResponseColumnsToResult)
                {
                    additions += eWEBREQUESTACTION0[194] + keep + eWEBREQUESTACTION0[195];
                }
                else if (AddRequestColumnsToResult)
                {
                    additions += eWEBREQUESTACTION0[196] + keep + eWEBREQUESTACTION0[197];
                }
                else if (KeepColumnsFromInputDataset)
                {
                    additions += eWEBREQUESTACTION0[198];
                }

                step.AddParagraph(additions + eWEBREQUESTACTION0[199]);
                return;
            }

            // Nothing is documented for SaveToFile when no response path is set.
            if (ResponseMode == WebResponseMode.SaveToFile && ResponseFilePath.HasValue)
            {
                Paragraph fileParagraph = step.AddParagraph(eWEBREQUESTACTION0[200] + eWEBREQUESTACTION0[201]);
                ResponseFilePath.AddToDocumentation(fileParagraph, eWEBREQUESTACTION0[202], string.Empty);
                fileParagraph.AddText(eWEBREQUESTACTION0[203], null);
            }
        }

        /// <summary>
        /// Checks whether the specifed HTTP request method supports sending body with requests.
        /// </summary>
        public static bool MethodHasBody(WebRequestMethod method)
        {
            // POST, PUT, PATCH and DELETE carry a body and every other method sends none.
            // Validation, column and parameter collection, path dependencies, reading, saving and
            // documentation all call this to decide whether body settings apply.
            return method.IsOneOf(WebRequestMethod.Post, WebRequestMethod.Put, WebRequestMethod.Patch, WebRequestMethod.Delete);
        }
    }
}
