/*
 * Configures an export of table rows into a database table through a named data connector. The
 * target table name is a TypifiedText, which can use parameters, and the batch size is limited to
 * 10, 100 or 1000. Validation reports a bad batch size as an error, but ReadOverride throws on
 * one. CausesSideEffects returns true.
 */
using System;
using System.Xml.Linq;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;

namespace Morph.CSContracts.Entities.Transformations {
    [HelpTopic("exportdb")]
    [MiniHelp("Export data into a database table.")]
    [DisplayName("Export to database")]
    [Tags("Export")]
    public class ExportDbTransformation : TransformationBase {
        #region Construction

        /// <summary>
        /// Instantiates an empty transformation.
        /// </summary>
        public ExportDbTransformation()
            : base(1, 1) {
            DataConnectorName = string.Empty;
            TableName = new TypifiedText();
            // 100 is also the fallback ReadOverride uses when the batch-size attribute is missing.
            BatchSize = 100;
        }

        #endregion

        #region Properties

        public string DataConnectorName { get; set; }
        public bool IsDataConnectorShared { get; set; }
        public TypifiedText TableName { get; set; }
        public int BatchSize { get; set; }

        #endregion

        #region Base class overrides

        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res) {
            // The connector name is required and is reported under Constants.DataConnector.
            ValidationUtil.ValidateRequiredStringProperty(res, DataConnectorName, Constants.DataConnector, false);
            TableName.ValidateProperties(res, Constants.TableName, true, proj.Parameters);
            // Only these three exact values pass; for example 50 or 500 adds an error.
            if (!Util.IsOneOf(BatchSize, 10, 100, 1000))
                res.AddError(new InvalidPropertyValueError(Constants.BatchSize, "Batch retrieve size has to be 10, 100 or 1000.", null));
        }

        public override string Description {
            get {
                if (ArePropertiesValid) {
                    // The summary uses the raw TableName.Value inside double quotes.
                    return "Export into " + Util.InDoubleQuotes(TableName.Value) +
                        " table in the database defined by " + Util.InDoubleQuotes(DataConnectorName);
                }
                return null;
            }
        }

        public override bool CausesSideEffects { get { return true; } }

        public override void CollectParameterNames() {
            TableName.CollectParameterNames(RefParameterNames);
        }

        public override void ReadOverride(XElement data) {
            DataConnectorName = XmlUtil.GetXAttributeValue(data, Constants.DataConnector, true);
            // The shared flag defaults to false when absent.
            IsDataConnectorShared = XmlUtil.GetXAttributeBoolValue(data, Constants.IsDataConnectorShared, false);
            TableName.Read(data.Element(Constants.Table));
            // A missing attribute keeps the current value, which is 100 on a new instance; a
            // stored value such as 500 then makes the check below throw, so loading fails instead
            // of giving a validation error.
            BatchSize = XmlUtil.GetXAttributeIntValue(data, Constants.BatchSize, BatchSize);
            if (!Util.IsOneOf(BatchSize, 10, 100, 1000))
                throw new Exception(@"Batch size has to be 10, 100 or 1000.");
        }

        public override XElement Save(string name) {
            var el = base.Save(name);

            // An empty connector name is left out of the XML.
            XmlUtil.AddStringAttributeIfNotEmpty(el, Constants.DataConnector, DataConnectorName);
            el.Add(new XAttribute(Constants.IsDataConnectorShared, IsDataConnectorShared));
            el.Add(new XAttribute(Constants.BatchSize, BatchSize));
            // The table name is saved as a child element named Constants.Table, matching
            // ReadOverride, while validation reports it as Constants.TableName.
            el.Add(TableName.Save(Constants.Table));

            return el;
        }

        public override TransformationBase Clone() {
            var res = new ExportDbTransformation {
                DataConnectorName = DataConnectorName, IsDataConnectorShared = IsDataConnectorShared, BatchSize = BatchSize,
                TableName = TableName.Clone()
            };
            return res;
        }

        public override void GenerateDocumentation(Step step) {
            step.Description.AddText("Export into table ");
            step.Description.AddTableName(TableName.Value, true);
            step.Description.AddText(" in the database defined by ");
            step.Description.AddText(Util.InDoubleQuotes(DataConnectorName));
            // The shared-connector wording appears only when the flag is set, before the
            // batch-size clause.
            if (IsDataConnectorShared) step.Description.AddText(" shared data connector");
            step.Description.AddText(" with batch size " + BatchSize + ".");
        }

        #endregion
    }
}
