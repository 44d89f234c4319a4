/*
 * Holds the settings of an action that places the values of one input column into constant-width
 * ranges and names a new column for the result; the bucketing itself is not computed in this
 * class. The settings are a source column, a bucket column name, three TypifiedNumber values
 * (bottom threshold, width, upper threshold), an interval mode, a label style and two flags.
 * Validation, Description, the parameter and column collectors and documentation all read these
 * same fields. ReadOverride and Save use matching attribute and element keys, and Clone gives the
 * copy its own TypifiedNumber instances.
 */
namespace Morph.CSContracts.Actions
{
    using Attributes;
    using Capabilities;
    using Errors;
    using System.Collections.Generic;
    using System.Xml.Linq;
    using DataConnectors;
    using Util;
    using Documentation;

    /// <summary>
    /// The attributes give the display name, help topic, menu category and capabilities under which
    /// the host lists this action.
    /// </summary>
    [DisplayName("Create buckets")]
    [HelpTopic("createbuckets")]
    [MiniHelp("Create a column with constant-width ranges (buckets) that another column's values are falling into.")]
    [ActionCategory("Transform", new[] { "Advanced" })]
    [ActionCapability(ActionCapability.CreateBuckets)]
    [ActionCapability(ActionCapability.AddColumn)]
    public class CreateBucketsAction : ActionBase, IActionWithInitializableColumn
    {
        // Read back as LowerInclusiveUpperExclusive when the saved attribute is missing;
        // documentation treats every other value as the alternative interval rule.
        private CreateBucketsMode mode;
        private CreateBucketsLabelStyle labelStyle;
        private bool addColumnsWithLowerUpperBoundaries;
        private bool generateEmptyRowsForEmptyBuckets;
        private string columnName = string.Empty;
        private string bucketColumnName = string.Empty;
        // All three numbers start at zero and may refer to module parameters or columns, which is
        // why they are validated against Module.Parameters and fed to both collectors.
        private TypifiedNumber bottomThreshold = new TypifiedNumber(0);
        private TypifiedNumber bucketWidth = new TypifiedNumber(0);
        private TypifiedNumber upperThreshold = new TypifiedNumber(0);

        public CreateBucketsAction() : base(1, 1) {}

        public string ColumnName
        {
            get => this.columnName;
            set => this.columnName = value;
        }

        public string BucketColumnName
        {
            get => this.bucketColumnName;
            set => this.bucketColumnName = value;
        }

        public TypifiedNumber BottomThreshold
        {
            get => this.bottomThreshold;
            set => this.bottomThreshold = value;
        }

        public TypifiedNumber BucketWidth
        {
            get => this.bucketWidth;
            set => this.bucketWidth = value;
        }

        public TypifiedNumber UpperThreshold
        {
            get => this.upperThreshold;
            set => this.upperThreshold = value;
        }

        public CreateBucketsMode Mode
        {
            get => this.mode;
            set => this.mode = value;
        }

        public CreateBucketsLabelStyle LabelStyle
        {
            get => this.labelStyle;
            set => this.labelStyle = value;
        }

        public bool AddColumnsWithLowerUpperBoundaries
        {
            get => this.addColumnsWithLowerUpperBoundaries;
            set => this.addColumnsWithLowerUpperBoundaries = value;
        }

        public bool GenerateEmptyRowsForEmptyBuckets
        {
            get => this.generateEmptyRowsForEmptyBuckets;
            set => this.generateEmptyRowsForEmptyBuckets = value;
        }

        // Fills the source column only while none is set, so a column the user already chose is
        // never overwritten by the host's suggestion.
        public void InitializeColumnName(string columnName)
        {
            if (string.IsNullOrEmpty(this.ColumnName))
            {
                this.ColumnName = columnName;
            }
        }

