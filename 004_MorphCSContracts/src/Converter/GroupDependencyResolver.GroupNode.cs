namespace Morph.CSContracts.Converter
{
    public static partial class GroupDependencyResolver
    {
        /// <summary>
        /// A table in the dependency graph with the tables it reads from. A node stays a root until some
        /// other table is found to read from it.
        /// </summary>
        private sealed partial class GroupNode
        {
            public bool IsRoot => isRoot;

            public void SetRoot(bool value)
            {
                isRoot = value;
            }

            public Table GetTable()
            {
                return table;
            }

            public GroupNode[] GetDependencies()
            {
                return dependencies;
            }
        }
    }
}
