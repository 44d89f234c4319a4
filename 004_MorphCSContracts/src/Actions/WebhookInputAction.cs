/*
 * Configures a hidden workflow step that pulls requests received by a webhook through a data
 * connector and turns them into a table. The data connector definition always takes part in
 * validation, parameter-name collection, saving, reading and cloning. FolderPath takes part only
 * when BodyType is SaveToFile: it is then validated, reported as a write dependency, searched for
 * parameter names and persisted. The generated documentation text reflects MaxMessages,
 * DontDeleteMessages and BodyType.
 */
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Attributes;

namespace Morph.CSContracts.Actions
{
    [HelpTopic("webhookinput")]
    [ActionCategory("Workflow", "External")]
    [MiniHelp(@"Receive requests sent to a webhook at TordaNix Gateway.")]
    [DisplayName("Webhook requests")]
    [HiddenFeature]
    public partial class WebhookInputAction : ActionBase, IActionWithDataConnector
    {
        #region Construction

        public WebhookInputAction()
            : base(1, 1)
        {
            IsEdited = true;
        }

        #endregion Construction

        #region Properties

        /// <summary>
        /// TordaNix Gateway definition
        /// </summary>
        public DataConnectorDefinition DataConnectorDefinition { get; set; } = new DataConnectorDefinition();

        /// <summary>
        /// Webhook has inbound dependency kind
        /// </summary>
        public DependencyKind DependencyKind { get { return DependencyKind.Inbound; } }

        /// <summary>
        /// Max messages to be accepted by bridge
        /// </summary>
        public int MaxMessages { get; set; } = 1;

        /// <summary>
        /// Keep messages upon retrieving from bridge
        /// </summary>
        public bool DontDeleteMessages { get; set; } = false;

        /// <summary>
        /// Defines whether the body of every request is returned in a cell or saved in a file
        /// </summary>
        public WebhookBodyType BodyType { get; set; } = WebhookBodyType.AsCell;

        /// <summary>
        /// Destination folder for request bodies
        /// </summary>
        public TypifiedPath FolderPath { get; set; } = new TypifiedPath(isFolder: true);

        #endregion Properties

        #region ValidateProperties

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            DataConnectorDefinition.ValidateProperties(res, this.Module.Parameters, "Data Connector");
            // The folder path is checked only for file output. It passes false in the position the
            // spreadsheet action names isRequired.
            if (BodyType == WebhookBodyType.SaveToFile) FolderPath.ValidateProperties(res, "Folder path", false, this.Module.Parameters);
        }
        #endregion ValidateProperties

        #region Properties and Methods
        public override string Description
        {
            get
            {
                if (ArePropertiesValid) return "Webhook requests " + DataConnectorDefinition.Description;
                return null;
            }
        }

        public override void CollectParameterNames()
        {
            DataConnectorDefinition.CollectParameterNames(this.RefParameterNames);
            if (BodyType == WebhookBodyType.SaveToFile) FolderPath.CollectParameterNames(this.RefParameterNames);
        }
        public PathInfo[] CollectPathDependencies(ParameterCollection parameters)
        {
            var paths = new List<PathInfo>();
            // With bodies kept in cells, nothing is reported and the array is empty. With
            // SaveToFile, it holds exactly one entry, which marks the folder as a write target.
            if (BodyType == WebhookBodyType.SaveToFile) paths.Add(PathInfo.FromTypifiedPath(FolderPath, this.Project, parameters, FirstInput, false, DependencyKind.Write));
            return paths.ToArray();
        }

        public override void ReadOverride(XElement data)
        {
            DataConnectorDefinition.Read(data.Element("DataConnectorDefinition"));
            // An absent MaxMessages attribute reads as 0, not as the property's initial value of
            // 1.
            MaxMessages = data.GetXAttributeIntValue("MaxMessages", 0);
            DontDeleteMessages = data.GetXAttributeBoolValue("DontDeleteMessages", false);
            BodyType = data.GetXAttributeEnumValue("BodyType", WebhookBodyType.AsCell);
            // FolderPath is read only for SaveToFile, to match Save, which omits the FolderPath
            // element otherwise. In the AsCell case it keeps its current value.
            if (BodyType == WebhookBodyType.SaveToFile) FolderPath.Read(data.Element("FolderPath"));
        }

        public override XElement Save(string name)
        {
            XElement res = base.Save(name);
            res.Add(DataConnectorDefinition.Save("DataConnectorDefinition"));
            res.Add(new XAttribute("MaxMessages", MaxMessages));
            res.Add(new XAttribute("DontDeleteMessages", DontDeleteMessages));
            res.Add(new XAttribute("BodyType", BodyType));
            if (BodyType == WebhookBodyType.SaveToFile) res.Add(FolderPath.Save("FolderPath"));
            return res;
        }

        public override ActionBase Clone()
        {
            WebhookInputAction clone = this.Clone<WebhookInputAction>();
            clone.DataConnectorDefinition = this.DataConnectorDefinition.Clone();
            clone.MaxMessages = this.MaxMessages;
            clone.DontDeleteMessages = this.DontDeleteMessages;
            clone.BodyType = this.BodyType;
            // FolderPath is cloned whatever BodyType is, so the clone keeps the folder setting
            // even while it returns bodies in cells.
            clone.FolderPath = this.FolderPath.Clone();
            return clone;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            DataConnectorDefinition.GenerateDocumentation<WebLocationDataConnector>(step.Description, this.Project, sharedDataConnectors, this.Module.Parameters, "Gathers webhook requests ", "Data Connector");
            // Example: with MaxMessages 5 the text reads "writes them to a table with 5 rows and 6
            // columns". The row count shown is the configured MaxMessages value.
            step.Description.AddText($" and writes them to a table with {MaxMessages} rows and 6 columns:");
            // The note about keeping messages is added only when DontDeleteMessages is set.
            if (DontDeleteMessages) step.Description.AddText(" message will not be deleted following the retrieval. ");
            // The two branches differ only in what the body column holds. AsCell keeps the raw
            // body. Any other BodyType stores a file path, and the text also names the target
            // folder.
            if (BodyType == WebhookBodyType.AsCell)
                step.Description.AddText(" One column contains table of request headers, another one contains request body as is.");
            else
            {
                step.Description.AddText(" One column contains table of request headers, another one contains path to a file containing request body. ");
                step.Description.AddText("Path to the file being saved to ");
                step.Description.AddFileName(FolderPath.ToString());
                step.Description.AddText(" folder.");
            }
        }
        #endregion Methods
    }
}
