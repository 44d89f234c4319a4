/*
 * Configures a step that adds a new column holding a running figure, chosen by Mode, computed from
 * a target column, optionally restarting within groups defined by a list of grouping columns.
 * Validation, column-name collection, XML persistence and documentation all consult
 * ResetInsideGroups before touching GroupColumns. As a result, the grouping list only matters, and
 * is only stored, while that flag is on. ModeCaption supplies the mode wording shared by
 * Description and the generated documentation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Entities.Dialogs;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Entities;

namespace Morph.CSContracts.Entities.Transformations {
    [DisplayName("Running total"), Tags("Advanced"), HelpTopic("runningtotal"), MiniHelp("Calculate rank, cumulative count, sum or percent from total sum for a column.")]
    public class RunningTotalTransformation : TransformationBase {
        private string newColumnName, targetColumnName;
        private RunningTotalMode mode;
        private bool resetInsideGroups;
        private StringCollection groupColumns;
        /// <summary>
        /// Mode is left at the enum's default value here, whereas ReadOverride falls back to
        /// RunningTotalMode.Rank when the attribute is missing.
        /// </summary>
        public RunningTotalTransformation() : base(1, 1) {
            NewColumnName = String.Empty;
            TargetColumnName = String.Empty;
            GroupColumns = new StringCollection();
        }
        public string NewColumnName {
            get { return newColumnName; }
            set { newColumnName = value; }
        }
        public string TargetColumnName {
            get { return targetColumnName; }
            set { targetColumnName = value; }
        }
        public RunningTotalMode Mode {
            get { return mode; }
            set { mode = value; }
        }
        public bool ResetInsideGroups {
            get { return resetInsideGroups; }
            set { resetInsideGroups = value; }
        }
        public StringCollection GroupColumns {
            get { return groupColumns; }
            set { groupColumns = value; }
        }
        protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res) {
            // The name checks run regardless of input; column existence is checked only once the
            // first input's dataset is calculated.
            ValidationUtil.ValidateRequiredStringProperty(res, NewColumnName, "New column name",false);
            ValidationUtil.ValidateRequiredStringProperty(res, TargetColumnName, "Target column", false);
            ValidationUtil.ValidateColumnName(res, NewColumnName, "New column name");
            // An empty group list is an error only when grouping is on, and group columns are
            // checked for existence only in that case too.
            if(ResetInsideGroups && !GroupColumns.Any()) {
                res.Add("\"Reset inside groups\" is enabled to calculate the total within groups, but grouping columns are not specified.");
            }
            if(IsFirstInputCalculated)
            {
                ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, TargetColumnName);
                if(ResetInsideGroups) {
                    ValidationUtil.ValidateColumnsExistence(res,FirstInput.Dataset,GroupColumns);
                }
            }
        }
        public override string Description {
            get {
                if(ArePropertiesValid) {
                    // For a mode captioned "sum", new column Total and target Amount, the text is
                    // "Running total " plus the formatted Total, " from sum ", then the formatted
                    // Amount; quoting comes from ContractsUtil.ColumnName.
                    return "Running total "+ContractsUtil.ColumnName(NewColumnName)+" from "+ModeCaption()
                        +" "+ContractsUtil.ColumnName(TargetColumnName);
                } else {
                    return null;
                }
            }
        }
        public override void CollectColumnNames() {
            // The new column is reported along with the column it reads; group columns are added
            // only when grouping is on.
            var names=new List<string>() { NewColumnName,TargetColumnName };
            if(ResetInsideGroups) {
                names.AddRange(GroupColumns);
            }
            CollectColumnNames(names);
        }
        public override void ReadOverride(XElement data) {
            NewColumnName = XmlUtil.GetXAttributeValue(data, "NewColumnName", true);
            TargetColumnName=XmlUtil.GetXAttributeValue(data,"TargetColumnName",true);
            Mode=XmlUtil.GetXAttributeEnumValue(data,"Mode",RunningTotalMode.Rank);
            ResetInsideGroups=XmlUtil.GetXAttributeBoolValue(data,"ResetInsideGroups",false);
            // GroupColumns is read only when grouping is enabled, mirroring Save; otherwise the
            // list keeps its current contents.
            if(ResetInsideGroups)
            {
                GroupColumns.Read(data.Element("GroupColumns"));
            }
        }
        public override XElement Save(string name) {
            var res = base.Save(name);
            XmlUtil.AddStringAttributeIfNotEmpty(res, "NewColumnName", NewColumnName);
            XmlUtil.AddStringAttributeIfNotEmpty(res,"TargetColumnName",TargetColumnName);
            res.Add(new XAttribute("Mode",Mode));
            res.Add(new XAttribute("ResetInsideGroups",ResetInsideGroups));
            // Group columns are written only while grouping is on, so a step saved with the flag
            // off has no group list when it is read back.
            if(ResetInsideGroups) {
                res.Add(GroupColumns.Save("GroupColumns"));
            }
            return res;
        }
        public override TransformationBase Clone() {
            // GroupColumns is passed through Clone; the other members are strings, an enum and a
            // bool.
            return new RunningTotalTransformation() {
                NewColumnName=NewColumnName,
                TargetColumnName=TargetColumnName,
                Mode=Mode,
                ResetInsideGroups=ResetInsideGroups,
                GroupColumns=GroupColumns.Clone(),
            };
        }
        public override void GenerateDocumentation(Step step) {
            var par=step.Description;
            par.AddText("Running total ");
            par.AddColumnName(NewColumnName);
            par.AddText(" from "+ModeCaption()+" ");
            par.AddColumnName(TargetColumnName);
            par.AddText("\n\nIt is calculated "+(ResetInsideGroups?"within groups.":"whithin the whole table."));
            if(ResetInsideGroups) {
                // The group columns are listed as an unordered list only when grouping is on.
                step.Items.Add(new List(ListType.Unordered,GroupColumns));
            }
        }
        private string ModeCaption() {
            // Passes the integer value of Mode to Util.Choose with five captions, so the order of
            // this array is tied to the numeric values of RunningTotalMode; reordering either
            // changes Description and documentation text.
            return Util.Choose((int)Mode, new string[] { "rank", "cross-tabulation", "count", "sum", "percent from total of" });
        }
    }
}