        protected override void ValidatePropertiesOverride(ErrorCollection res)
        {
            // Both names are required; the bucket name must also pass column-name rules because it
            // becomes a new column.
            ValidationUtil.ValidateRequiredStringProperty(res, this.ColumnName, GenUtil.RefLCName(14774851L), false);
            ValidationUtil.ValidateRequiredStringProperty(res, this.BucketColumnName, GenUtil.RefLCName(14774864L), false);
            ValidationUtil.ValidateColumnName(res, this.BucketColumnName, GenUtil.RefLCName(14774948L));
            // Each number is checked against the module's parameters, so a threshold or width
            // naming an unknown parameter is reported here.
            this.BottomThreshold.ValidateProperties(res, GenUtil.RefLCName(14774973L), true, this.Module.Parameters, null, null, null, true, null, null, null);
            this.BucketWidth.ValidateProperties(res, GenUtil.RefLCName(14774932L), true, this.Module.Parameters, null, null, null, true, null, null, null);
            this.UpperThreshold.ValidateProperties(res, GenUtil.RefLCName(14775015L), true, this.Module.Parameters, null, null, null, true, null, null, null);
            // The source column can only be checked once the first input's dataset has been
            // calculated; before that, a missing column is not reported.
            if (this.IsFirstInputCalculated)
            {
                ValidationUtil.ValidateColumnExistence(res, this.FirstInput.Dataset, this.ColumnName, null);
            }
        }

        public override string Description
        {
            get
            {
                // Returns null instead of a partial summary while any property fails validation.
                if (this.ArePropertiesValid)
                {
                    // The summary names the source column and the bottom and upper thresholds
                    // only; the width is left out.
                    return $"{GenUtil.RefLCName(14775037L)}{ContractsUtil.ColumnName(this.ColumnName)}{GenUtil.RefLCName(14774999L)}{this.BottomThreshold.ToString(GenUtil.RefLCName(14767654L))}{GenUtil.RefLCName(14767624L)}{this.UpperThreshold.ToString(GenUtil.RefLCName(14767654L))}";
                }
                else
                {
                    return null;
                }
            }
        }

        // Every number is visited so parameters referenced by any of them are registered.
        public override void CollectParameterNames()
        {
            this.BottomThreshold.CollectParameterNames(this.RefParameterNames);
            this.BucketWidth.CollectParameterNames(this.RefParameterNames);
            this.UpperThreshold.CollectParameterNames(this.RefParameterNames);
        }

        public override void CollectColumnNames()
        {
            this.BottomThreshold.CollectColumnNames(this.RefColumnNames);
            this.BucketWidth.CollectColumnNames(this.RefColumnNames);
            this.UpperThreshold.CollectColumnNames(this.RefColumnNames);
            // Adds the source and bucket names after any column names that the numbers themselves
            // reference.
            this.CollectColumnNames(new[] { this.ColumnName, this.BucketColumnName });
        }

        public override void ReadOverride(XElement data)
        {
            this.ColumnName = data.GetXAttributeValue(GenUtil.RefLCName(14763378L));
            this.BucketColumnName = data.GetXAttributeValue(GenUtil.RefLCName(14775076L));
            this.BottomThreshold.Read(data.Element(GenUtil.RefLCName(14775099L)));
            this.BucketWidth.Read(data.Element(GenUtil.RefLCName(14775057L)));
            this.UpperThreshold.Read(data.Element(GenUtil.RefLCName(14775139L)));
            // Enum and bool settings fall back to defaults when absent:
            // LowerInclusiveUpperExclusive, Signs, and false for both flags.
            this.Mode = data.GetXAttributeEnumValue(GenUtil.RefLCName(14768117L), CreateBucketsMode.LowerInclusiveUpperExclusive);
            this.LabelStyle = data.GetXAttributeEnumValue(GenUtil.RefLCName(14775160L), CreateBucketsLabelStyle.Signs);
            this.AddColumnsWithLowerUpperBoundaries = data.GetXAttributeBoolValue(GenUtil.RefLCName(14775113L), false);
            this.GenerateEmptyRowsForEmptyBuckets = data.GetXAttributeBoolValue(GenUtil.RefLCName(14775218L), false);
        }

