/*
 * An edit step that applies to and reverts on an EditableDatasetModel, flagging speed and
 * undoability.
 */
namespace Morph.CSContracts.EditableDataset
{
    public interface IReversableDatasetTransaction
    {
        bool IsFastOperation { get; }

        bool CanUndo { get; }

        void Do(EditableDatasetModel editableDset);

        void Undo(EditableDatasetModel editableDset);
    }
}
