namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// The kinds of value a [Call] parameter passes, as the engine reads them from the parameter's
    /// TypifiedText type: a constant text, another parameter of the caller, or an expression
    /// evaluated in the caller's scope.
    /// </summary>
    public static class CallParameterValueType
    {
        /// <summary>A constant text.</summary>
        public const TypifiedTextType Constant = TypifiedTextType.Text;

        /// <summary>A parameter of the calling module, passed with its evaluated value.</summary>
        public const TypifiedTextType Parameter = TypifiedTextType.Parameter;

        /// <summary>An expression evaluated with the caller's parameters and the action's first input.</summary>
        public const TypifiedTextType Expression = TypifiedTextType.Expression;
    }
}
