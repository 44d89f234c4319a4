/*
 * Contract for actions that carry a settable Dataset which overrides their output.
 */
using Morph.FSContracts;

namespace Morph.CSContracts.Actions
{
    public interface IActionWithOverrideOutput
    {
        Dataset OverrideOutput { get; set; }
    }
}
