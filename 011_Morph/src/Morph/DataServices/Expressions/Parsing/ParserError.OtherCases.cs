namespace Morph.DataServices.Expressions.Parsing
{
    public partial class ParserError
    {
        // FormulaModule.FormatParserError also asks for an ExpectedParamToken case that this union
        // does not have; no value of this union is that case.
        public bool IsExpectedParamToken => false;
    }
}
