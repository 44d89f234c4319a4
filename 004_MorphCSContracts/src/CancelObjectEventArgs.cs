/*
 * Cancellable event data that carries one object, on top of the Cancel flag inherited from
 * CancelEventArgs.
 */
namespace Morph.CSContracts;

public class CancelObjectEventArgs : global::System.ComponentModel.CancelEventArgs
{
    private object _object;

    public CancelObjectEventArgs(object obj)
    {
        // Assigned through the property, so the setter is the single path that writes _object.
        Object = obj;
    }

    public object Object
    {
        get
        {
            return _object;
        }
        set
        {
            _object = value;
        }
    }
}
