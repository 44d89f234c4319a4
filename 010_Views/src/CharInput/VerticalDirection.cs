using System.Windows;
using Morph.CSContracts;
using System.Windows.Controls;
using Morph.CSContracts.Util;
using Morph.CSContracts.Localization;
using System.Windows.Threading;

namespace CharInput
{
    /// <summary>
    /// A direction: up or down.
    /// </summary>
    internal enum VerticalDirection
    {
        /// <summary>
        /// Up.
        /// </summary>
        Up,

        /// <summary>
        /// Down.
        /// </summary>
        Down
    }
}
