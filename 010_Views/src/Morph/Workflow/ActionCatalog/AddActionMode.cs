namespace Morph.Workflow.ActionCatalog;

/// <summary>
/// What the add action panel offers: the standard action catalog, or the assets of the linked server. The value is
/// the index of the panel's mode button (AddActionControl.AddActionMode); the catalog is first and the default.
/// </summary>
internal enum AddActionMode
{
    ActionCatalog,
    Assets
}
