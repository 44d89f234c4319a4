/*
 * Configures a step that adds a new column holding a rank, descending rank, cumulative count,
 * cumulative sum or percent of total sum for a target column, optionally restarting within each
 * group. Mode picks the label in GetModeStr. Mode also decides whether RankingType is read, saved
 * and documented: only the two rank modes carry it. ResetInsideGroups controls whether the group
 * column list is used in validation, column collection, XML and documentation. When the flag is
 * off, the group list is not saved.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Util;
using ParagraphItemBase = Morph.CSContracts.Documentation.ParagraphItemBase;

namespace Morph.CSContracts.Transformations
{
    [ActionCategory(Transform.Advanced)]
    [DisplayName("Running total")]
    [HelpTopic("runningtotal")]
    [MiniHelp("Calculate rank, cumulative count, sum or percent from total sum for a column.")]
    public class RunningTotalTransformation : ActionBase
    {
        private string _newColumnName = string.Empty;
        private string _targetColumnName = string.Empty;
        private RunningTotalMode _mode;
        /// <summary>
        /// Used only by the two rank modes. In other modes it is neither read nor saved, so it
        /// keeps whatever value it already had.
        /// </summary>
        private RankingType _rankingType;
        private bool _resetInsideGroups;

        /// <summary>
        /// Considered only while ResetInsideGroups is on. Otherwise validation, name collection and
        /// persistence all ignore it.
        /// </summary>
        private StringCollection _groupColumns = new StringCollection();

        //==============================================================================
        public RunningTotalTransformation() : base(1, 1) { }

        public string NewColumnName
        {
            get { return _newColumnName; }
            set { _newColumnName = value; }
        }

        public string TargetColumnName
        {
            get { return _targetColumnName; }
            set { _targetColumnName = value; }
        }

        public RunningTotalMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        public RankingType RankingType
        {
            get { return _rankingType; }
            set { _rankingType = value; }
        }

        public bool ResetInsideGroups
        {
            get { return _resetInsideGroups; }
            set { _resetInsideGroups = value; }
        }

        public StringCollection GroupColumns
        {
            get { return _groupColumns; }
            set { _groupColumns = value; }
        }

        //==============================================================================
        private string GetModeStr()
        {
            // Mode is cast to int and passed to HelperUtil.Choose along with five labels ordered
            // rank, descending rank, count, sum and percent. Reordering the enum or this list
            // changes the wording.
            return Util.HelperUtil.Choose<string>((int)Mode, "rank", "rank in descending order",
                                            "cumulative count", "cumulative sum", "percent from total sum");
        }

        //==============================================================================
        protected override void ValidatePropertiesOverride(Project proj, Errors.ErrorCollection res)
        {
            Util.ValidationUtil.ValidateRequiredStringProperty(res, NewColumnName, "New column name", false);
            Util.ValidationUtil.ValidateRequiredStringProperty(res, TargetColumnName, "Target column name", false);
            Util.ValidationUtil.ValidateColumnName(res, NewColumnName, "New column name");
            // Turning on per-group reset with an empty group list is an error even before any
            // input has been calculated.
            if (ResetInsideGroups && !GroupColumns.Any())
                res.Add("Group columns are not defined. Check 'Reset the calculation inside each group' option");
            // Existence checks need the input dataset, so they run only after the first input has
            // been calculated. Before that, only the name checks apply.
            if (IsFirstInputCalculated)
            {
                Util.ValidationUtil.ValidateColumnExistence(res, FirstInput.Dataset, TargetColumnName);
                if (ResetInsideGroups)
                    Util.ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, GroupColumns);
            }
        }

        //==============================================================================
        public override string Description
        {
            get
            {
                if (ArePropertiesValid)
                {
                    // Returns null while invalid; otherwise it joins both formatted column names
                    // around the mode label into one sentence.
                    return "Create a new column "
                           + Util.ContractsUtil.ColumnName(NewColumnName)
                           + " with "
                           + GetModeStr()
                           + " for column "
                           + Util.ContractsUtil.ColumnName(TargetColumnName)
                           + ".";
                }
                return null;
            }
        }

        public override void CollectColumnNames()
        {
            // The new and target names are always collected. Group columns are added only when the
            // calculation resets per group.
            var names = new System.Collections.Generic.List<string>() { NewColumnName, TargetColumnName };
            if (ResetInsideGroups)
                names.AddRange(GroupColumns);
            CollectColumnNames(names);
        }

        public override void ReadOverride(XElement data)
        {
            NewColumnName = XmlUtil.GetXAttributeValue(data, "newColumnName", true, false);
            TargetColumnName = XmlUtil.GetXAttributeValue(data, "targetColumnName", true, false);
            // A missing countMode falls back to Rank. A missing rankingType falls back to Dense
            // and is read only for the rank modes.
            Mode = XmlUtil.GetXAttributeEnumValue<RunningTotalMode>(data, "countMode", RunningTotalMode.Rank);
            if (Mode.IsOneOf(RunningTotalMode.Rank, RunningTotalMode.RankDescending))
            {
                RankingType = XmlUtil.GetXAttributeEnumValue<RankingType>(data, "rankingType", RankingType.Dense);
            }
            ResetInsideGroups = XmlUtil.GetXAttributeBoolValue(data, "resetInsideGroups", false);
            // The group list is read only when the flag is set; otherwise the existing list stays
            // as it was.
            if (ResetInsideGroups)
                GroupColumns.Read(data.Element("GroupColumns"));
        }

        public override XElement Save(string name)
        {
            var action = base.Save(name);
            XmlUtil.AddStringAttributeIfNotEmpty(action, "newColumnName", NewColumnName, false);
            XmlUtil.AddStringAttributeIfNotEmpty(action, "targetColumnName", TargetColumnName, false);
            // XAttribute writes enum values by name, and GetXAttributeEnumValue parses them back.
            action.Add(new XAttribute("countMode", Mode));
            if (Mode.IsOneOf(RunningTotalMode.Rank, RunningTotalMode.RankDescending))
            {
                action.Add(new XAttribute("rankingType", RankingType));
            }
            action.Add(new XAttribute("resetInsideGroups", ResetInsideGroups));
            if (ResetInsideGroups)
                action.Add(GroupColumns.Save("GroupColumns"));
            return action;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices)
        {
            var description = step.Description;
            description.AddText("Create a new column ");
            description.AddColumnName(NewColumnName);
            description.AddText(" with " + GetModeStr() + " for column ");
            description.AddColumnName(TargetColumnName);
            // The text says "by group" when ResetInsideGroups is on and adds nothing when it is
            // off.
            description.AddText(ResetInsideGroups ? " by group" : string.Empty);
            // Ranking type gets its own paragraph, using the enum's description text, only in the
            // rank modes.
            if (Mode.IsOneOf(RunningTotalMode.Rank, RunningTotalMode.RankDescending))
            {
                step.AddParagraph("Rank type is '" + EnumUtil.GetEnumDescription(RankingType) + ".");
            }

            // The group columns follow as an unordered list after the description and any rank
            // paragraph.
            if (ResetInsideGroups)
                step.Items.Add(new Morph.CSContracts.Documentation.List(ListType.Unordered, GroupColumns));
        }
    }
}
