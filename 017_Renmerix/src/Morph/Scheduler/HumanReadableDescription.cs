using System;
using System.Collections.Generic;

namespace Morph.Scheduler
{
    /// <summary>
    /// Lines that describe settings for a log, one setting per line. Add returns the description
    /// itself, so lines can be chained; Join adds a caption followed by another description's lines.
    /// </summary>
    [Serializable]
    public class HumanReadableDescription
    {
        internal List<string> lines = new List<string>();

        public HumanReadableDescription Add(string line)
        {
            lines.Add(line);
            return this;
        }

        public HumanReadableDescription Join(string caption, HumanReadableDescription description)
        {
            lines.Add(caption);
            lines.AddRange(description.lines);
            return this;
        }

        /// <summary>
        /// The lines in the order they were added; empty when nothing was added.
        /// </summary>
        public string[] Content => lines.ToArray();
    }
}
