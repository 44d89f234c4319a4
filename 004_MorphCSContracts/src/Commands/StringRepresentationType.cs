namespace Morph.CSContracts
{
    /// <summary>
    /// How a typified value is written in a step description, given as the first text argument of its
    /// ToString (the prefix or wrap): Source writes the value as it is set, with nothing added.
    /// </summary>
    public static class StringRepresentationType
    {
        public const string Source = "";
    }
}
