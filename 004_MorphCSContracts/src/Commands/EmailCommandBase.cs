/*
 * Abstract base for email commands. It ties a command to its EmailCommandAction and gives
 * do-nothing defaults for validation, name collection and XML reading, so a subclass overrides
 * only what it uses. Save and Clone return null unless a subclass overrides them.
 */
using System.Xml.Linq;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.DataConnectors;
using System.Collections.Generic;
using Morph.CSContracts.Documentation;

namespace Morph.CSContracts.Commands;

public abstract class EmailCommandBase : IActionCommand
{
    public abstract string GetDescription(DataConnectorDefinition dataConnectorDefinition, string operation = "");
    public abstract void GenerateDocumentation(Step step, string operation = "");

    #region Constructors and Initialization

    /// <summary>
    /// The parameterless constructor leaves Action null, so code that builds a command this way has
    /// to set Action afterwards.
    /// </summary>
    public EmailCommandBase()
    {
    }

    public EmailCommandBase(EmailCommandAction action)
    {
        Action = action;
    }

    #endregion

    #region Public Properties

    private EmailCommandAction _action;

    public EmailCommandAction Action
    {
        get { return _action; }
        set { _action = value;}
    }

    #endregion

    public virtual void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
    }

    public virtual void CollectColumnNames(List<string> refColumnNames)
    {
    }

    public virtual void CollectParameterNames(List<string> refParameterNames)
    {
    }


    public virtual void Read(XElement data)
    {
    }

    public virtual XElement Save(string name)
    {
        return null;
    }

    public virtual EmailCommandBase Clone(EmailCommandAction action)
    {
        return null;
    }

    #region IActionCommand Members

    /// <summary>
    /// This explicit interface member hands out the typed Action as an ActionBase to callers that
    /// see only IActionCommand.
    /// </summary>
    ActionBase IActionCommand.Action 
    {
        get { return Action; }
    }

    #endregion

}
