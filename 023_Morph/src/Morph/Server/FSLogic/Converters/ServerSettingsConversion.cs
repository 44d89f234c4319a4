using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

namespace Morph.Server.FSLogic.Converters
{
    /// <summary>
    /// The versions of the documents the server writes (the Version attribute of their root).
    /// </summary>
    public static class DocumentVersion
    {
        /// <summary>
        /// settings.xml (MorphServerSettings): 4 keeps the SSL certificate by thumbprint, 5 keeps
        /// the directory login in the credential vault, 6 is the unified system folder.
        /// </summary>
        public const int ServerSettings = 6;
    }

    /// <summary>
    /// Settings of version 3 into version 4. Version 4 keeps the SSL certificate in the certificate
    /// store by thumbprint; the import of a file certificate needs the post-install run, so this
    /// step leaves the tree as it is and a File certificate still reads as one.
    /// </summary>
    [Serializable]
    public class ServerSettingsV4Strategy
    {
        public XElement Convert(XElement settingsRoot)
        {
            return settingsRoot;
        }
    }

    /// <summary>
    /// Settings of version 4 into version 5. The directory login moved into the server credential
    /// vault, so the ActiveDirectory section leaves the settings.
    /// </summary>
    [Serializable]
    public class ServerSettingsV5Strategy
    {
        public XElement Convert(XElement settingsRoot)
        {
            settingsRoot.Element(XName.Get("ActiveDirectory"))?.Remove();
            return settingsRoot;
        }
    }

    /// <summary>
    /// Brings a settings.xml document up to <see cref="DocumentVersion.ServerSettings"/>, one step
    /// per version; version 6 moved folders only and changes nothing in the document.
    /// </summary>
    [Serializable]
    public class ServerSettingsConversionFactory
    {
        private readonly IReadOnlyDictionary<int, Func<XElement, XElement>> steps = new Dictionary<int, Func<XElement, XElement>>
        {
            [4] = new ServerSettingsV4Strategy().Convert,
            [5] = new ServerSettingsV5Strategy().Convert,
            [6] = root => root,
        };

        /// <summary>
        /// The document itself, converted in place; a document of a newer version, or of an older
        /// one without a step for every version between, throws.
        /// </summary>
        public XDocument Convert(XDocument document)
        {
            var root = document.Root ?? throw new FormatException("The settings file is empty.");
            var versionAttribute = root.Attribute(XName.Get("Version")) ?? throw new FormatException("The settings file has no version.");
            var version = XmlConvert.ToInt32(versionAttribute.Value);
            if (version > DocumentVersion.ServerSettings)
                throw new NotSupportedException($"Unable to convert settings.xml version {version} into {DocumentVersion.ServerSettings}: the file is newer than this server.");
            for (var v = version + 1; v <= DocumentVersion.ServerSettings; v++)
            {
                if (!steps.TryGetValue(v, out var step))
                    throw new NotSupportedException($"Unable to convert settings.xml version {v - 1} into {v}: no converter.");
                root.SetAttributeValue(XName.Get("Version"), v);
                step(root);
            }
            return document;
        }
    }
}
