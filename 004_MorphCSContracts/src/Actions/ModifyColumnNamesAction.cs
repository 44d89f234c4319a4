/*
 * Configures and persists a transform step that renames the columns of its input by adding a
 * prefix, a suffix or both, optionally skipping a list of excluded column names. The Mode decides
 * whether the exclusion list matters, and the two Add flags gate each use of the Prefix and Suffix
 * texts: validation, parameter collection, reading, saving, the description and the documentation.
 * Settings round-trip through XML attributes plus child elements, and Clone copies them into a new
 * action.
 */
using System.Xml.Linq;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Actions;

[DisplayName("Modify column names")]
[HelpTopic("modifycolumnnames")]
[MiniHelp("Add prefixes or suffixes to column names.")]
[ActionCategory("Transform", new[] { "Basic" })]
[ActionCapability(ActionCapability.RenameColumns)]
public class ModifyColumnNamesAction : ActionBase
{
    // Only ModifyAllExceptSelected gives the exclusion list a meaning; ModifyAll skips its
    // existence check and its mention in the description.
    private ModifyColumnNamesMode m_mode;
    // Both texts start as text-typed instances so they exist before Read or a setter replaces
    // them; each is consulted only while its Add flag is true.
    private TypifiedText m_prefix = new TypifiedText(TypifiedTextType.Text);
    private bool m_addPrefix;
    private TypifiedText m_suffix = new TypifiedText(TypifiedTextType.Text);
    private bool m_addSuffix;
    private StringCollection m_excludedColumnNames = new StringCollection();

    public ModifyColumnNamesAction() : base(1, 1) { }
    public ModifyColumnNamesAction(ModifyColumnNamesMode mode) : this() { Mode = mode; }

    public ModifyColumnNamesMode Mode
    {
        get {return m_mode;}
        set {m_mode = value;}
    }

    public bool AddPrefix
    {
        get {return m_addPrefix;}
        set {m_addPrefix = value;}
    }

    public TypifiedText Prefix
    {
        get {return m_prefix;}
        set {m_prefix = value;}
    }

    public bool AddSuffix
    {
        get {return m_addSuffix;}
        set {m_addSuffix = value;}
    }

    public TypifiedText Suffix
    {
        get {return m_suffix;}
        set {m_suffix = value;}
    }

    public StringCollection ExcludedColumnNames
    {
        get {return m_excludedColumnNames;}
        set {m_excludedColumnNames = value;}
    }

    // At least one of prefix or suffix is required, and only enabled texts are validated, so a
    // disabled text may hold invalid content without producing an error.
    protected override void ValidatePropertiesOverride(ErrorCollection res)
    {
        if (AddPrefix == false && AddSuffix == false)
        {
            res.Add("The action must add a prefix or suffix to the column names (or both).");
        }

        if (AddPrefix)
        {
            Prefix.ValidateProperties(res, "Prefix", true, Module.Parameters);
        }

        if (AddSuffix)
        {
            Suffix.ValidateProperties(res, "Suffix", true, Module.Parameters);
        }

        // The existence check needs the first input's dataset, so it waits until that input has
        // been calculated.
        if (Mode != ModifyColumnNamesMode.ModifyAll && IsFirstInputCalculated)
        {
            // ensure that the excluded columns exist in the input dataset
            ValidationUtil.ValidateColumnsExistence(res, FirstInput.Dataset, ExcludedColumnNames);
        }
    }

    // Null until the input is calculated and the properties are valid. With
    // ModifyAllExceptSelected, two excluded columns and both flags set, the result reads "Modify
    // all column names except 2 selected by adding prefix P and by adding suffix S.", where P and
    // S come from GetTextValue.
    public override string? Description
    {
        get
        {
            if (IsFirstInputCalculated && ArePropertiesValid)
            {
                string desc = string.Empty;

                if (Mode == ModifyColumnNamesMode.ModifyAll)
                {
                    desc += "Modify all column names";
                }
                else if (Mode == ModifyColumnNamesMode.ModifyAllExceptSelected)
                {
                    desc += $"Modify all column names except {ExcludedColumnNames.Count} selected";
                }

                if (AddPrefix)
                {
                    desc += " by adding prefix " + Prefix.GetTextValue(this);
                }
                if (AddSuffix && AddPrefix)
                {
                    desc += " and";
                }
                if (AddSuffix)
                {
                    desc += " by adding suffix " + Suffix.GetTextValue(this);
                }

                desc += ".";

                return desc;
            }
            return null;
        }
    }

