using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

namespace Morph.Scheduler.Converter
{
    /// <summary>
    /// Brings a job file written by an older version up to the version <see cref="Job.XmlSerialize"/>
    /// writes (the Version attribute of the Job root), one step per version: the step registered
    /// under version v turns a document of version v - 1 into one of version v.
    /// </summary>
    [Serializable]
    public class JobConversionFactory
    {
        /// <summary>
        /// The version of the job files this program writes.
        /// </summary>
        public const int ActiveVersion = 3;

        internal readonly IReadOnlyDictionary<int, Func<XElement, XElement>> steps;

        public JobConversionFactory() : this(new Dictionary<int, Func<XElement, XElement>>())
        {
        }

        public JobConversionFactory(IReadOnlyDictionary<int, Func<XElement, XElement>> steps)
        {
            this.steps = steps ?? throw new ArgumentNullException(nameof(steps));
        }

        /// <summary>
        /// The document itself when it has the active version; a document of a newer version, or of
        /// an older one without a step for every version between, throws.
        /// </summary>
        public XDocument Convert(XDocument document)
        {
            var root = document.Root ?? throw new FormatException("The job file is empty.");
            var versionAttribute = root.Attribute(XName.Get("Version")) ?? throw new FormatException("The job file has no version.");
            var version = XmlConvert.ToInt32(versionAttribute.Value);
            if (version > ActiveVersion)
                throw new NotSupportedException($"The job file has version {version}, newer than {ActiveVersion}.");
            for (var v = version + 1; v <= ActiveVersion; v++)
            {
                if (!steps.TryGetValue(v, out var step))
                    throw new NotSupportedException($"The job file of version {v - 1} can't be converted into version {v}.");
                root = step(root);
                root.SetAttributeValue(XName.Get("Version"), v);
            }
            return root == document.Root ? document : new XDocument(root);
        }
    }
}
