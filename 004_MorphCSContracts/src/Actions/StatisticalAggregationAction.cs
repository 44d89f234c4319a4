/*
 * Configures a transform that computes chosen statistics over one column, optionally grouped by
 * other columns: median, a percentile, standard deviation, standard error and variance. Each
 * statistic is an independent flag. A percentile adds a threshold and a calculation mode, and the
 * three dispersion statistics share one sampling type. These dependent settings are read and
 * written only when their flag is on, while cloning copies them unconditionally. Validation
 * requires a column and at least one statistic. Description and documentation build a
 * comma-separated list of the chosen statistics.
 */
using System;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Collections.Generic;

using Morph.CSContracts.Attributes;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.CSContracts.Documentation;
using Morph.DataServices;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Capabilities;

namespace Morph.CSContracts.Actions;

[DisplayName("Statistical aggregation")]
[HelpTopic("statisticalaggregation")]
[MiniHelp("Calculate one or more statistical functions for specified column.")]
[ActionCategory("Transform", new[] { "Advanced" })]
[ActionCapability(ActionCapability.AggregateData)]
[ActionCapability(ActionCapability.Statistics)]
public partial class StatisticalAggregationAction : ActionBase, IActionWithInitializableColumn
{
    #region Constructor

    public StatisticalAggregationAction()
        : base(1, 1) { }
    #endregion

    #region Public Properties

    private string _columnName = string.Empty; public string ColumnName { get { return _columnName; } set { _columnName = value; } }

    private bool _median; public bool Median { get { return _median; } set { _median = value; } }

    private bool _percentile; public bool Percentile { get { return _percentile; } set { _percentile = value; } }

    // The threshold starts at the number 50. When Percentile is on, validation passes it the
    // bounds 0 and 100.
    private TypifiedNumber _percentileThreshold = new TypifiedNumber(50); public TypifiedNumber PercentileThreshold { get { return _percentileThreshold; } set { _percentileThreshold = value; } }

    // A new action starts with the enum's default value. Read falls back to Inclusive when the
    // attribute is missing.
    private PercentileMode _percentileMode; public PercentileMode PercentileMode { get { return _percentileMode; } set { _percentileMode = value; } }

    private bool _standardDeviation; public bool StandardDeviation { get { return _standardDeviation; } set { _standardDeviation = value; } }

    private bool _standardError; public bool StandardError { get { return _standardError; } set { _standardError = value; } }

    private bool _variance; public bool Variance { get { return _variance; } set { _variance = value; } }

    // Shared by standard deviation, standard error and variance. Read falls back to Sample when
    // the attribute is missing.
    private StatisticalSamplingType _samplingType; public StatisticalSamplingType SamplingType { get { return _samplingType; } set { _samplingType = value; } }

    // Optional grouping columns. When the list is empty, the documentation omits the group-by
    // section.
    private StringCollection _groupColumns = new StringCollection(); public StringCollection GroupColumns { get { return _groupColumns; } set { _groupColumns = value; } }

    // Fills ColumnName only when it is null or empty, so a column already chosen is kept.
    public void InitializeColumnName(string columnName)
    {
        if (string.IsNullOrEmpty(this.ColumnName))
            this.ColumnName = columnName;
    }
    #endregion

    #region Properties Validation

    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
        int maxPercentile = 100;
        ValidationUtil.ValidateRequiredStringProperty(res, this.ColumnName, ColumnNameProperty);
        // At least one of the five statistic flags must be set; otherwise a single error is added.
        if (!this.Median && !this.Percentile && !this.StandardDeviation && !this.StandardError && !this.Variance)
            res.Add("No aggregated statistic function is chosen.");

        if (this.Percentile)
        {
            // The threshold is validated only when Percentile is on, against the module parameters
            // and the first input.
            this.PercentileThreshold.ValidateProperties(res, PercentileThresholdProperty, true, this.Module.Parameters, this.FirstInput, 0, maxPercentile, false, null, null, null);
        }

