/*
 * Abstract base for task run-time limits; each subclass supplies its own XML serialization as an
 * XElement.
 */
using System;
using System.Xml.Linq;
using Microsoft.FSharp.Core;

namespace Morph.Scheduler
{
    [Serializable]
    [AbstractClass]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public abstract class TaskRunTimeLimitBase
    {
        public abstract XElement XmlSerialize();
    }
}
