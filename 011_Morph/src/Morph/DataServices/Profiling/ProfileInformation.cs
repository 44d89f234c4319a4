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
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public delegate void ProfileCalculatedEventHandler(object sender, ProfileCalculatedEventArgs e);
}
