namespace Morph.Workflow.ModuleDiagram
{
    /// <summary>
    /// How a table box of the module diagram stands to the selected table: ModuleDiagramControl marks
    /// the tables that depend on the selected one as Target and those it depends on as Source;
    /// TableControl colours a Target box as inbound (the selected table feeds it) and a Source box as
    /// outbound (it feeds the selected table).
    /// </summary>
    internal enum DependencyFlow
    {
        None,
        Inbound,
        Outbound,
        Target = Inbound,
        Source = Outbound
    }
}
