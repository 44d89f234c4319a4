/*
 * Free-text condition whose whole content is one string, saved as a Value attribute. Parameter
 * names are extracted from that text, and validation only checks that it is not blank. Display and
 * documentation text put "Custom:" before it, or "Not:" when negated.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;

using Morph.DataServices;

using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Conditions;

public class ConditionCustom : ConditionBase
{
    /// <summary>
    /// Starts empty, so a new instance fails Validate until text is assigned.
    /// </summary>
    private string valueField = string.Empty;

    public ConditionCustom ()
    {
    }

    public string Value
    {
        get
        {
            return this.valueField;
        }
        set
        {
            this.valueField = value;
        }
    }

    public override void Read (XElement data)
    {
        this.Value = data.GetXAttributeValue("Value", true, false);
    }

    public override XElement Save (string name)
    {
        XElement e = base.Save(name);
        e.Add (XmlUtil.CreateAttribute("Value", this.Value));
        return e;
    }

    public override void CollectParameterNames (List<string> names)
    {
        // Names that ParameterTextTemplate finds in the text are appended as found; nothing here
        // removes duplicates already in the list.
        names.AddRange(ParameterTextTemplate.CollectParamNamesFromText(this.Value));
    }

    public override void Validate (ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset)
    {
        // Whitespace-only text counts as missing. Nothing else about the text is checked.
        if (string.IsNullOrWhiteSpace(Value))
        {
            res.AddError (new MissingPropertyValueError(string.Empty, DisplayName));
        }
    }

    public override string DisplayName
    {
        get
        {
            return "Custom: " + this.Value;
        }
    }

    public override ConditionBase Clone ()
    {
        return Clone<ConditionCustom>();
    }

    public T Clone <T> () where T: ConditionCustom, new()
    {
        // Generic so a subclass can clone into its own type. Only Value is copied, not the column.
        T c = new T();
        c.Value = this.Value;
        return c;
    }

    public override bool Equals (ConditionBase other)
    {
        var o = other as ConditionCustom;
        if (o == null)
            return false;
        // Compares the text with ordinal string equality.
        return this.Value == o.Value;
    }

    public override void GenerateDocumentation (StringBuilder sb, bool isNegated)
    {
        if (isNegated)
            sb.Append("Not: ");
        else
            sb.Append("Custom: ");

        sb.Append(Value);
    }
}
