using System;

namespace Morph.FSContracts.Profiling.Domain
{
    /// <summary>
    /// Fields are internal, so only this assembly fills them; calculatedCount over totalCount gives
    /// progress, such as 250 of 1000 being a quarter done.
    /// </summary>
    [Serializable]
    public class ProfileCalculatedEventArgs : EventArgs
    {
        /// <summary>
        /// Total number of values that must be analyzed
        /// </summary>
        internal int totalCount;
        /// <summary>
        /// The collection of fields being profiled
        /// </summary>
        internal Field[] fields;
        /// <summary>
        /// The number of values that have been analyzed so far
        /// </summary>
        internal int calculatedCount;

        public ProfileCalculatedEventArgs(Field[] fields, int calculatedCount, int totalCount)
        {
            this.fields = fields;
            this.calculatedCount = calculatedCount;
            this.totalCount = totalCount;
        }
    }
}
