/*
 * Describes a text-indicator catalog result as a plain data holder: a value path string that is
 * empty by default, and a list of state rules that starts empty rather than null.
 */
namespace Morph.CSContracts.Catalog.Results
{
    [System.ComponentModel.Description("A text indicator.")]
    public class StateResult : CatalogResultBase
    {
        private string valuePath = string.Empty;
        private System.Collections.Generic.List<CatalogStateRule> rules = new System.Collections.Generic.List<CatalogStateRule>();

        public StateResult()
        {
        }

        public string ValuePath { get => valuePath; set => valuePath = value; }
        public System.Collections.Generic.List<CatalogStateRule> Rules { get => rules; set => rules = value; }
    }
}
