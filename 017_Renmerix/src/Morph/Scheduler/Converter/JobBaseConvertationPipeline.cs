using System;
using System.Xml;
using System.Xml.Linq;

namespace Morph.Scheduler.Converter
{
    /// <summary>
    /// Checks the version of a job file before it is read: a file of <see cref="ActiveVersion"/> is read as it is;
    /// for another version no conversion step is known, which <see cref="HandleError"/> is told of (it may throw to
    /// stop the read, or return to have the file read as it is).
    /// </summary>
    [Serializable]
    public abstract class JobBaseConvertationPipeline
    {
        /// <summary>
        /// The version of the job files this program writes (the version attribute of their root).
        /// </summary>
        public virtual int ActiveVersion => JobConversionFactory.ActiveVersion;

        public abstract void HandleError(XElement rootXml, Exception ex, int ver, int activeVersion);

        public XDocument Convert(XDocument document)
        {
            var root = document.Root ?? throw new FormatException("The job file is empty.");
            var versionAttribute = root.Attribute(XName.Get("version")) ?? root.Attribute(XName.Get("Version"));
            int ver = versionAttribute == null ? 0 : XmlConvert.ToInt32(versionAttribute.Value);
            if (ver != ActiveVersion)
                HandleError(root, new NotSupportedException($"The job file of version {ver} can't be converted into version {ActiveVersion}."), ver, ActiveVersion);
            return document;
        }
    }
}
