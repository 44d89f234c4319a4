using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions
{
    /// <summary>
    ///   The Import from Google Analytics module.
    /// </summary>
    [DisplayName("Import from Google Analytics")]
    [HelpTopic("importgoogleanalytics")]
    [MiniHelp("Import metrics from Google Analytics.")]
    [ActionCategory("Import", "App/Cloud")]
    [ActionCapability(ActionCapability.ImportData)]
    public class ImportGoogleAnalyticsAction: ActionBase, IActionWithDataConnector<GoogleAnalyticsDataConnector>, IActionWithDataConnector
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref="ImportGoogleAnalyticsAction"/> class.
        /// </summary>
        public ImportGoogleAnalyticsAction()
            : base(1, 1)
        {
        }
        /// the data connector
        public DataConnectorDefinition DataConnectorDefinition { get; set; } = new DataConnectorDefinition();

        /// Sets the name and the is shared flag of data connector definition in this instance
        public void SetDataConnectorReference(string name, bool isShared)
        {
            // The name and the shared flag are stored on DataConnectorDefinition, which Validate,
            // Save and Clone use.
            DataConnectorDefinition.SetReference(name, isShared);
        }

        /// Always inbound for this type
        public DependencyKind DependencyKind => DependencyKind.Inbound;
        /// the start date
        public TypifiedDate StartDate { get; set; } = new TypifiedDate();
        /// the end date
        public TypifiedDate EndDate { get; set; } = new TypifiedDate();

        /// the metrics to return
        public StringCollection Metrics { get; set; } = new StringCollection();
        /// the dimensions to return
        public StringCollection Dimensions { get; set; } = new StringCollection();

        /// Validates the properties for this instance.
        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            DataConnectorDefinition.ValidateProperties(res, Module.Parameters, "Data connector");

            // Both dates are checked with the same arguments, so the start and end date are held
            // to the same requirement.
            StartDate.ValidateProperties(res, "Start date", true, Module.Parameters);
            EndDate.ValidateProperties(res, "End date", true, Module.Parameters);

            
            // Both lists must contain at least one entry. A null list counts as empty.
            if (CollectionUtil.IsListNullOrEmpty(Metrics))
                res.Add("No metrics specified!");
            
            if (CollectionUtil.IsListNullOrEmpty(Dimensions))
                res.Add("No dimensions specified!");
            
            // Duplicates are checked separately from emptiness, so an empty list gets only the
            // message above.
            ValidationUtil.ValidateDuplicateNames(res, Metrics, "metrics", false);

            ValidationUtil.ValidateDuplicateNames(res, Dimensions, "dimensions", false);
        }

        /// Returns module description for display in the workspace tree
        public override string Description
        {
            get
            {
                // Only the first metric is named and the rest are counted. For example, three
                // metrics give "Import [first] and 2 more metrics from …".
                if (!CollectionUtil.IsListNullOrEmpty(Metrics))
                {
                    var output = "Import " + ContractsUtil.ColumnName(Metrics[0]);

                    if (Metrics.Count > 1)
                        output += $" and {Metrics.Count - 1} more";

                    output += $" metrics from {DataConnectorDefinition.Description}";

                    return output;
                }
                
                // Without metrics, the description falls back to the display name instead of
                // returning null.
                return $"{DisplayName} module";
            }
        }

        /// InputOutputDescription
        public override InputOutputDescription InputOutputDescription
        {
            get
            {
                // An invalid connector gives an empty output description flagged false.
                if (!DataConnectorDefinition.ArePropertiesValid(Module.Parameters))
                    return new InputOutputDescription("Output", string.Empty, false);

                return new InputOutputDescription("Output", DataConnectorDefinition.Description, true);
            }
        }

        /// Collects the column names this module depends on.
        public override void CollectColumnNames()
        {
            StartDate.CollectColumnNames(RefColumnNames);
            EndDate.CollectColumnNames(RefColumnNames);
            // Metrics and dimensions are collected as column names. The connector adds only
            // parameter names below.
            CollectColumnNames(Metrics);
            CollectColumnNames(Dimensions);
        }

        /// Collects the parameter names this module depends on.
        public override void CollectParameterNames()
        {
            DataConnectorDefinition.CollectParameterNames(RefParameterNames);
            StartDate.CollectParameterNames(RefParameterNames);
            EndDate.CollectParameterNames(RefParameterNames);
        }

        /// Read values from xml module definition element
        public override void ReadOverride(XElement data)
        {
            // All five elements are required. Because the ! operators suppress the null check, a
            // missing element passes null to Read.
            DataConnectorDefinition.Read(data.Element("DataConnectorDefinition")!);
            StartDate.Read(data.Element("StartDate")!);
            EndDate.Read(data.Element("EndDate")!);
            Metrics.Read(data.Element("Metrics")!);
            Dimensions.Read(data.Element("Dimensions")!);
        }

        /// Save to xml and return result
        public override XElement Save(string name)
        {
            var res = base.Save(name);

            // These element names must match the ones ReadOverride looks up.
            res.Add(new[]
            {
                DataConnectorDefinition.Save("DataConnectorDefinition"),
                StartDate.Save("StartDate"),
                EndDate.Save("EndDate"),
                Metrics.Save("Metrics"),
                Dimensions.Save("Dimensions"),
            });

            return res;
        }

        /// Make an exact copy of this object graph
        public override ActionBase Clone()
        {
            var res = base.Clone<ImportGoogleAnalyticsAction>();
            res.DataConnectorDefinition = DataConnectorDefinition.Clone();
            res.StartDate = StartDate.Clone();
            res.EndDate = EndDate.Clone();
            res.Metrics = Metrics.Clone();
            res.Dimensions = Dimensions.Clone();
            
            return res;
        }

        /// Used by the different output formats to generate documentation for the action with the parameters needed to be able to use it.
        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectors.DataConnectorCollection sharedDataConnectors)
        {
            // StartDate and EndDate are inserted through their ToString results.
            step.Description.AddText($"This action queries data from Google Analytics using the {DataConnectorDefinition.Description} connector. Dates from {StartDate.ToString()} to {EndDate.ToString()} are included.", null);

            step.AddParagraph("Metrics");
            step.AddUnorderedList(Metrics);
            
            step.AddParagraph("Dimensions");
            step.AddUnorderedList(Dimensions);
        }
    }
}
