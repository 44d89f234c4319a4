using System.Windows;
using Morph.CSContracts;
using System.Windows.Controls;
using Morph.CSContracts.Util;
using Morph.CSContracts.Localization;
using System.Windows.Threading;

namespace CharInput
{
    /// <summary>
    /// Direction: left or right.
    /// </summary>
    internal enum DockSide
    {
        /// <summary>
        /// Left.
        /// </summary>
        Left,

        /// <summary>
        /// Right.
        /// </summary>
        Right
    }
}
