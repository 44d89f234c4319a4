using System.ComponentModel;

namespace Morph.CSContracts
{
    public enum ParameterValueFormFlag
    {
        /// <summary>
        /// Each value matches a ShowParameterFormFlag setting and what form asset is present, as
        /// the end-of-line notes describe.
        /// </summary>
        [Description("Null form")] // I.e. ShowParameterFormFlag="false"
        NullForm = 0,

        [Description("Declarative form")] // I.e. ShowParameterFormFlag="true" with DeclarativeParameterForm asset defined
        DeclarativeForm = 1,

        [Description("Code form")] // I.e. ShowParameterFormFlag="true" with either XamlParameterForm asset or un-redirected (self-embedded) XAML present
        CodeForm = 2,

        [Description("Foreign form")] // I.e. ShowParameterFormFlag="true" with no DeclarativeParameterForm, nor XAML defined / src redirected
        ForeignForm = 3,
    }
}