    public override void CollectColumnNames()
    {
        CollectColumnNames(ExcludedColumnNames);
    }

    public override void CollectParameterNames()
    {
        if (AddPrefix)
            Prefix.CollectParameterNames(RefParameterNames);
        if (AddSuffix)
            Suffix.CollectParameterNames(RefParameterNames);
    }

    public override void ReadOverride(XElement data)
    {
        // Missing attributes fall back to ModifyAll and to both flags being false.
        Mode = XmlUtil.GetXAttributeEnumValue<ModifyColumnNamesMode>(data, "mode", ModifyColumnNamesMode.ModifyAll);

        ExcludedColumnNames.Read(data.Element("ExcludedColumnNames"));

        AddPrefix = XmlUtil.GetXAttributeBoolValue(data, "add-prefix", false);
        AddSuffix = XmlUtil.GetXAttributeBoolValue(data, "add-suffix", false);

        // A text is read only when its flag is set, so a disabled prefix or suffix keeps the value
        // the instance already held.
        if (AddPrefix)
        {
            Prefix.Read(data.Element("Prefix"));
        }

        if (AddSuffix)
        {
            Suffix.Read(data.Element("Suffix"));
        }
    }

    public override XElement Save(string name)
    {
        XElement res = base.Save(name);
        res.Add(XmlUtil.CreateAttribute("mode", Mode),
            ExcludedColumnNames.Save("ExcludedColumnNames"),
            XmlUtil.CreateAttribute("add-prefix", AddPrefix),
            XmlUtil.CreateAttribute("add-suffix", AddSuffix));
        // Disabled texts are not written, so their content does not survive a save and reload.
        if (AddPrefix)
        {
            res.Add(Prefix.Save("Prefix"));
        }
        if (AddSuffix)
        {
            res.Add(Suffix.Save("Suffix"));
        }
        return res;
    }

    // The exclusion list and both texts are assigned from their own Clone calls instead of the
    // source's references.
    public override ActionBase Clone()
    {
        ModifyColumnNamesAction res = base.Clone<ModifyColumnNamesAction>();
        res.Mode = Mode;
        res.ExcludedColumnNames = ExcludedColumnNames.Clone();
        res.AddPrefix = AddPrefix;
        res.AddSuffix = AddSuffix;
        res.Prefix = Prefix.Clone();
        res.Suffix = Suffix.Clone();
        return res;
    }

    // The lead sentence speaks of all columns in every mode; the excluded names follow as an
    // unordered list only in ModifyAllExceptSelected mode. Texts are rendered with ToString here
    // rather than resolved through GetTextValue as in Description.
    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
    {
        step.Description.AddText("All column names in the selected dataset are modified in the following way: ");
        if (AddPrefix)
        {
            step.Description.AddText(" by adding prefix " + Prefix.ToString("string literal", string.Empty, false, string.Empty));
        }
        if (AddSuffix && AddPrefix)
        {
            step.Description.AddText(" and");
        }
        if (AddSuffix)
        {
            step.Description.AddText(" by adding suffix " + Suffix.ToString("string literal", string.Empty, false, string.Empty));
        }
        step.Description.AddText(".");

        if (Mode == ModifyColumnNamesMode.ModifyAllExceptSelected)
        {
            step.Description.AddText($"The following {ExcludedColumnNames.Count} column names are excluded:");
            step.Items.Add(new List(ListType.Unordered, ExcludedColumnNames.ToColumnNames()));
        }
    }
}
