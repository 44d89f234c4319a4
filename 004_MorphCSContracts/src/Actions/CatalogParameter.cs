/*
 * Call parameter type that adds to CallParameterBase only a validation parameter name and a Clone
 * typed as CatalogParameter; its three constructors pass their arguments straight to the base.
 */
namespace Morph.CSContracts.Actions
{
    public class CatalogParameter : CallParameterBase
    {
        public CatalogParameter() {}

        public CatalogParameter(string parameterName, TypifiedText value) : base(parameterName, value) {}

        public CatalogParameter(TypifiedTextType type) : base(type) {}

        protected override string ValidationParameterName => dw.alr(14770383);

        public CatalogParameter Clone()
        {
            return this.Clone<CatalogParameter>();
        }
    }
}
