/*
 * Pairs a name with a list of values, both starting empty rather than null.
 */
namespace Morph.CSContracts.Boards.SpeedDial
{
    public class SpeedDialCatalogParameter
    {
        private string name = string.Empty;
        private string[] values = System.Array.Empty<string>();

        public SpeedDialCatalogParameter() { }

        public string Name { get => name; set => name = value; }
        /// <summary>
        /// The setter accepts null, so Values can become null after construction.
        /// </summary>
        public string[] Values { get => values; set => values = value; }
    }
}