        // Group columns are checked against the input schema only when the first input is
        // calculated. Otherwise missing group columns are not reported here.
        if (this.IsFirstInputCalculated)
            ValidationUtil.ValidateColumnsExistence(res, this.FirstInput.Dataset, this.GroupColumns, null);
    }

    public override string Description
    {
        get
        {
            if (this.ArePropertiesValid)
            {
                // Statistics are listed in a fixed order: median, percentile, standard deviation,
                // standard error, variance. Example: Median and Variance for column X give
                // "Calculate median, variance in " followed by the formatted column name.
                var aggregatedMetrics = string.Empty;
                if (this.Median)
                    aggregatedMetrics += "median";
                if (this.Percentile)
                {
                    aggregatedMetrics = StringUtil.AppendIfNotEmpty(aggregatedMetrics, ", ");
                    // A parameter threshold is shown as the parameter name plus "-th". A
                    // first-value threshold is shown with its column name. Any other type is taken
                    // as a literal and its integer value is converted to an ordinal.
                    if (this.PercentileThreshold.Type == TypifiedNumberType.Parameter)
                        aggregatedMetrics += ContractsUtil.ParameterName(this.PercentileThreshold.Value) + "-th";
                    else if (this.PercentileThreshold.Type == TypifiedNumberType.FirstValue)
                        aggregatedMetrics += "first value in " + this.PercentileThreshold.ToString(DisplayFormat.WithColumnName);
                    else
                        aggregatedMetrics += ContractsUtil.ToOrdinal(this.PercentileThreshold.IntNumberValue.Value) + "-th";
                }
                if (this.StandardDeviation)
                    aggregatedMetrics = StringUtil.AppendIfNotEmpty(aggregatedMetrics, ", ") + "standard deviation";
                if (this.StandardError)
                    aggregatedMetrics = StringUtil.AppendIfNotEmpty(aggregatedMetrics, ", ") + "standard error";
                if (this.Variance)
                    aggregatedMetrics = StringUtil.AppendIfNotEmpty(aggregatedMetrics, ", ") + "variance";

                return "Calculate " + aggregatedMetrics + " in " + ContractsUtil.ColumnName(this.ColumnName);
            }
            else return null;
        }
    }
    #endregion

    #region Referenced Elements Collection

    public override void CollectColumnNames()
    {
        // The threshold's column references count only when Percentile is on, but group columns
        // are always collected.
        if (this.Percentile)
            this.PercentileThreshold.CollectColumnNames(this.RefColumnNames);
        this.CollectColumnNames(this.GroupColumns);
    }

    public override void CollectParameterNames()
    {
        if (this.Percentile)
            this.PercentileThreshold.CollectParameterNames(this.RefParameterNames);
    }
    #endregion

    #region Read / Save / Clone

    public override void ReadOverride(XElement data)
    {
        // ColumnName is read with allowEmpty set to false.
        this.ColumnName = XmlUtil.GetXAttributeValue(data, ColumnNameAttribute, allowEmpty: false);
        this.Median = XmlUtil.GetXAttributeBoolValue(data, MedianAttribute);
        this.Percentile = XmlUtil.GetXAttributeBoolValue(data, PercentileAttribute);
        // Threshold and mode are read only when Percentile is set. Otherwise they keep the values
        // this instance already holds, for a new action 50 and the enum default.
        if (this.Percentile)
        {
            this.PercentileThreshold.Read(XmlUtil.GetXElement(data, PercentileThresholdProperty));
            this.PercentileMode = XmlUtil.GetXAttributeEnumValue(data, PercentileModeAttribute, PercentileMode.Inclusive);
        }

        this.StandardDeviation = XmlUtil.GetXAttributeBoolValue(data, StandardDeviationAttribute);
        this.StandardError = XmlUtil.GetXAttributeBoolValue(data, StandardErrorAttribute);
        this.Variance = XmlUtil.GetXAttributeBoolValue(data, VarianceAttribute);
        // The sampling type is read only if at least one dispersion statistic is on, matching the
        // condition used in Save.
        if (this.StandardDeviation || this.StandardError || this.Variance)
            this.SamplingType = XmlUtil.GetXAttributeEnumValue(data, SamplingTypeAttribute, StatisticalSamplingType.Sample);

        this.GroupColumns.Read(XmlUtil.GetXElement(data, GroupColumnsProperty));
    }

    public override XElement Save(string name)
    {
        var data = base.Save(name);
        // The column attribute is omitted when ColumnName is empty.
        data.AddStringAttributeIfNotEmpty(ColumnNameAttribute, this.ColumnName);
        data.Add(XmlUtil.CreateAttribute(MedianAttribute, this.Median));
        data.Add(XmlUtil.CreateAttribute(PercentileAttribute, this.Percentile));
        data.Add(XmlUtil.CreateAttribute(StandardDeviationAttribute, this.StandardDeviation));
        data.Add(XmlUtil.CreateAttribute(StandardErrorAttribute, this.StandardError));
        data.Add(XmlUtil.CreateAttribute(VarianceAttribute, this.Variance));
        // The threshold element and mode attribute are written only when Percentile is on, so a
        // percentile setting that was turned off is not persisted.
        if (this.Percentile)
        {
            data.Add(this.PercentileThreshold.Save(PercentileThresholdProperty),
                     XmlUtil.CreateAttribute(PercentileModeAttribute, this.PercentileMode));
        }
        if (this.StandardDeviation || this.StandardError || this.Variance)
            data.Add(XmlUtil.CreateAttribute(SamplingTypeAttribute, this.SamplingType));
        data.Add(this.GroupColumns.Save(GroupColumnsProperty));
        return data;
    }

    public override ActionBase Clone()
    {
        var clone = base.Clone<StatisticalAggregationAction>();
        clone.ColumnName = this.ColumnName;
        clone.Median = this.Median;
        clone.Percentile = this.Percentile;
        // Unlike Read and Save, Clone copies the dependent settings regardless of their flags. The
        // threshold and group list get their own copies.
        clone.PercentileThreshold = this.PercentileThreshold.Clone();
        clone.PercentileMode = this.PercentileMode;
        clone.StandardDeviation = this.StandardDeviation;
        clone.StandardError = this.StandardError;
        clone.Variance = this.Variance;
        clone.SamplingType = this.SamplingType;
        clone.GroupColumns = this.GroupColumns.Clone();
        return clone;
    }

    #endregion

    #region Documentation
    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
    {
        var aggregatedMetrics = string.Empty;
        if (this.Median)
            aggregatedMetrics += "median";
        // The documentation lists just "percentile" here. The threshold and method follow in a
        // separate paragraph below.
        if (this.Percentile)
            aggregatedMetrics = StringUtil.AppendIfNotEmpty(aggregatedMetrics, ", ") + "percentile";
        if (this.StandardDeviation)
            aggregatedMetrics = StringUtil.AppendIfNotEmpty(aggregatedMetrics, ", ") + "standard deviation";
        if (this.StandardError)
            aggregatedMetrics = StringUtil.AppendIfNotEmpty(aggregatedMetrics, ", ") + "standard error";
        if (this.Variance)
            aggregatedMetrics = StringUtil.AppendIfNotEmpty(aggregatedMetrics, ", ") + "variance";
        step.Description.AddText("Calculate " + aggregatedMetrics + " in " + ContractsUtil.ColumnName(this.ColumnName) + ".");

        if (this.Percentile)
        {
            var text = "Percentile value: " + this.PercentileThreshold.ToString(DisplayFormat.WithColumnName) + ".";
            // The calculation method appears after a line break in the same paragraph, using the
            // mode's enum description.
            text += "<br/>Percentile calculation method: " + this.PercentileMode.GetEnumDescription() + ".";
            step.AddParagraph(text);
        }

        if (this.StandardDeviation || this.StandardError || this.Variance)
            step.AddParagraph("Statistical function type: " + this.SamplingType.GetEnumDescription() + ".");

        // The group-by heading and its list appear only when GroupColumns is neither null nor
        // empty.
        if (!CollectionUtil.IsListNullOrEmpty(this.GroupColumns))
        {
            step.AddParagraph("Group by the following columns:");
            step.Items.Add(new List(ListType.Unordered, this.GroupColumns.ToColumnNames()));
        }
    }
    #endregion
}
