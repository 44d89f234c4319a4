using System.Windows;
using Morph.CSContracts;
using System.Windows.Controls;
using Morph.CSContracts.Util;
using Morph.CSContracts.Localization;
using System.Windows.Threading;

namespace CharInput
{
    /// <summary>
    /// View mode of the library.
    /// </summary>
    public enum ParameterScope
    {
        /// <summary>
        /// All modules are shown.
        /// </summary>
        Normal,

        /// <summary>
        /// Only the parameters are shown.
        /// </summary>
        ParametersOnly,

        /// <summary>
        /// Parameters except the ones in the parent module are shown.
        /// </summary>
        ParametersExceptCurrent
    }
}
