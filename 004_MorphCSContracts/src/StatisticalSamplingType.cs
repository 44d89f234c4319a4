using System;
using System.Linq;

namespace Morph.CSContracts
{
    ///<summary>
    /// Result set sampling type.
    ///</summary>
    public enum StatisticalSamplingType
    {
        ///<summary>
        /// Random selection from a Statistical population
        ///</summary>
        Sample,

        ///<summary>
        /// A complete Statistical population
        ///</summary>
        Population
    }
}
