/*
 * Holds the number checks of a verify action: five condition objects and two flags for allowing
 * empty and error values. Each method visits the conditions in one fixed order, which keeps name
 * collection, validation, XML storage, documentation and cloning aligned. The flags are not part
 * of name collection or validation. Unlike the date check there is no kind switch, so every
 * condition is read and written each time.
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
/// Menu: Numbers
/// </summary>
[ActionCapability(ActionCapability.VerifyData)]
[HelpTopic("verify-numbers")]
public class NumbersVerification : VerificationBase
{
    VerificationCondition onlyNumbers;
    VerificationConditionNumber isNotNumber;
    VerificationConditionEnum<VerificationNumberType> numberType;
    VerificationConditionCompareNumbers isGreater;
    VerificationConditionCompareNumbers isLess;
    bool allowEmptyValues;
    bool allowErrorValues;

    public NumbersVerification(VerifyAction action) : base(action)
    {
        OnlyNumbers = new VerificationCondition(this, "only_numbers");
        // Built with an empty second label and true as its last argument.
        IsNotNumber = new VerificationConditionNumber(this, "The_column", string.Empty, true);
        NumberType = new VerificationConditionEnum<VerificationNumberType>(this, "values_in_the_column", string.Empty);
        // Greater and Less are factory methods that build the two comparison conditions, each with
        // the same label and a true flag.
        IsGreater = VerificationConditionCompareNumbers.Greater(this, "values_in_the_column", true);
        IsLess = VerificationConditionCompareNumbers.Less(this, "values_in_the_column", true);
    }

    #region Settings
    public VerificationCondition OnlyNumbers { get => onlyNumbers; set => onlyNumbers = value; }
    public VerificationConditionNumber IsNotNumber { get => isNotNumber; set => isNotNumber = value; }
    public VerificationConditionEnum<VerificationNumberType> NumberType { get => numberType; set => numberType = value; }
    public VerificationConditionCompareNumbers IsGreater { get => isGreater; set => isGreater = value; }
    public VerificationConditionCompareNumbers IsLess { get => isLess; set => isLess = value; }
    public bool AllowEmptyValues { get => allowEmptyValues; set => allowEmptyValues = value; }
    public bool AllowErrorValues { get => allowErrorValues; set => allowErrorValues = value; }
    #endregion

    /// <summary>
    /// Appends to the caller's list the referenced columns of every condition, in the same order as
    /// Read and Save.
    /// </summary>
    public override void CollectColumnNames(List<string> refColumnNames)
    {
        OnlyNumbers.CollectColumnNames(refColumnNames);
        IsNotNumber.CollectColumnNames(refColumnNames);
        NumberType.CollectColumnNames(refColumnNames);
        IsGreater.CollectColumnNames(refColumnNames);
        IsLess.CollectColumnNames(refColumnNames);
    }

    public override void CollectParameterNames(List<string> refParameterNames)
    {
        OnlyNumbers.CollectParameterNames(refParameterNames);
        IsNotNumber.CollectParameterNames(refParameterNames);
        NumberType.CollectParameterNames(refParameterNames);
        IsGreater.CollectParameterNames(refParameterNames);
        IsLess.CollectParameterNames(refParameterNames);
    }

    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
        OnlyNumbers.ValidateProperties(res, parameters);
        IsNotNumber.ValidateProperties(res, parameters);
        NumberType.ValidateProperties(res, parameters);
        IsGreater.ValidateProperties(res, parameters);
        IsLess.ValidateProperties(res, parameters);
    }

    /// <summary>
    /// Each condition reads the child element named after its property; the flags get false as the
    /// default passed to the helper.
    /// </summary>
    public override void Read(XElement data)
    {
        OnlyNumbers.Read(data.Element(nameof(OnlyNumbers)));
        IsNotNumber.Read(data.Element(nameof(IsNotNumber)));
        NumberType.Read(data.Element(nameof(NumberType)));
        IsGreater.Read(data.Element(nameof(IsGreater)));
        IsLess.Read(data.Element(nameof(IsLess)));
        AllowEmptyValues = data.GetXAttributeBoolValue(nameof(AllowEmptyValues), false);
        AllowErrorValues = data.GetXAttributeBoolValue(nameof(AllowErrorValues), false);
    }

    /// <summary>
    /// Conditions become child elements named after their properties, and the flags go on the same
    /// element.
    /// </summary>
    public override XElement Save(string name)
    {
        return new XElement(name,
          OnlyNumbers.Save(nameof(OnlyNumbers)), IsNotNumber.Save(nameof(IsNotNumber)), NumberType.Save(nameof(NumberType)), IsGreater.Save(nameof(IsGreater)), IsLess.Save(nameof(IsLess)),
          XmlUtil.CreateAttribute(nameof(AllowEmptyValues), AllowEmptyValues),
          XmlUtil.CreateAttribute(nameof(AllowErrorValues), AllowErrorValues)
        );
    }

    /// <summary>
    /// Writes a heading paragraph, then one unordered list of condition items, then the allow notes
    /// from the base-class helper.
    /// </summary>
    public override void GenerateDocumentation(Step step)
    {
        step.AddParagraph("contents_are_numbers");
        List list = new(ListType.Unordered);
        step.Items.Add(list);

        OnlyNumbers.GenerateDocumentation(list, ["only_numbers"]);
        IsNotNumber.GenerateDocumentation(list, ["is_not_a_number"]);
        // NumberType, IsGreater and IsLess use the single-string overload, and the other two use a
        // label list.
        NumberType.GenerateDocumentation(list, "values_are_integers");
        IsGreater.GenerateDocumentation(list, "values_in_the_column");
        IsLess.GenerateDocumentation(list, "values_in_the_column");
        AddAllowEmptyAndErrorValuesToDocumentation(step, AllowEmptyValues, AllowErrorValues);
    }

    public override VerificationBase Clone(VerifyAction action)
    {
        // Conditions are cloned with result as owner, and the two flags are copied as values.
        NumbersVerification result = new(action);
        result.OnlyNumbers = OnlyNumbers.Clone(result);
        result.IsNotNumber = IsNotNumber.Clone(result);
        result.NumberType = NumberType.Clone(result);
        result.IsGreater = IsGreater.Clone(result);
        result.IsLess = IsLess.Clone(result);
        result.AllowEmptyValues = AllowEmptyValues;
        result.AllowErrorValues = AllowErrorValues;
        return result;
    }
}
