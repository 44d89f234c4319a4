/*
 * Describes one Tableau filter: its name, its value, whether it holds several values, the
 * separator between them and a type hint. Both constructors start the separator at the comma
 * setting.
 */
using Morph.CSContracts.Actions;
using Morph.CSContracts.Parameters;

namespace Morph.CSContracts.Catalog.Results
{
    public class TableauAssetFilter : IAssetFilter
    {
        public string Name { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
        public bool MultipleValues { get; set; } = false;
        public string Separator { get; set; } = string.Empty;
        public TableauFilterTypeHint TypeHint { get; set; }

        public TableauAssetFilter()
        {
            Separator = TextSeparator.TextSeparatorToString(TextSeparatorType.Comma);
        }

        /// <summary>
        /// Calls the parameterless constructor first, so the comma separator is set as well.
        /// </summary>
        public TableauAssetFilter(TableauFilterTypeHint typeHint) : this()
        {
            TypeHint = typeHint;
        }
    }
}
