/*
 * Lets an edit argument struct produce the struct that undoes it.
 */
namespace Morph.CSContracts.EditableDataset
{
    public interface IInversableEditArgs<T> where T : struct
    {
        T ToInverse { get; }
    }
}
