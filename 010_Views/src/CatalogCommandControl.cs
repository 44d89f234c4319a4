/*
 * A user control that edits one catalog item command, held from construction on. ReadCommand
 * copies the command's reload-on-completion and always-prompt flags into the setters a subclass
 * provides, and WriteCommand copies the getter values back onto the command. ApplyCommandState
 * works out two more flags from the action type and the result type. Create picks the concrete
 * editor by the command's runtime type. ReadCommand, WriteCommand and ApplyCommandState each
 * return early when no command is held.
 */
using System;
using System.Windows.Controls;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Commands;
using Morph.CSContracts.Catalog.Results;
using Views;

internal abstract partial class CatalogCommandControl : UserControl
{
    private CatalogItemCommandBase _catalogItemCommandBase;

    public CatalogCommandControl(CatalogItemCommandBase catalogItemCommandBase)
    {
        SetCatalogItemCommandBase(catalogItemCommandBase);
    }

    public CatalogItemCommandBase GetCommand()
    {
        return _catalogItemCommandBase;
    }

    private void SetCatalogItemCommandBase(CatalogItemCommandBase commandBase)
    {
        _catalogItemCommandBase = commandBase;
    }

    public virtual void ReadCommand()
    {
        if (GetCommand() == null)
            return;

        SetReloadOnCompletion(GetCommand().ReloadOnCompletion);
        SetAlwaysPrompt(GetCommand().AlwaysPromptForParameters);
    }

    public virtual void WriteCommand()
    {
        if (GetCommand() == null)
            return;

        GetCommand().ReloadOnCompletion = GetReloadOnCompletion();
        GetCommand().AlwaysPromptForParameters = GetAlwaysPrompt();
    }

    /// <summary>
    /// Example: a Sort action with a null result type and removeWhiteSpaceRelatedControls false
    /// gives run-command true and refreshable false. A computed, Tableau or Power BI result type
    /// makes it refreshable.
    /// </summary>
    public virtual void ApplyCommandState(CatalogItemCommandActionType? commandType, CatalogResultType? resultType, bool removeWhiteSpaceRelatedControls)
    {
            if (GetCommand() == null)
                return;

            SetIsRunCommand(commandType == CatalogItemCommandActionType.Sort);
            SetIsRefreshable(removeWhiteSpaceRelatedControls || (resultType != null && (CatalogResultBase.IsComputed(resultType.Value)
                || CatalogResultBase.IsTableauAsset(resultType.Value)
                || CatalogResultBase.IsPowerBiAsset(resultType.Value))));

    }

    /// <summary>
    /// The base version allows every action and ignores setFocus.
    /// </summary>
    public virtual bool ShouldRunAction(Action setFocus)
    {
        return true;
    }

    /// <summary>
    /// A null command, or one that is none of the three handled types, gives null.
    /// </summary>
    public static CatalogCommandControl Create(CatalogItemCommandBase command)
    {
        if (command is CatalogItemRowCommand)
        {
            return new CatalogItemCommandView(command);
        }
        if (command is CatalogItemColumnCommand)
        {
            return new CatalogColumnEditor(command);
        }
        if (command is CatalogItemGeneralCommand)
        {
            return new CatalogItemOptionsPage(command);
        }

        return null;
    }
}
