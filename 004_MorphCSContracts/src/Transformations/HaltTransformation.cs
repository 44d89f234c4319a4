/*
 * Defines a one-input, one-output workflow action that stops the project with an error when its
 * mode's condition holds: the table is empty, the table is not empty, or a user expression is
 * true. Condition is required, and scanned for parameter and field names, only in HaltOnCondition
 * mode. Settings round-trip through XML attributes. The description and documentation word the
 * chosen mode, and the documentation also quotes any error message and shows the condition
 * expression.
 */
using System.Xml.Linq;

using Morph.CSContracts.Attributes;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;
using Morph.FSContracts;

namespace Morph.CSContracts.Transformations
{
  [HelpTopic("halt")]
  [ActionCategory("Workflow", "Internal")]
  [MiniHelp("Stop executing project with an error if condition is true.")]
  [DisplayName("Halt on condition")]
  public class HaltTransformation : ActionBase
  {
    public HaltTransformation()
      : base(1, 1)
    {
    }

    HaltMode m_mode;
    public HaltMode Mode
    {
      get => m_mode;
      set => m_mode = value;
    }

    string m_condition = string.Empty;
    public string Condition
    {
      get => m_condition;
      set => m_condition = value;
    }

    /// <summary>
    /// Stored as the HaltIfEmpty attribute and defaults to true. In documentation for
    /// HaltOnCondition it chooses between the "(if it is true)" and "(if it is false)" wording.
    /// </summary>
    bool m_haltIfEmpty = true;
    public bool HaltIfTableIsEmpty
    {
      get => m_haltIfEmpty;
      set => m_haltIfEmpty = value;
    }

    string m_errorMessage = string.Empty;
    public string ErrorMessage
    {
      get => m_errorMessage;
      set => m_errorMessage = value;
    }

    protected override void ValidatePropertiesOverride(Project proj, ErrorCollection res)
    {
      if (Mode == HaltMode.HaltOnCondition)
        ValidationUtil.ValidateRequiredStringProperty(res, Condition, "Condition");
    }

    public override string Description
    { get {
        if (ArePropertiesValid)
        {
          string desc = "Halt project";
          // A mode matching none of these cases leaves the bare text "Halt project".
          switch (Mode)
          {
            case HaltMode.HaltIfTableIsEmpty:
              desc += " if table is empty"; break;
            case HaltMode.HaltIfTableIsNotEmpty:
              desc += " if table is not empty"; break;
            case HaltMode.HaltOnCondition:
              desc += " if " + Condition;  break;
          }
          return desc;
        }
        return null;
      } }

    public override void CollectParameterNames()
    {
      // The other modes use no expression, so Condition is ignored there even if it holds text.
      if (Mode == HaltMode.HaltOnCondition)
        CollectParameterNames(Syntax.CollectParamNames(Condition));
    }

    public override void CollectColumnNames()
    {
      if (Mode == HaltMode.HaltOnCondition)
        CollectColumnNames(Syntax.CollectFieldNames(Condition));
    }

    public override void ReadOverride(XElement data)
    {
      Mode = XmlUtil.GetXAttributeEnumValue(data, "Mode", HaltMode.HaltIfTableIsEmpty);
      Condition = XmlUtil.GetXAttributeValue(data, "Condition", true, false);
      // A missing HaltIfEmpty attribute falls back to true, the same as the field's default.
      HaltIfTableIsEmpty = XmlUtil.GetXAttributeBoolValue(data, "HaltIfEmpty", true);
      ErrorMessage = XmlUtil.GetXAttributeValue(data, "ErrorMessage", true, false);
    }

    public override XElement Save(string name)
    {
      var x = base.Save(name);
      // An empty condition or message is not written as an attribute.
      XmlUtil.AddStringAttributeIfNotEmpty(x, "Condition", Condition, false);
      XmlUtil.AddStringAttributeIfNotEmpty(x, "ErrorMessage", ErrorMessage, false);
      x.Add(new XAttribute("Mode", Mode));
      x.Add(new XAttribute("HaltIfEmpty", HaltIfTableIsEmpty));
      return x;
    }

    public override void GenerateDocumentation(Step step, Appendices appendices)
    {
      var desc = "Stop executing project";
      // A blank or whitespace-only message is left out of the text.
      if (!string.IsNullOrWhiteSpace(ErrorMessage))
        desc += " with error message " + StringUtil.InDoubleQuotes(ErrorMessage);
      switch (Mode)
      {
        case HaltMode.HaltIfTableIsEmpty:
          desc += " if the table is empty"; break;
        case HaltMode.HaltIfTableIsNotEmpty:
          desc += " if the table is not empty"; break;
        case HaltMode.HaltOnCondition:
          desc += " on condition";
          desc += HaltIfTableIsEmpty ? " (if it is true)" : " (if it is false)";
          break;
      }
      step.Description.AddText(desc);
      // The condition itself is added after the sentence, in its own paragraph as an expression.
      if (Mode == HaltMode.HaltOnCondition)
        step.Items.Add(new Paragraph(new ExpressionText(Condition)));
    }
  }
}
