using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.FSharp.Collections;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Services
{
    /// <summary>
    /// Reads and writes the registry file: a root element named <see cref="RootElementName"/> with an element per
    /// value and one Thumbprint element per exported master key.
    /// </summary>
    public static partial class RegistryFile
    {
        /// <summary>
        /// A file that does not exist yet holds the default values.
        /// </summary>
        public static RegistryValues Read(string filePath)
        {
            if (!File.Exists(filePath))
            {
                return RegistryValues.Default();
            }

            var root = XDocument.Load(filePath).Root;
            var thumbprints = root.Element(nameof(RegistryValues.MasterKeyThumbprints))?.Elements("Thumbprint").Select(e => e.Value) ?? Enumerable.Empty<string>();
            return new RegistryValues(
                root.Element(nameof(RegistryValues.MachineId))?.Value,
                root.Element(nameof(RegistryValues.Salt))?.Value,
                ListModule.OfSeq(thumbprints));
        }

        public static void Save(string filePath, RegistryValues values)
        {
            var root = new XElement(RootElementName);
            if (values.MachineId != null)
            {
                root.Add(new XElement(nameof(RegistryValues.MachineId), values.MachineId));
            }
            if (values.Salt != null)
            {
                root.Add(new XElement(nameof(RegistryValues.Salt), values.Salt));
            }
            root.Add(new XElement(nameof(RegistryValues.MasterKeyThumbprints), values.MasterKeyThumbprints.Select(t => new XElement("Thumbprint", t))));
            new XDocument(root).Save(filePath);
        }
    }
}
