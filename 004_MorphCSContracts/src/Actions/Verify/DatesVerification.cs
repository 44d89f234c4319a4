/*
 * Holds the settings of a date check in a verify action and carries them through column and
 * parameter name collection, validation, XML storage, generated documentation and cloning. Each
 * method visits the same six condition objects in the same order. The Format text joins in only
 * while DateKind is FormattedText, so a Format set under another kind is not validated, saved or
 * reloaded. The two allow flags are used only by Read, Save, documentation and Clone. Every
 * condition is built with this instance as owner, and Clone rebuilds them with the copy as owner.
 */
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions.Verify;

/// <summary>
/// Menu: Dates
/// </summary>
[ActionCapability(ActionCapability.VerifyData)]
[HelpTopic("verify-dates")]
public class DatesVerification : VerificationBase
{
    /// <summary>
    /// Chooses between plain date values (Number) and text read through Format; every use of Format
    /// below checks it first.
    /// </summary>
    VerificationDateKind dateKind;
    /// <summary>
    /// Starts as a Text-typed value, and Read leaves it that way when the stored kind is not
    /// FormattedText.
    /// </summary>
    TypifiedText format = new TypifiedText(TypifiedTextType.Text);

    VerificationCondition onlyDates;
    VerificationConditionDate later;
    VerificationConditionDate earlier;
    VerificationConditionEnum<VerificationContains> timePart;
    VerificationConditionPeriod periodLater;
    VerificationConditionPeriod periodEarlier;
    /// <summary>
    /// Unlike the conditions, the two flags are plain booleans that name collection and validation
    /// never look at.
    /// </summary>
    bool allowEmptyValues;
    bool allowErrorValues;

    public DatesVerification(VerifyAction action)
      : base(action)
    {
        OnlyDates = new VerificationCondition(this, "only_dates");
        Later = new VerificationConditionDate(this, nameof(Later));
        Earlier = new VerificationConditionDate(this, nameof(Earlier));
        // Gets an empty first label, and its CustomOptions hold two text keys for the time-part
        // choice.
        TimePart = new VerificationConditionEnum<VerificationContains>(this, string.Empty, "time_part")
        {
            CustomOptions = ["value_contains_time", "value_does_not_contain_time"]
        };
        // The period conditions take the labels "Later" and "Earlier" rather than their own
        // property names, plus a text key for the period wording.
        PeriodLater = new VerificationConditionPeriod(this, nameof(Later), "dates_are_more_than_specified_period");
        PeriodEarlier = new VerificationConditionPeriod(this, nameof(Earlier), "dates_are_less_than_specified_period");
    }

    #region Settings

    public VerificationDateKind DateKind { get => dateKind; set => dateKind = value; }
    public TypifiedText Format { get => format; set => format = value; }

    public VerificationCondition OnlyDates { get => onlyDates; set => onlyDates = value; }
    public VerificationConditionDate Later { get => later; set => later = value; }
    public VerificationConditionDate Earlier { get => earlier; set => earlier = value; }
    public VerificationConditionEnum<VerificationContains> TimePart { get => timePart; set => timePart = value; }
    public VerificationConditionPeriod PeriodLater { get => periodLater; set => periodLater = value; }
    public VerificationConditionPeriod PeriodEarlier { get => periodEarlier; set => periodEarlier = value; }
    public bool AllowEmptyValues { get => allowEmptyValues; set => allowEmptyValues = value; }
    public bool AllowErrorValues { get => allowErrorValues; set => allowErrorValues = value; }

    #endregion

    /// <summary>
    /// Appends to the caller's list the columns used by Format (only for FormattedText) and then by
    /// each condition, in the same order as Read and Save.
    /// </summary>
    public override void CollectColumnNames(List<string> refColumnNames)
    {
        if (DateKind == VerificationDateKind.FormattedText)
        {
            Format.CollectColumnNames(refColumnNames);
        }
        OnlyDates.CollectColumnNames(refColumnNames);
        Later.CollectColumnNames(refColumnNames);
        Earlier.CollectColumnNames(refColumnNames);
        TimePart.CollectColumnNames(refColumnNames);
        PeriodLater.CollectColumnNames(refColumnNames);
        PeriodEarlier.CollectColumnNames(refColumnNames);
    }

