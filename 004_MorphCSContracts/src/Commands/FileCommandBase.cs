/*
 * Abstract base for file commands bound to a FileCommandAction. It exposes that action, its first
 * input dataset and its project, each of which is null when no action is bound. Unlike the Excel
 * base, subclasses must implement Read and Save themselves, along with the description, the
 * documentation and Clone. Parameter collection, column collection and validation default to doing
 * nothing.
 */
namespace Morph.CSContracts.Commands;

using Actions;
using Documentation;
using Errors;
using Parameters;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

/// <summary>
/// CSContracts.FileCommandBase
/// </summary>
public abstract class FileCommandBase : IActionCommand
{
    private FileCommandAction commandAction;

    public FileCommandBase(FileCommandAction action)
    {
        SetAction(action);
    }

    /// <summary> 
    /// Extracts the description of the current command.
    /// </summary>
    public abstract string GetDescription();

    public abstract void GenerateDocumentation(Step step);

    public abstract void Read(XElement data);

    public abstract XElement Save(string name);

    public FileCommandAction Action => commandAction;

    private void SetAction(FileCommandAction a) => commandAction = a;

    public MetaDataset FirstInput => Action?.FirstInput;

    /// <summary>
    /// Null when no action is bound, like FirstInput above.
    /// </summary>
    public Project Project => Action?.Project;

    public virtual void CollectParameterNames(List<string> refParameterNames)
    {
    }

    public virtual void ValidateProperties(ErrorCollection res, ParameterCollection parameters)
    {
    }

    public virtual void CollectColumnNames(List<string> refColumnNames)
    {
    }

    /// <summary>
    /// Subclasses build a copy bound to the given action, which need not be the current one.
    /// </summary>
    public abstract FileCommandBase Clone(FileCommandAction action);

    #region IActionCommand

    /// <summary>
    /// Explicit interface member that gives IActionCommand callers the action as ActionBase.
    /// </summary>
    ActionBase IActionCommand.Action => Action;

    #endregion
}
