/*
 * Wraps a RuleCollection, in which each rule pairs an If expression with a Then value, and passes
 * name collection, validation, XML storage and cloning on to it. Documentation shows the rules as
 * a two-column table with a header row and one row per rule.
 */
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Actions.Verify;

/// <summary>
/// Menu: Rules
/// </summary>
[ActionCapability(ActionCapability.VerifyData)]
[HelpTopic("verify-rules")]
public class RulesVerification : VerificationBase
{
    RuleCollection rules = new();

    public RulesVerification(VerifyAction action)
      : base(action)
    {
    }

    #region Settings

    public RuleCollection Rules { get => rules; set => rules = value; }

    #endregion

    public override void CollectColumnNames(List<string> refColumnNames)
    {
        Rules.CollectColumnNames(refColumnNames);
    }

    public override void CollectParameterNames(List<string> refParameterNames)
    {
        Rules.CollectParameterNames(refParameterNames);
    }

    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
        // The parameter collection is not passed on; the rules are validated under the name
        // "Rules".
        Rules.ValidateProperties(res, "Rules");
    }

    public override void Read(XElement data)
    {
        // The rules sit in a child element with the fixed name "Rules", the same name Save writes.
        Rules.Read(data.Element("Rules"));
    }

    public override XElement Save(string name)
    {
        return new XElement(name,
          Rules.Save("Rules")
        );
    }

    public override void GenerateDocumentation(Step step)
    {
        step.AddParagraph("for_all_if_conditions_are_fulfilled");

        Documentation.Table table = new(2);
        table.AddRow("If_condition", "Verification");

        foreach (var rule in Rules)
        {
            // The Then side is flagged as constant only when its type is Constant, and the If side
            // never is.
            table.AddRow(new Paragraph(new ExpressionText(rule.If, false)), new Paragraph(new ExpressionText(rule.Then.Value, rule.Then.Type == TypifiedExpressionType.Constant)));
        }

        step.Items.Add(table);
    }

    public override VerificationBase Clone(VerifyAction action)
    {
        RulesVerification result = new(action);
        // The collection is cloned without an owner, unlike the condition objects in the other
        // verifications.
        result.Rules = Rules.Clone();
        return result;
    }
}
