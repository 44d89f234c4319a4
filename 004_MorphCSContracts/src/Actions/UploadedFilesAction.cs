/*
 * Defines a workflow action that only produces the list of files uploaded through a web form
 * trigger and has no settings of its own, so its constructor, fixed description, clone and
 * one-sentence documentation make up the whole class.
 */
namespace Morph.CSContracts.Actions;

using System;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Capabilities;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Documentation;

/// <summary>
/// This action generates the list of files uploaded with 'Accept files from a web form' trigger.
/// </summary>
[DisplayName("Uploaded Files")]
[HelpTopic("uploadedfiles")]
[MiniHelp("Generate the list of uploaded files.")]
[ActionCategory("Create", "Input")]
[ActionCapability(ActionCapability.ListUploadedFiles)]
[System(KnownSystem.TordaNixServer)]
public class UploadedFilesAction : ActionBase
{
    /// <summary>
    /// Constructor
    /// </summary>
    public UploadedFilesAction() : base(0, 1)
    {
        // A new instance starts flagged as edited; the class declares no fields that a user would
        // have to fill in first.
        IsEdited = true;
    }

    /// <inheritdoc />
    public override String Description
    {
        get
        {
            return "Generate list of uploaded files";
        }
    }

    /// <inheritdoc />
    public override ActionBase Clone()
    {
        // With no fields of its own, the base generic clone is the entire copy.
        return Clone<UploadedFilesAction>();
    }

    /// <inheritdoc />
    public override void GenerateDocumentation(Step step, Appendices appendices, DataConnectorCollection sharedDataConnectors)
    {
        step.Description.AddText("This action generates list of files uploaded through 'Accept Files from a Web Form' trigger.");
    }
}