        public override XElement Save(string name)
        {
            XElement xelement = base.Save(name);
            // Empty column names are omitted; the two names are written as attributes, while the
            // three numbers are written below as child elements.
            xelement.AddStringAttributeIfNotEmpty(GenUtil.RefLCName(14763378L), this.ColumnName);
            xelement.AddStringAttributeIfNotEmpty(GenUtil.RefLCName(14775076L), this.BucketColumnName);
            // Mode, label style and both flags are always written, even when they hold their
            // defaults, so ReadOverride never needs the fallbacks for files saved here.
            xelement.Add(
                this.BottomThreshold.Save(GenUtil.RefLCName(14775099L)),
                this.BucketWidth.Save(GenUtil.RefLCName(14775057L)),
                this.UpperThreshold.Save(GenUtil.RefLCName(14775139L)),
                XmlUtil.CreateAttribute(GenUtil.RefLCName(14768117L), this.Mode),
                XmlUtil.CreateAttribute(GenUtil.RefLCName(14775160L), this.LabelStyle),
                XmlUtil.CreateAttribute(GenUtil.RefLCName(14775113L), this.AddColumnsWithLowerUpperBoundaries),
                XmlUtil.CreateAttribute(GenUtil.RefLCName(14775218L), this.GenerateEmptyRowsForEmptyBuckets));
            return xelement;
        }

        public override ActionBase Clone()
        {
            // The numbers are cloned rather than shared, so editing a threshold on the copy leaves
            // this action unchanged; the other fields are value types or immutable strings.
            CreateBucketsAction createBucketsAction = this.Clone<CreateBucketsAction>();
            createBucketsAction.ColumnName = this.ColumnName;
            createBucketsAction.BucketColumnName = this.BucketColumnName;
            createBucketsAction.Mode = this.Mode;
            createBucketsAction.LabelStyle = this.LabelStyle;
            createBucketsAction.BottomThreshold = this.BottomThreshold.Clone();
            createBucketsAction.BucketWidth = this.BucketWidth.Clone();
            createBucketsAction.UpperThreshold = this.UpperThreshold.Clone();
            createBucketsAction.AddColumnsWithLowerUpperBoundaries = this.AddColumnsWithLowerUpperBoundaries;
            createBucketsAction.GenerateEmptyRowsForEmptyBuckets = this.GenerateEmptyRowsForEmptyBuckets;
            return createBucketsAction;
        }

        public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
        {
            // Builds one sentence naming the source and bucket columns, then appends the threshold
            // range and the width in turn.
            string text = $"{GenUtil.RefLCName(14775193L)}{ContractsUtil.ColumnName(this.ColumnName)}{GenUtil.RefLCName(14775290L)}{ContractsUtil.ColumnName(this.BucketColumnName)}{GenUtil.RefLCName(14774246L)}";
            text = text + GenUtil.RefLCName(14775260L) + this.BottomThreshold.ToString(GenUtil.RefLCName(14775307L)) + GenUtil.RefLCName(14767624L) + this.UpperThreshold.ToString(GenUtil.RefLCName(14775307L));
            text = text + GenUtil.RefLCName(14775419L) + this.BucketWidth.ToString(GenUtil.RefLCName(14764031L)) + GenUtil.RefLCName(14763319L);
            step.Description.AddText(text);
            // Any mode other than LowerInclusiveUpperExclusive gets the second explanation text.
            if (this.Mode == CreateBucketsMode.LowerInclusiveUpperExclusive)
            {
                step.Description.AddText(GenUtil.RefLCName(14775378L));
            }
            else
            {
                step.Description.AddText(GenUtil.RefLCName(14775530L));
            }
            // Each enabled flag adds its own paragraph after the description; both can appear.
            if (this.AddColumnsWithLowerUpperBoundaries)
            {
                step.AddParagraph(GenUtil.RefLCName(14775554L));
            }
            if (this.GenerateEmptyRowsForEmptyBuckets)
            {
                step.AddParagraph(GenUtil.RefLCName(14775645L));
            }
        }
    }
}
