/*
 * Defines an internal Up/Down direction enum and a public three-member scope enum.
 */
using System.Windows.Threading;

namespace App.Views
{
    enum MoveDirection
    {
        Up,
        Down
    }

    public enum RefreshScope
    {
        Normal,
        ParametersOnly,
        ParametersExceptCurrent
    }
}
