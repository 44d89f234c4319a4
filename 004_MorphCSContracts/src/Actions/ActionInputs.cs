namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Input counts an action passes to ActionBase's constructor.
    /// </summary>
    public static class ActionInputs
    {
        public const int Zero = 0;
        public const int One = 1;
        public const int Two = 2;
    }

    /// <summary>
    /// Output counts an action passes to ActionBase's constructor.
    /// </summary>
    public static class ActionOutputs
    {
        public const int One = 1;
    }
}
