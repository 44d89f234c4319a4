namespace Morph.DataServices.Expressions.Optimization
{
    public partial class OptimizationError
    {
        // FormulaModule.FormatFormulaError also asks for four cases that this union does not have
        // (they belong to another form of the optimizer). No value of this union is such a case,
        // so each test is false.
        public bool IsFieldNameReference => false;

        public bool IsCannotCoerceTypeError => false;

        public bool IsIntegerParameterExpected => false;

        public bool IsContainsArrayNotInSignature => false;
    }
}
