namespace Morph.CSContracts
{
    /// <summary>
    /// StringEventHandler represents the method that will handle a string event
    /// </summary>
    public delegate void StringEventHandler(object sender, StringEventArgs e);
}
