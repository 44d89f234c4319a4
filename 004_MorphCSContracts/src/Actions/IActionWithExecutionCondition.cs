/*
 * Contract for actions that expose a read-only ExecutionCondition value.
 */
namespace Morph.CSContracts.Actions
{
    public interface IActionWithExecutionCondition
    {
        ExecutionCondition ExecutionCondition { get; }
    }
}
