using System.Windows;
using Morph.CSContracts;
using System.Windows.Controls;
using Morph.CSContracts.Util;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util.Json;
using System.Windows.Threading;
using Morph.CSContracts.ObjectModel;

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
