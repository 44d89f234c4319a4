/*
 * Describes a Power BI command that refreshes a dataflow, named by a workspace name and a dataflow
 * name, with a choice of refresh notification. Both names are TypifiedText values, and every
 * overridden PowerBiCommandBase member hands them the same job in the same order, workspace first
 * and dataflow second. Column and parameter collection, validation, description, documentation,
 * XML persistence and cloning all go through them. Read and Save share the same element and
 * attribute keys, so a change to one must be made in the other.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.Documentation;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Commands;

[HelpTopic("powerbicommand-refreshdataflow")]
[ActionCapability(ActionCapability.RefreshDataflow)]
public class PowerBiCommandRefreshDataflow : PowerBiCommandBase
{
    /// <summary>
    /// Holds the enum's default value until a setter or Read assigns it. Read uses MailOnFailure
    /// when the attribute is absent.
    /// </summary>
    private PowerBiDataflowRefreshNotifyOption refreshNotifyOption;

    /// <summary>
    /// Both names start as Text-typed instances, so a freshly built command can collect, validate
    /// and describe without Read having run first.
    /// </summary>
    private TypifiedText workspaceName = new TypifiedText(TypifiedTextType.Text);

    private TypifiedText dataflowName = new TypifiedText(TypifiedTextType.Text);

    public TypifiedText WorkspaceName
    {
        get
        {
            return workspaceName;
        }
        set
        {
            workspaceName = value;
        }
    }

    public TypifiedText DataflowName
    {
        get
        {
            return dataflowName;
        }
        set
        {
            dataflowName = value;
        }
    }

    public PowerBiDataflowRefreshNotifyOption RefreshNotifyOption
    {
        get
        {
            return refreshNotifyOption;
        }
        set
        {
            refreshNotifyOption = value;
        }
    }

    public PowerBiCommandRefreshDataflow(PowerBiCommandAction action)
        : base(action)
    {
    }

    public override void CollectColumnNames(List<string> refColumnNames)
    {
        WorkspaceName.CollectColumnNames(refColumnNames);
        DataflowName.CollectColumnNames(refColumnNames);
    }

    public override void CollectParameterNames(List<string> refParameterNames)
    {
        WorkspaceName.CollectParameterNames(refParameterNames);
        DataflowName.CollectParameterNames(refParameterNames);
    }

    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
        // Both names are validated as required. Each call gets its own fixed text, plus the
        // parameter collection and the base class's FirstInput.
        WorkspaceName.ValidateProperties(res, ProtectedStrings.Get(14787818), isRequired: true, parameters, FirstInput);
        DataflowName.ValidateProperties(res, ProtectedStrings.Get(14737754), isRequired: true, parameters, FirstInput);
    }

    public override string GetDescription()
    {
        // Only the dataflow name appears in the short description. It uses the same ToString
        // arguments as the first sentence of the documentation, so the two texts stay alike.
        return ProtectedStrings.Get(14737833) + DataflowName.ToString(ProtectedStrings.Get(14762404), ProtectedStrings.Get(14764031), false, string.Empty);
    }

    public override void GenerateDocumentation(Step step)
    {
        // The sentence is built from a prefix, the dataflow name, a connector, the workspace name
        // and a trailing text, in that order.
        Paragraph paragraph = new Paragraph(ProtectedStrings.Get(14737833) + DataflowName.ToString(ProtectedStrings.Get(14762404), ProtectedStrings.Get(14764031), false, string.Empty) + ProtectedStrings.Get(14737793) + WorkspaceName.ToString(ProtectedStrings.Get(14762404), ProtectedStrings.Get(14764031), false, string.Empty) + ProtectedStrings.Get(14763319));
        // Only NoNotification and MailOnFailure add text. Any other value leaves the paragraph as
        // built above.
        switch (RefreshNotifyOption)
        {
            case PowerBiDataflowRefreshNotifyOption.NoNotification:
                paragraph.AddText(ProtectedStrings.Get(14737889));
                break;
            case PowerBiDataflowRefreshNotifyOption.MailOnFailure:
                paragraph.AddText(ProtectedStrings.Get(14737910));
                break;
        }
        step.AddParagraph(paragraph);
    }

    public override void Read(XElement data)
    {
        WorkspaceName.Read(data.Element(ProtectedStrings.Get(14737633)));
        DataflowName.Read(data.Element(ProtectedStrings.Get(14737876)));
        // If the attribute is missing, the option becomes MailOnFailure rather than the enum's
        // default.
        RefreshNotifyOption = XmlUtil.GetXAttributeEnumValue(data, ProtectedStrings.Get(14737959), PowerBiDataflowRefreshNotifyOption.MailOnFailure);
    }

    public override XElement Save(string name)
    {
        // The two names become child elements and the option becomes an attribute of the element
        // named by the caller.
        return new XElement(name, WorkspaceName.Save(ProtectedStrings.Get(14737633)), DataflowName.Save(ProtectedStrings.Get(14737876)), XmlUtil.CreateAttribute(ProtectedStrings.Get(14737959), RefreshNotifyOption));
    }

    public override PowerBiCommandBase Clone(PowerBiCommandAction action)
    {
        // The names are cloned rather than shared, so edits to the copy leave this command
        // untouched. The copy belongs to the action passed in, not to this command's action.
        return new PowerBiCommandRefreshDataflow(action)
        {
            WorkspaceName = WorkspaceName.Clone(),
            DataflowName = DataflowName.Clone(),
            RefreshNotifyOption = RefreshNotifyOption
        };
    }
}