    public override void CollectParameterNames(List<string> refParameterNames)
    {
        if (DateKind == VerificationDateKind.FormattedText)
        {
            Format.CollectParameterNames(refParameterNames);
        }
        OnlyDates.CollectParameterNames(refParameterNames);
        Later.CollectParameterNames(refParameterNames);
        Earlier.CollectParameterNames(refParameterNames);
        TimePart.CollectParameterNames(refParameterNames);
        PeriodLater.CollectParameterNames(refParameterNames);
        PeriodEarlier.CollectParameterNames(refParameterNames);
    }

    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
        if (DateKind == VerificationDateKind.FormattedText)
        {
            // Format is marked required here and is checked against the action's first input.
            Format.ValidateProperties(res, "Format", isRequired: true, parameters, Action.FirstInput);
        }
        OnlyDates.ValidateProperties(res, parameters);
        Later.ValidateProperties(res, parameters);
        Earlier.ValidateProperties(res, parameters);
        TimePart.ValidateProperties(res, parameters);
        PeriodLater.ValidateProperties(res, parameters);
        PeriodEarlier.ValidateProperties(res, parameters);
    }

    public override void Read(XElement data)
    {
        // DateKind is read first, with Number passed as the default, because the kind decides
        // whether a Format element is read at all.
        DateKind = data.GetXAttributeEnumValue(nameof(DateKind), VerificationDateKind.Number);
        if (DateKind == VerificationDateKind.FormattedText)
        {
            Format.Read(data.Element(nameof(Format)));
        }
        OnlyDates.Read(data.Element(nameof(OnlyDates)));
        Later.Read(data.Element(nameof(Later)));
        Earlier.Read(data.Element(nameof(Earlier)));
        TimePart.Read(data.Element(nameof(TimePart)));
        PeriodLater.Read(data.Element(nameof(PeriodLater)));
        PeriodEarlier.Read(data.Element(nameof(PeriodEarlier)));
        // Both flags are read with false passed to the helper as the default.
        AllowEmptyValues = data.GetXAttributeBoolValue(nameof(AllowEmptyValues), false);
        AllowErrorValues = data.GetXAttributeBoolValue(nameof(AllowErrorValues), false);
    }

    public override XElement Save(string name)
    {
        XElement result = new(name);
        // The kind is written before anything else, so Read can consult it before it looks for
        // Format.
        result.Add(XmlUtil.CreateAttribute(nameof(DateKind), DateKind));
        // Format is written only for FormattedText, so saving under Number and reloading leaves
        // Format at its initial Text value.
        if (DateKind == VerificationDateKind.FormattedText)
        {
            result.Add(Format.Save(nameof(Format)));
        }
        // Each condition's element is named after its property, which matches the names Read looks
        // up.
        result.Add(OnlyDates.Save(nameof(OnlyDates)), Later.Save(nameof(Later)), Earlier.Save(nameof(Earlier)), TimePart.Save(nameof(TimePart)), PeriodLater.Save(nameof(PeriodLater)), PeriodEarlier.Save(nameof(PeriodEarlier)),
          XmlUtil.CreateAttribute(nameof(AllowEmptyValues), AllowEmptyValues), XmlUtil.CreateAttribute(nameof(AllowErrorValues), AllowErrorValues));
        return result;
    }

    public override void GenerateDocumentation(Step step)
    {
        Paragraph para = step.AddParagraph("DatesVerification");
        // The Number kind gets one fixed text key, and any other kind describes the Format
        // instead.
        if (DateKind == VerificationDateKind.Number)
        {
            para.AddText("contents_are_formatted_dates");
        }
        else
        {
            // Stays empty when Format.Type matches none of the three cases below.
            string format = string.Empty;
            if (Format.Type == TypifiedTextType.Text)
            {
                // Only the Text type passes "parameterNameOpen" as the first argument to ToString.
                format = Format.ToString("parameterNameOpen", "PreviewValueInColumn", false, string.Empty);
            }
            else if (Format.Type == TypifiedTextType.Parameter)
            {
                // A parameter-typed format gets a "FormatFromParameter: " prefix in front of its
                // text.
                format = "FormatFromParameter: " + Format.ToString(string.Empty, "PreviewValueInColumn", false, string.Empty);
            }
            else if (Format.Type == TypifiedTextType.FirstValue)
            {
                format = Format.ToString(string.Empty, "PreviewValueInColumn", false, string.Empty);
            }
            para.AddText("formatted_dates_correspond_with_format: " + format + "custom_date_format_example");
        }

        // Every condition item goes into one unordered list, which is added to the step after this
        // paragraph.
        step.AddParagraph("for_all_date_values");

        List list = new(ListType.Unordered);
        step.Items.Add(list);
        OnlyDates.GenerateDocumentation(list, ["only_dates"]);
        Later.GenerateDocumentation(list, ["are_later_than_date"]);
        Earlier.GenerateDocumentation(list, ["are_earlier_than_date"]);
        TimePart.GenerateDocumentation(list, string.Empty, "have_time");
        // The period items pass two text keys: the same direction key as Later or Earlier, plus
        // the period key.
        PeriodLater.GenerateDocumentation(list, ["are_later_than_date", "dates_are_more_than_specified_period"]);
        PeriodEarlier.GenerateDocumentation(list, ["are_earlier_than_date", "dates_are_less_than_specified_period"]);

        // A base-class helper appends the allow-empty and allow-error notes after the list.
        AddAllowEmptyAndErrorValuesToDocumentation(step, AllowEmptyValues, AllowErrorValues);
    }

    public override VerificationBase Clone(VerifyAction action)
    {
        // The constructor creates fresh conditions owned by the copy, and the assignments below
        // replace them.
        DatesVerification result = new(action);
        result.DateKind = DateKind;
        // Format is cloned without an owner. The conditions are cloned with result as owner, so
        // they refer to the copy and not to this instance.
        result.Format = Format.Clone();
        result.OnlyDates = OnlyDates.Clone(result);
        result.Later = Later.Clone(result);
        result.Earlier = Earlier.Clone(result);
        result.TimePart = TimePart.Clone(result);
        result.PeriodLater = PeriodLater.Clone(result);
        result.PeriodEarlier = PeriodEarlier.Clone(result);
        result.AllowEmptyValues = AllowEmptyValues;
        result.AllowErrorValues = AllowErrorValues;
        return result;
    }
}
