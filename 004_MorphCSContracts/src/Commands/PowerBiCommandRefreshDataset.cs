/*
 * Describes a Power BI command that refreshes a dataset, chosen by a PowerBiWorkspaceDefinition
 * and a dataset name, with one of three notification options. Each overridden PowerBiCommandBase
 * member delegates first to the workspace definition and then to the dataset name. The members
 * cover column and parameter collection, validation, description, documentation, XML persistence
 * and cloning. Read and Save share the same keys. Unlike the dataflow command, the workspace is a
 * whole definition with its own validation and documentation, not a plain name.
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

[HelpTopic("powerbicommand-refreshdataset")]
[ActionCapability(ActionCapability.RefreshDataset)]
public class PowerBiCommandRefreshDataset : PowerBiCommandBase
{
    /// <summary>
    /// Holds the enum's default value until a setter or Read assigns it. Read uses MailOnCompletion
    /// when the attribute is absent.
    /// </summary>
    private PowerBiDatasetRefreshNotifyOption refreshNotifyOption;

    /// <summary>
    /// Both parts start as fresh instances, so collection, validation and documentation work on a
    /// new command before Read.
    /// </summary>
    private PowerBiWorkspaceDefinition workspaceDefinition = new PowerBiWorkspaceDefinition();

    private TypifiedText datasetName = new TypifiedText(TypifiedTextType.Text);

    public PowerBiWorkspaceDefinition WorkspaceDefinition
    {
        get
        {
            return workspaceDefinition;
        }
        set
        {
            workspaceDefinition = value;
        }
    }

    public TypifiedText DatasetName
    {
        get
        {
            return datasetName;
        }
        set
        {
            datasetName = value;
        }
    }

    public PowerBiDatasetRefreshNotifyOption RefreshNotifyOption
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

    public PowerBiCommandRefreshDataset(PowerBiCommandAction action)
        : base(action)
    {
    }

    public override void CollectColumnNames(List<string> refColumnNames)
    {
        WorkspaceDefinition.CollectColumnNames(refColumnNames);
        DatasetName.CollectColumnNames(refColumnNames);
    }

    public override void CollectParameterNames(List<string> refParameterNames)
    {
        WorkspaceDefinition.CollectParameterNames(refParameterNames);
        DatasetName.CollectParameterNames(refParameterNames);
    }

    public override void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
        // The workspace definition runs its own validation, with no label and no required flag.
        // The dataset name is validated as required.
        WorkspaceDefinition.ValidateProperties(res, parameters, FirstInput);
        DatasetName.ValidateProperties(res, ProtectedStrings.Get(14756140), isRequired: true, parameters, FirstInput);
    }

    public override string GetDescription()
    {
        // Only the dataset name appears in the short description. The workspace is described only
        // in the generated documentation.
        return ProtectedStrings.Get(14737921) + DatasetName.ToString(ProtectedStrings.Get(14762404), ProtectedStrings.Get(14764031), false, string.Empty);
    }

    public override void GenerateDocumentation(Step step)
    {
        // The prefix matches GetDescription. A different trailing text follows the dataset name,
        // since no workspace name is joined in.
        Paragraph paragraph = new Paragraph(ProtectedStrings.Get(14737921) + DatasetName.ToString(ProtectedStrings.Get(14762404), ProtectedStrings.Get(14764031), false, string.Empty) + ProtectedStrings.Get(14755905));
        // The three named options each add their own text. Any other value adds nothing.
        switch (RefreshNotifyOption)
        {
            case PowerBiDatasetRefreshNotifyOption.NoNotification:
                paragraph.AddText(ProtectedStrings.Get(14737889));
                break;
            case PowerBiDatasetRefreshNotifyOption.MailOnFailure:
                paragraph.AddText(ProtectedStrings.Get(14737910));
                break;
            case PowerBiDatasetRefreshNotifyOption.MailOnCompletion:
                paragraph.AddText(ProtectedStrings.Get(14737944));
                break;
        }
        step.AddParagraph(paragraph);
        // The workspace definition writes its own documentation after the paragraph is added, so
        // it comes after the dataset sentence in the step.
        WorkspaceDefinition.GenerateDocumentation(step);
    }

    public override void Read(XElement data)
    {
        WorkspaceDefinition.Read(data.Element(ProtectedStrings.Get(14756216)));
        DatasetName.Read(data.Element(ProtectedStrings.Get(14756178)));
        // A missing attribute gives MailOnCompletion, the dataset command's default, which differs
        // from the dataflow command's MailOnFailure.
        RefreshNotifyOption = XmlUtil.GetXAttributeEnumValue(data, ProtectedStrings.Get(14737959), PowerBiDatasetRefreshNotifyOption.MailOnCompletion);
    }

    public override XElement Save(string name)
    {
        // The workspace definition and the dataset name are saved as child elements under the keys
        // Read looks for. The option is saved as an attribute.
        return new XElement(name, WorkspaceDefinition.Save(ProtectedStrings.Get(14756216)), DatasetName.Save(ProtectedStrings.Get(14756178)), XmlUtil.CreateAttribute(ProtectedStrings.Get(14737959), RefreshNotifyOption));
    }

    public override PowerBiCommandBase Clone(PowerBiCommandAction action)
    {
        // Both parts are cloned, not shared, and the copy is bound to the action passed in.
        return new PowerBiCommandRefreshDataset(action)
        {
            WorkspaceDefinition = WorkspaceDefinition.Clone(),
            DatasetName = DatasetName.Clone(),
            RefreshNotifyOption = RefreshNotifyOption
        };
    }
}
