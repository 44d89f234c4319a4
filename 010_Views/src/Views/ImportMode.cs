namespace Views
{
    /// <summary>
    /// How a dataset received from the server comes into the project: the mode the receive view
    /// (ServerImportView) reads from its radio buttons, that Morph.Publish.ReceiveDatasetFromServerDialog
    /// hands on, and that WorkflowAppControl.ReceiveDatasetFromServer acts on. The dialog and the work
    /// area name the same three modes under names of their own.
    /// </summary>
    internal enum ImportMode
    {
        /// <summary>
        /// A new import step reads the server file through the server link or a data connector.
        /// </summary>
        FromLinkDataset,

        /// <summary>
        /// The server dataset is downloaded into a local file, which a new import step reads.
        /// </summary>
        FromServerDataset,

        /// <summary>
        /// The dataset is read at once and goes into a sandbox: a new one, or the table chosen.
        /// </summary>
        FromLinkOnlyAnalysisView,

        // The dialog's names
        ZippedCsvFile = FromServerDataset,
        ServerSandbox = FromLinkOnlyAnalysisView,

        // The work area's names
        New = FromServerDataset,
        UpdateSandbox = FromLinkOnlyAnalysisView,

        // The names of the add-data dialog's server page (Views.DatasetImportDialog): an import step
        // on the server file (Full), or the dataset read at once into a sandbox (Analysis)
        Full = FromLinkDataset,
        Analysis = FromLinkOnlyAnalysisView
    }
}
