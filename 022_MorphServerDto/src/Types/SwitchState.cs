/*
 * Two-state on/off flag, with Disabled as the zero default.
 */
namespace Morph.Server.Dto.Types;

public enum SwitchState
{
    Disabled = 0,
    Enabled = 1
}
