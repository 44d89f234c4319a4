using System;
using Microsoft.FSharp.Core;
using Morph.FSContracts;

namespace Morph.DataServices.Profiling
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class ProfileCalculatedEventArgs : EventArgs
    {
        internal int totalCount;
        internal Field[] fields;
        internal int calculatedCount;

        public ProfileCalculatedEventArgs(Field[] fields, int calculatedCount, int totalCount)
        {
            this.fields = fields;
            this.calculatedCount = calculatedCount;
            this.totalCount = totalCount;
        }

        /// <summary>The fields whose profile was calculated since the previous event.</summary>
        public Field[] CalculatedFields => fields;

        /// <summary>The number of fields profiled so far, this event's included.</summary>
        public int CalculatedCount => calculatedCount;
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public delegate void ProfileCalculatedEventHandler(object sender, ProfileCalculatedEventArgs e);
}
