namespace Morph.CSContracts
{
    /// <summary>
    /// The non-generic form: handles an event carrying an untyped object (<see cref="ObjectEventArgs"/>).
    /// </summary>
    public delegate void ObjectEventHandler(object sender, ObjectEventArgs e);
}
