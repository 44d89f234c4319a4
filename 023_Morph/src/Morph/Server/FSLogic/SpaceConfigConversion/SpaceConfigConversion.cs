/*
 * Converts a space configuration file to a newer format and protects the original while doing so.
 * ConvertFileAsync starts a ConvertFileWorkflow over this instance, so the workflow can read the
 * injected services, converter map and version fields. The workflow's result comes back as a Task
 * through TplPrimitives.runAsTask. ForceSave writes a converted document over the source file only
 * after copying the source aside. HandleError turns a failed step into an exception that names
 * both versions.
 */
using System;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.IO;
using App.Connectors;
using IcedTasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Converters;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.SpaceConfigConversion;
using ObsoleteV6;
using static Morph.Server.FSLogic.Helpers.IdentityManagementTypes;
using Ply;

namespace Morph.Server.FSLogic.SpaceConfigConversion
{
    [Serializable]
    public partial class SpaceConfigConversion : ISpaceConfigConversion
    {
        internal ISpaceXmlSignatureCalculator spaceXmlSignatureEvaluator;
        internal IDbSignatureKeyConfiguration signatureKeyConfiguration;
        internal IServiceProvider services;
        internal IServerLogger serverLogger;
        internal System.IO.Abstractions.IFileSystem fileSystem;
        internal string rootName;
        internal int latestVersion;
        internal FSharpMap<int, ISpaceConversationStrategy> converters;
        internal FSharpOption<string> _vaultBackupedFilePath;

        public Task<SpaceConversationResult> ConvertFileAsync(string spaceName, string originalFilePath)
        {
            return TplPrimitives.runAsTask<SpaceConversationResult>(new ConvertFileWorkflow(this, spaceName, originalFilePath));
        }

        /// <summary>
        /// Copies the original before saving, so its previous content survives even if the write
        /// fails. The copy sits in the same directory as {name}-{guid}.backup. For example,
        /// /data/space.config.xml is copied to /data/space.config-&lt;guid&gt;.backup, because
        /// GetFileNameWithoutExtension strips only ".xml". The fresh GUID keeps File.Copy, which
        /// does not overwrite, from meeting an existing file.
        /// </summary>
        public void ForceSave(string originalFilePath, XDocument xdoc)
        {
            string dir = fileSystem.Path.GetDirectoryName(originalFilePath);
            string filename = fileSystem.Path.GetFileNameWithoutExtension(originalFilePath);
            string duplicatedPath = fileSystem.Path.Combine(dir, $"{filename}-{Guid.NewGuid().ToString()}.backup");
            fileSystem.File.Copy(originalFilePath, duplicatedPath);
            xdoc.Save(originalFilePath);
        }

        /// <summary>
        /// Always throws. Only ex.Message is carried into the new message, for example "Unable to
        /// convert space.config.xml version 5 into 6: ...".
        /// </summary>
        public void HandleError(XElement rootXml, Exception ex, int ver, int conversionToVersion)
        {
            throw new Exception($"Unable to convert space.config.xml version {ver} into {conversionToVersion}: {ex.Message}");
        }

        Task<SpaceConversationResult> ISpaceConfigConversion.ConvertFileAsync(string spaceName, string originalFilePath)
        {
            return ConvertFileAsync(spaceName, originalFilePath);
        }

        Task ISpaceConfigConversion.CompleteAsync()
        {
            return CompleteAsync();
        }
    }
}
