namespace Morph.CSContracts
{
    /// <summary>
    /// ObjectEventHandler represents the method that will handle an event carrying an object of type T.
    /// </summary>
    public delegate void ObjectEventHandler<T>(object sender, ObjectEventArgs<T> e);
}
