namespace Morph.CSContracts.DataConnectors.Capsules
{
    /// <summary>The editing widget for a capsule form field.</summary>
    public enum FormFieldKind
    {
        /// <summary>
        /// Secret marks fields whose values need masking rather than plain text.
        /// </summary>
        Text    = 0,
        Secret  = 1
    }
}
