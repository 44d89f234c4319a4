/*
 * Holds a settable Enabled flag reached through the static Instance property, which returns the
 * static instance field as stored and so is null until something assigns it.
 */
using System;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class CompressionController 
    {
        internal bool enabledFlag;
        public bool Enabled { get => enabledFlag; set => enabledFlag = value; }
        internal static CompressionController instance;
        public static CompressionController Instance => instance;
    }
}
