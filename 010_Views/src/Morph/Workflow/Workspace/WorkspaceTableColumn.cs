namespace Morph.Workflow.Workspace {
    /// <summary>
    /// This class is a container for a column in a workspace table
    /// In the workspace, users may change the header of a column. In such cases, the Name field will be different than the MetaColumn.OriginalName
    /// The semantics of a column in a table are obtained from the MetaColumn
    /// </summary>
    internal class WorkspaceTableColumn {
        public string Name { get; set; } = string.Empty;

        public WorkspaceTableColumn(string name, Morph.CSContracts.Table table, Morph.FSContracts.MetaColumn metaColumn) {
            this.Name = name;
            this.Table = table;
            this.MetaColumn = metaColumn;
        }
        public Morph.CSContracts.Table Table { get; set; }

        public Morph.FSContracts.MetaColumn MetaColumn { get; set; }

        /// <summary>
        /// Reads and writes go straight to MetaColumn, so both throw while it is null.
        /// </summary>
        public Morph.FSContracts.ColumnFormat Format {
            get => MetaColumn.Format;
            // Every assignment, even of the current value, marks the format as manually
            // configured.
            set {
                MetaColumn.Format = value;
                MetaColumn.FormatOrigin = Morph.FSContracts.FormatOrigin.User;
            }
        }

        /// <summary>
        /// False when MetaColumn is null; otherwise true only while the header still equals
        /// OriginalName and the note is null or empty.
        /// </summary>
        public bool HasDefaultMetadata => MetaColumn is not null && Name == MetaColumn.OriginalName && string.IsNullOrEmpty(MetaColumn.Note);
    }
}
